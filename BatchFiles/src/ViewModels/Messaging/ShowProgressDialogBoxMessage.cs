/*
 * Request message with a title, a message and a command for cancelling the task, which may be
 * null; its type argument is string.
 */
using MyLibrary.Mvvm.Messaging;
using System.Windows.Input;

namespace BatchFiles.ViewModels.Messaging;

internal class ShowProgressDialogBoxMessage : RequestMessage<string>
{
    public ShowProgressDialogBoxMessage(string title, string message, ICommand? cancelTaskCommand)
    {
        Title = title;
        Message = message;
        CancelTaskCommand = cancelTaskCommand;
    }

    public string Title { get; }
    
    public string Message { get; }

    public ICommand? CancelTaskCommand { get; }
}
