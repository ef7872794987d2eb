/*
 * Empty request message whose type alone tells the receiver what is asked.
 */
using MyLibrary.Mvvm.Messaging;

namespace BatchFiles.ViewModels.Messaging;

internal class CloseProgressDialogBoxMessage : RequestMessage<object>
{
    public CloseProgressDialogBoxMessage() { }
}
