/*
 * Abstract base for window view models, exposing the window state and commands to minimize,
 * maximize, restore and close. The first three commands only set WindowState, and close sends a
 * CloseMessage.
 */
using BatchFiles.ViewModels.Messaging;
using MyLibrary;
using MyLibrary.Mvvm.Messaging;
using System.Windows;
using System.Windows.Input;

namespace BatchFiles.ViewModels;

internal abstract class WindowViewModel : MessageSenderViewModel
{
    private WindowState windowState;

    public WindowViewModel()
    {
        MinimizeCommand = new MyLibrary.Mvvm.DelegateCommand(parameter => WindowState = WindowState.Minimized);
        MaximizeCommand = new MyLibrary.Mvvm.DelegateCommand(parameter => WindowState = WindowState.Maximized);
        RestoreCommand = new MyLibrary.Mvvm.DelegateCommand(parameter => WindowState = WindowState.Normal);
        CloseCommand = new MyLibrary.Mvvm.DelegateCommand(parameter => SendMessage(new CloseMessage()));
    }

    public WindowState WindowState
    {
        get => windowState;
        set
        {
            // Notifies only on a real change, so setting the current state again raises nothing.
            if (value != windowState)
            {
                windowState = value;
                NotifyPropertyChanged();
            }
        }
    }

    public ICommand MinimizeCommand { get; }

    public ICommand MaximizeCommand { get; }

    public ICommand RestoreCommand { get; }

    public ICommand CloseCommand { get; }
}
