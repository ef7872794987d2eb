/*
 * Request message carrying the AppSettings to show; its type argument is also AppSettings.
 */
using BatchFiles.Models;
using MyLibrary.Mvvm.Messaging;

namespace BatchFiles.ViewModels.Messaging;

internal class ShowOptionsDialogBoxMessage : RequestMessage<AppSettings>
{
    public ShowOptionsDialogBoxMessage(AppSettings appSettings)
    {
        AppSettings = appSettings;
    }

    public AppSettings AppSettings { get; }
}
