/*
 * Request message with the title, message, input name and starting value for an input dialog,
 * where the starting value defaults to empty; its type argument is string.
 */
using MyLibrary.Mvvm.Messaging;

namespace BatchFiles.ViewModels.Messaging;

internal class ShowInputDialogBoxMessage : RequestMessage<string>
{
    public ShowInputDialogBoxMessage(string title, string message, string inputName, string defaultInputValue = "")
    {
        Title = title;
        Message = message;
        InputName = inputName;
        DefaultInputValue = defaultInputValue;
    }

    public string Title { get; }

    public string Message { get; }

    public string InputName { get; }

    public string DefaultInputValue { get; }
}
