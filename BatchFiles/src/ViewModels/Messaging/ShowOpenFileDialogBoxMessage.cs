/*
 * Request message with a file filter, empty by default, and a flag for choosing several files; its
 * type argument is string[].
 */
using MyLibrary.Mvvm.Messaging;

namespace BatchFiles.ViewModels.Messaging;

internal class ShowOpenFileDialogBoxMessage : RequestMessage<string[]>
{
    public ShowOpenFileDialogBoxMessage(string filter = "", bool multiSelect = false)
    {
        Filter = filter;
        MultiSelect = multiSelect;
    }

    public string Filter { get; }

    public bool MultiSelect { get; }
}
