/*
 * Holds the input dialog's Title, Message, InputName and InputValue; all start empty and raise no
 * change notifications.
 */
namespace BatchFiles.ViewModels;

internal class InputDialogBoxViewModel : DialogBoxViewModel {
    public string Title { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;

    public string InputName { get; set; } = string.Empty;

    public string InputValue { get; set; } = string.Empty;
}
