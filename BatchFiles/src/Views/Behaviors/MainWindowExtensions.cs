/*
 * Attached Messenger property for MainWindow that turns view-model messages into window actions.
 * When the value changes, the callback unregisters ten message types from the old messenger and
 * registers ten handlers on the new one, each receiving the main window as recipient. The handlers
 * close the window, open modal dialogs (options, message, task log, batch project, about, file and
 * folder pickers) owned by it and reply with the user's result, or show and close a modeless
 * progress window. Each modal handler builds a view model from the message, sets it as
 * DataContext, shows the dialog and replies only when a result exists.
 */
using BatchFiles.ViewModels;
using BatchFiles.ViewModels.Messaging;
using Microsoft.Win32;
using MyLibrary;
using MyLibrary.Mvvm.Messaging;
using MyLibrary.Windows;
using System.Windows;

namespace BatchFiles.Views.Behaviors
{
    static class MainWindowExtensions
    {
        #region Messenger 依存関係プロパティ

        /// <summary>
        /// <see cref="DependencyObject" /> から <see cref="Messenger" /> を取得します。
        /// </summary>
        /// <param name="obj">
        /// <see cref="Messenger" /> を取得する <see cref="DependencyObject" />。
        /// </param>
        /// <returns>
        /// <paramref name="obj" /> の <see cref="Messenger" />。
        /// </returns>
        public static Messenger GetMessenger(DependencyObject obj) => (Messenger)obj.GetValue(MessengerProperty);

        /// <summary>
        /// <see cref="DependencyObject" /> に <see cref="Messenger" /> を設定します。
        /// </summary>
        /// <param name="obj">
        /// <see cref="Messenger" /> を設定する <see cref="DependencyObject" />。
        /// </param>
        /// <param name="value">
        /// <paramref name="obj" /> に設定する <see cref="Messenger" />。
        /// </param>
        public static void SetMessenger(DependencyObject obj, Messenger value) => obj.SetValue(MessengerProperty, value);

        /// <summary>
        /// Null default, so no handler is registered until a Messenger is assigned to the window.
        /// </summary>
        public static readonly DependencyProperty MessengerProperty
            = DependencyProperty.RegisterAttached(
                nameof(Messenger),
                typeof(Messenger),
                typeof(MainWindowExtensions),
                new PropertyMetadata(default, OnMessengerChanged));

        /// <summary>
        /// Elements other than MainWindow are ignored, so attaching this property elsewhere has no
        /// effect.
        /// </summary>
        private static void OnMessengerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not MainWindow mainWindow)
                return;

            // The ten types here must stay in step with the ten Register calls below, or a
            // swapped-out messenger would keep delivering to this window.
            if (e.OldValue is Messenger oldMessenger)
            {
                oldMessenger.Unregister<CloseMessage>(mainWindow);
                oldMessenger.Unregister<ShowOptionsDialogBoxMessage>(mainWindow);
                oldMessenger.Unregister<ShowMessageDialogBoxMessage>(mainWindow);
                oldMessenger.Unregister<ShowTaskLogDialogBoxMessage>(mainWindow);
                oldMessenger.Unregister<ShowProgressDialogBoxMessage>(mainWindow);
                oldMessenger.Unregister<CloseProgressDialogBoxMessage>(mainWindow);
                oldMessenger.Unregister<ShowOpenFileDialogBoxMessage>(mainWindow);
                oldMessenger.Unregister<ShowOpenFolderDialogBoxMessage>(mainWindow);
                oldMessenger.Unregister<ShowBatchProjectDialogBoxMessage>(mainWindow);
                oldMessenger.Unregister<ShowAboutDialogBoxMessage>(mainWindow);
            }

