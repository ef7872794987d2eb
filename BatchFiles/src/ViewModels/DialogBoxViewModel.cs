/*
 * Base for dialog view models. OkCommand sets DialogResult to true and CancelCommand sets it to
 * false, each raising a change notification. DialogResult stays null until one of them runs.
 */
using System.Windows.Input;
using MyLibrary.Mvvm;

namespace BatchFiles.ViewModels;

internal abstract class DialogBoxViewModel : WindowViewModel {
    private bool? dialogResult;

    public DialogBoxViewModel() {
        this.OkCommand = new DelegateCommand(_ => this.DialogResult = true);
        this.CancelCommand = new DelegateCommand(_ => this.DialogResult = false);
    }

    public bool? DialogResult {
        get => this.dialogResult;
        set {
            this.dialogResult = value;
            this.NotifyPropertyChanged(nameof(this.DialogResult));
        }
    }

    public ICommand OkCommand { get; }

    public ICommand CancelCommand { get; }
}
