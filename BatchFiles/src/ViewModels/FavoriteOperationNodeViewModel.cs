/*
 * Wraps a FavoriteOperationNode as a tree node for binding, exposing its type, name, optional
 * operation and child nodes, plus selection and expansion state. Children are wrapped recursively
 * when the object is built. Each setter writes and notifies only when the value actually differs.
 * Selecting a node also raises IsSelectedChanged.
 */
using System;
using BatchFiles.Models;
using MyLibrary;
using MyLibrary.Mvvm;

namespace BatchFiles.ViewModels;

internal class FavoriteOperationNodeViewModel : ViewModel, ISelectable {
    private FavoriteOperationNode model;
    private OperationViewModel? operation;
    private bool isSelected;
    private bool isExpanded;

    public FavoriteOperationNodeViewModel(FavoriteOperationNode model) {
        this.model = model;
        // An OperationViewModel is created only when the model holds an operation; otherwise
        // Operation starts as null.
        if (model.Operation is not null) {
            this.operation = new OperationViewModel(model.Operation);
        }
        // Each child wraps its own children in turn, so the whole subtree under this model is
        // wrapped at construction.
        this.Nodes = SelectableViewModelCollection<FavoriteOperationNodeViewModel, FavoriteOperationNode>.FromModelCollection(model.Nodes, c => new FavoriteOperationNodeViewModel(c));
    }

    internal FavoriteOperationNode Model {
        get => this.model;
    }

    public FavoriteOperationNodeType Type {
        get => this.model.Type;
        set {
            if (value != this.model.Type) {
                this.model.Type = value;
                this.NotifyPropertyChanged(nameof(this.Type));
            }
        }
    }

    public string Name {
        get => this.model.Name;
        set {
            if (value != this.model.Name) {
                this.model.Name = value;
                this.NotifyPropertyChanged(nameof(this.Name));
            }
        }
    }

    /// <summary>
    /// Setting this replaces only the wrapper field. The model's Operation is not written here, and
    /// the comparison is by reference.
    /// </summary>
    public OperationViewModel? Operation {
        get => this.operation;
        set {
            if (value != this.operation) {
                this.operation = value;
                this.NotifyPropertyChanged(nameof(this.Operation));
            }
        }
    }

    /// <summary>
    /// IsSelectedChanged fires only on a real change, so assigning the same value raises nothing.
    /// </summary>
    public bool IsSelected {
        get => this.isSelected;
        set {
            if (value != this.isSelected) {
                this.isSelected = value;
                this.NotifyPropertyChanged(nameof(this.IsSelected));
                this.RaiseIsSelectedChanged();
            }
        }
    }

    /// <summary>
    /// Expansion state lives only in this view model and is not stored in the model.
    /// </summary>
    public bool IsExpanded {
        get => this.isExpanded;
        set {
            if (value != this.isExpanded) {
                this.isExpanded = value;
                this.NotifyPropertyChanged(nameof(this.IsExpanded));
            }
        }
    }

    public SelectableViewModelCollection<FavoriteOperationNodeViewModel, FavoriteOperationNode> Nodes { get; }

    public event EventHandler? IsSelectedChanged;

    private void RaiseIsSelectedChanged() {
        this.IsSelectedChanged?.Invoke(this, EventArgs.Empty);
    }
}