            if (e.NewValue is Messenger newMessenger)
            {
                newMessenger.Register<MainWindow, CloseMessage>(
                    mainWindow,
                    (recipient, message) =>
                    {
                        recipient.Close();
                    });

                newMessenger.Register<MainWindow, ShowOptionsDialogBoxMessage>(
                    mainWindow,
                    (recipient, message) =>
                    {
                        // The view model gets the message's settings and the reply sends
                        // vm.AppSettings back only on a true dialog result.
                        OptionsDialogBoxViewModel vm = new OptionsDialogBoxViewModel(message.AppSettings);
                        OptionsDialogBox dialogBox = new OptionsDialogBox();
                        dialogBox.DataContext = vm;
                        dialogBox.Owner = recipient;
                        if (dialogBox.ShowDialog() == true)
                            message.Reply(vm.AppSettings);
                    });

                newMessenger.Register<MainWindow, ShowMessageDialogBoxMessage>(
                    mainWindow,
                    (recipient, message) =>
                    {
                        // Copies button texts and the default and cancel button indexes from the
                        // message into the view model the dialog binds to.
                        MessageDialogBoxViewModel vm = new MessageDialogBoxViewModel
                        {
                            Title = message.Title,
                            Message = message.Message,
                            Description = message.Description,
                            Button1Text = message.Button1Text,
                            Button2Text = message.Button2Text,
                            DefaultButtonIndex = message.DefaultButtonIndex,
                            CancelButtonIndex = message.CancelButtonIndex
                        };
                        MessageDialogBox dialogBox = new MessageDialogBox();
                        dialogBox.DataContext = vm;
                        dialogBox.Owner = recipient;
                        // The ShowDialog return value is ignored here; the outcome is read from
                        // vm.MessageDialogResult, and no reply goes out when it has no value.
                        dialogBox.ShowDialog();
                        if (vm.MessageDialogResult.HasValue)
                            message.Reply(vm.MessageDialogResult.Value);
                    });

                newMessenger.Register<MainWindow, ShowTaskLogDialogBoxMessage>(
                    mainWindow,
                    (recipient, message) =>
                    {
                        // Same pattern as the message dialog, plus the log name, items and filter
                        // that the task log dialog displays.
                        TaskLogDialogBoxViewModel vm = new TaskLogDialogBoxViewModel
                        {
                            Title = message.Title,
                            Message = message.Message,
                            LogName = message.LogName,
                            LogItems = message.LogItems,
                            LogFilter = message.LogFilter,
                            Button1Text = message.Button1Text,
                            Button2Text = message.Button2Text,
                            DefaultButtonIndex = message.DefaultButtonIndex,
                            CancelButtonIndex = message.CancelButtonIndex
                        };
                        TaskLogDialogBox dialogBox = new TaskLogDialogBox();
                        dialogBox.DataContext = vm;
                        dialogBox.Owner = recipient;
                        dialogBox.ShowDialog();
                        // Replies with the view model's result only if one was set while the
                        // dialog was open.
                        if (vm.TaskLogDialogResult.HasValue)
                            message.Reply(vm.TaskLogDialogResult.Value);
                    });

                // No reply: the progress window is opened with Show, so the handler returns at
                // once and the sender keeps running while the window stays up.
                newMessenger.Register<MainWindow, ShowProgressDialogBoxMessage>(
                    mainWindow,
                    (recipient, message) =>
                    {
                        ProgressDialogBoxViewModel vm = new ProgressDialogBoxViewModel
                        {
                            Title = message.Title,
                            Message = message.Message,
                            CancelTaskCommand = message.CancelTaskCommand
                        };
                        ProgressDialogBox dialogBox = new ProgressDialogBox();
                        dialogBox.DataContext = vm;
                        dialogBox.Owner = recipient;
                        // Modeless but owned by the main window, which is what lets the
                        // CloseProgressDialogBoxMessage handler find it later in OwnedWindows.
                        dialogBox.Show();
                    });

                newMessenger.Register<MainWindow, CloseProgressDialogBoxMessage>(
                    mainWindow,
                    (recipient, message) =>
                    {
                        // Searches the main window's owned windows for the first one of exactly
                        // type ProgressDialogBox; if none is open, nothing happens.
                        foreach (Window window in recipient.OwnedWindows)
                        {
                            if (window.GetType() == typeof(ProgressDialogBox))
                            {
                                // Sets PreventCloseBehavior.PreventCloseProperty to false on the
                                // window before calling Close, then stops after that first match.
                                window.SetValue(PreventCloseBehavior.PreventCloseProperty, false);
                                window.Close();
                                break;
                            }
                        }
                    });

                newMessenger.Register<MainWindow, ShowOpenFileDialogBoxMessage>(
                    mainWindow,
                    (recipient, message) =>
                    {
                        // As in the batch project dialog, the reply is an array of every chosen
                        // file, or the single FileName in a one-element array.
                        OpenFileDialog dialog = new OpenFileDialog();
                        dialog.Filter = message.Filter;
                        dialog.Multiselect = message.MultiSelect;
                        if (dialog.ShowDialog(recipient) == true)
                            message.Reply(message.MultiSelect ? dialog.FileNames : [dialog.FileName]);
                    });

                newMessenger.Register<MainWindow, ShowOpenFolderDialogBoxMessage>(
                    mainWindow,
                    (recipient, message) =>
                    {
                        OpenFolderDialog dialog = new OpenFolderDialog();
                        dialog.Multiselect = message.MultiSelect;
                        if (dialog.ShowDialog(recipient) == true)
                            message.Reply(message.MultiSelect ? dialog.FolderNames : [dialog.FolderName]);
                    });

                newMessenger.Register<MainWindow, ShowBatchProjectDialogBoxMessage>(
                    mainWindow,
                    (recipient, message) =>
                    {
                        // The view model receives the message's batch project and test files, and
                        // the reply returns vm.BatchProject only when the dialog result is true.
                        BatchProjectDialogBoxViewModel vm = new BatchProjectDialogBoxViewModel(message.BatchProject, message.TestFiles);
                        BatchProjectDialogBox dialogBox = new BatchProjectDialogBox { Owner = recipient };
                        dialogBox.DataContext = vm;

                        // Position is computed before showing: the main window's current bounds
                        // and a rectangle sized from the saved BatchProjectDialogBoxWidth and
                        // BatchProjectDialogBoxHeight settings are combined with Center, then
                        // passed to OffsetIfNotContains against the desktop work area.
                        Rect currentBounds = new Rect(mainWindow.Left, mainWindow.Top, mainWindow.Width, mainWindow.Height);
                        Rect newBounds = new Rect(0, 0, Models.AppSettings.Default.BatchProjectDialogBoxWidth, Models.AppSettings.Default.BatchProjectDialogBoxHeight);
                        newBounds = currentBounds.Center(newBounds);
                        newBounds = SystemParameters.WorkArea.OffsetIfNotContains(newBounds);
                        // Only Left and Top are set from the computed rectangle; the dialog's size
                        // is not set in this handler.
                        dialogBox.Left = newBounds.Left;
                        dialogBox.Top = newBounds.Top;

                        if (dialogBox.ShowDialog() == true)
                            message.Reply(vm.BatchProject);
                    });

                newMessenger.Register<MainWindow, ShowAboutDialogBoxMessage>(
                    mainWindow,
                    (recipient, message) =>
                    {
                        // The about dialog returns nothing, so the message gets no reply.
                        AboutDialogBoxViewModel vm = new AboutDialogBoxViewModel();
                        AboutDialogBox dialogBox = new AboutDialogBox { Owner = recipient };
                        dialogBox.DataContext = vm;
                        dialogBox.ShowDialog();
                    });
            }
        }

        #endregion
    }
}
