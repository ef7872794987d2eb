/*
 * Request message stating whether several folders may be chosen; its type argument is string[].
 */
using MyLibrary.Mvvm.Messaging;

namespace BatchFiles.ViewModels.Messaging;

internal class ShowOpenFolderDialogBoxMessage : RequestMessage<string[]>
{
    public ShowOpenFolderDialogBoxMessage(bool multiSelect = false)
    {
        MultiSelect = multiSelect;
    }

    public bool MultiSelect { get; }
}
