/*
 * Empty request message, sent by WindowViewModel.CloseCommand; carries no data.
 */
using MyLibrary.Mvvm.Messaging;

namespace BatchFiles.ViewModels.Messaging;

internal class CloseMessage : RequestMessage<object>
{
    public CloseMessage() { }
}
