/*
 * Two-button message dialog. Each button stores its index (0 or 1) in MessageDialogResult and then
 * sets DialogResult to true. The description and each button are visible only when their text is
 * non-empty. DefaultButtonIndex and CancelButtonIndex decide which button is the default and which
 * is the cancel button.
 */
using System.Windows;
using System.Windows.Input;
using MyLibrary.Mvvm;

namespace BatchFiles.ViewModels;

internal class MessageDialogBoxViewModel : DialogBoxViewModel {
    public string Title { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;

    public MessageDialogBoxViewModel() {
        this.Button1Command = new DelegateCommand(_ => {
            this.MessageDialogResult = 0;
            this.DialogResult = true;
        });
        this.Button2Command = new DelegateCommand(_ => {
            this.MessageDialogResult = 1;
            this.DialogResult = true;
        });
    }

    public int? MessageDialogResult { get; set; }

    public string? Description { get; set; }

    public Visibility DescriptionVisibility => (string.IsNullOrEmpty(this.Description) == false) ? Visibility.Visible : Visibility.Collapsed;

    public ICommand Button1Command { get; }

    public string? Button1Text { get; set; }

    public Visibility Button1Visibility => (string.IsNullOrEmpty(this.Button1Text) == false) ? Visibility.Visible : Visibility.Collapsed;

    public ICommand Button2Command { get; }

    public string? Button2Text { get; set; }

    public Visibility Button2Visibility => (string.IsNullOrEmpty(this.Button2Text) == false) ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// An index of 1 makes only Button2IsDefault true, while null or any other value makes neither
    /// button the default. The same mapping applies to CancelButtonIndex. These computed properties
    /// raise no change notifications, so each one returns the value based on the settings at the
    /// moment it is read.
    /// </summary>
    public int? DefaultButtonIndex { get; set; }

    public bool Button1IsDefault => this.DefaultButtonIndex == 0;

    public bool Button2IsDefault => this.DefaultButtonIndex == 1;

    public int? CancelButtonIndex { get; set; }

    public bool Button1IsCancel => this.CancelButtonIndex == 0;

    public bool Button2IsCancel => this.CancelButtonIndex == 1;
}
