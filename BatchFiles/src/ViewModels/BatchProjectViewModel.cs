/*
 * Wraps a BatchProject model so it can be bound and selected, exposing its Name and Description
 * and its operations as a selectable collection of OperationViewModel. The Order of each operation
 * is renumbered from 1 when the object is built and again on every collection change. Selection
 * changes in that collection set CurrentOperation to the single selected operation, or to null.
 * TestParameterChanged from the current operation is raised again as CurrentTestParameterChanged,
 * so listeners only need to subscribe to the project.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using BatchFiles.Models;
using MyLibrary;
using MyLibrary.Mvvm;

namespace BatchFiles.ViewModels;

internal class BatchProjectViewModel : ViewModel, ISelectable {
    private bool isSelected;
    private OperationViewModel? currentOperation;

    /// <summary>
    /// Wraps a newly created BatchProject.
    /// </summary>
    public BatchProjectViewModel()
        : this(new BatchProject()) {
    }

    public BatchProjectViewModel(BatchProject model) {
        this.Model = model;
        this.Operations = SelectableViewModelCollection<OperationViewModel, Operation>.FromModelCollection(model.Operations, c => new OperationViewModel(c));
        // Orders are set once here because CollectionChanged is not yet subscribed, so the initial
        // items would otherwise keep whatever Order they had.
        this.UpdateOperationOrders();
        this.Operations.SelectedItemsChanged += this.Operations_SelectedItemsChanged;
        this.Operations.CollectionChanged += this.Operations_CollectionChanged;
        // The handlers are attached before the first operation is selected, so that selection can
        // reach Operations_SelectedItemsChanged and set CurrentOperation.
        if (this.Operations.Count > 0) {
            this.Operations[0].IsSelected = true;
        }
    }

    internal BatchProject Model { get; }

    public bool IsSelected {
        get => this.isSelected;
        // There is no equality check, so assigning the current value still raises both
        // PropertyChanged and IsSelectedChanged.
        set {
            this.isSelected = value;
            this.NotifyPropertyChanged(nameof(this.IsSelected));
            this.RaiseIsSelectedChanged();
        }
    }

    public string Name {
        get => this.Model.Name;
        set {
            this.Model.Name = value;
            this.NotifyPropertyChanged(nameof(this.Name));
        }
    }

    public string Description {
        get => this.Model.Description;
        set {
            this.Model.Description = value;
            this.NotifyPropertyChanged(nameof(this.Description));
        }
    }

    public SelectableViewModelCollection<OperationViewModel, Operation> Operations { get; }

    public OperationViewModel? CurrentOperation {
        get => this.currentOperation;
        // The handler moves from the old operation to the new one, so only the current operation's
        // test-parameter changes are forwarded. The new operation is subscribed after
        // CurrentOperationChanged has been raised.
        set {
            if (this.currentOperation is not null) {
                this.currentOperation.TestParameterChanged -= this.CurrentOperation_TestParameterChanged;
            }
            this.currentOperation = value;
            this.NotifyPropertyChanged(nameof(this.CurrentOperation));
            this.RaiseCurrentOperationChanged();
            if (value is not null) {
                value.TestParameterChanged += this.CurrentOperation_TestParameterChanged;
            }
        }
    }

    /// <summary>
    /// Only the model state is copied. The Operations collection keeps the same instance and simply
    /// gets a change notification along with Name and Description.
    /// </summary>
    public void CopyFrom(BatchProjectViewModel source) {
        this.Model.CopyFrom(source.Model);

        this.NotifyPropertyChanged(nameof(this.Name));
        this.NotifyPropertyChanged(nameof(this.Description));
        this.NotifyPropertyChanged(nameof(this.Operations));
    }

    /// <summary>
    /// Orders are 1-based positions. With three operations they become 1, 2 and 3; after the first
    /// is removed, the remaining two become 1 and 2.
    /// </summary>
    private void UpdateOperationOrders() {
        for (var index = 0; index < this.Operations.Count; index++) {
            this.Operations[index].Order = index + 1;
        }
    }

    /// <summary>
    /// One selected item becomes current. Zero or several selected items clear CurrentOperation to
    /// null; with two selected, for example, it is null.
    /// </summary>
    private void Operations_SelectedItemsChanged(object? sender, EventArgs e) {
        IList<OperationViewModel> selectedItems = this.Operations.SelectedItems;
        this.CurrentOperation = (selectedItems.Count == 1) ? selectedItems[0] : null;
    }

    private void Operations_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
        this.UpdateOperationOrders();
    }

    private void CurrentOperation_TestParameterChanged(object? sender, EventArgs e) {
        this.RaiseCurrentTestParameterChanged();
    }

    public event EventHandler? IsSelectedChanged;

    private void RaiseIsSelectedChanged() {
        this.IsSelectedChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? CurrentOperationChanged;

    private void RaiseCurrentOperationChanged() {
        this.CurrentOperationChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? CurrentTestParameterChanged;

    private void RaiseCurrentTestParameterChanged() {
        this.CurrentTestParameterChanged?.Invoke(this, EventArgs.Empty);
    }
}
