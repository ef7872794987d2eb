/*
 * Attached Messenger property for BatchProjectDialogBox: when the value changes, the change
 * callback moves the dialog's message handlers from the old messenger to the new one. The handlers
 * close the dialog, or open an input box, folder picker or file picker over it and reply with what
 * the user entered or chose. Setting the property on any other element type does nothing, and
 * setting it to null only removes the old handlers.
 */
using BatchFiles.ViewModels;
using BatchFiles.ViewModels.Messaging;
using Microsoft.Win32;
using MyLibrary.Mvvm.Messaging;
using System.Windows;

namespace BatchFiles.Views.Behaviors
{
    static class BatchProjectDialogBoxExtensions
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
        /// Registered as an attached property with a null default, so handlers are added only when
        /// a real Messenger is assigned; the registered name matches the GetMessenger/SetMessenger
        /// pair that XAML uses to set it.
        /// </summary>
        public static readonly DependencyProperty MessengerProperty
            = DependencyProperty.RegisterAttached(
                nameof(Messenger),
                typeof(Messenger),
                typeof(BatchProjectDialogBoxExtensions),
                new PropertyMetadata(default, OnMessengerChanged));

        /// <summary>
        /// Runs on each value change, with both the old and the new value in the event args, so one
        /// call can unregister from one messenger and register on another.
        /// </summary>
        private static void OnMessengerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not BatchProjectDialogBox batchProjectDialogBox)
                return;

            // Unregisters the same four message types that are registered below, so after a swap
            // no handler tied to this dialog stays on the old messenger; a message type added
            // below needs a matching line here.
            if (e.OldValue is Messenger oldMessenger)
            {
                oldMessenger.Unregister<CloseMessage>(batchProjectDialogBox);
                oldMessenger.Unregister<ShowInputDialogBoxMessage>(batchProjectDialogBox);
                oldMessenger.Unregister<ShowOpenFolderDialogBoxMessage>(batchProjectDialogBox);
                oldMessenger.Unregister<ShowOpenFileDialogBoxMessage>(batchProjectDialogBox);
            }

            if (e.NewValue is Messenger newMessenger)
            {
                newMessenger.Register<BatchProjectDialogBox, CloseMessage>(
                    batchProjectDialogBox,
                    (recipient, message) =>
                    {
                        recipient.Close();
                    });

                newMessenger.Register<BatchProjectDialogBox, ShowInputDialogBoxMessage>(
                    batchProjectDialogBox,
                    (recipient, message) =>
                    {
                        // The input box is owned by the dialog that got the message, and its view
                        // model is filled from the message's title, text, input name and default
                        // value.
                        InputDialogBox inputDialogBox = new InputDialogBox { Owner = recipient };

                        InputDialogBoxViewModel vm = new InputDialogBoxViewModel();
                        vm.Title = message.Title;
                        vm.Message = message.Message;
                        vm.InputName = message.InputName;
                        vm.InputValue = message.DefaultInputValue;

                        inputDialogBox.DataContext = vm;
                        // A reply is sent only when ShowDialog returns true; false or null, such
                        // as on cancel, sends nothing back.
                        if (inputDialogBox.ShowDialog() == true)
                            message.Reply(vm.InputValue);
                    });

                newMessenger.Register<BatchProjectDialogBox, ShowOpenFolderDialogBoxMessage>(
                    batchProjectDialogBox,
                    (recipient, message) =>
                    {
                        OpenFolderDialog dialog = new OpenFolderDialog();
                        dialog.Multiselect = message.MultiSelect;
                        // The reply is always an array: with MultiSelect every chosen folder,
                        // otherwise the one FolderName wrapped in a one-element array.
                        if (dialog.ShowDialog(recipient) == true)
                            message.Reply(message.MultiSelect ? dialog.FolderNames : [dialog.FolderName]);
                    });

                newMessenger.Register<BatchProjectDialogBox, ShowOpenFileDialogBoxMessage>(
                    batchProjectDialogBox,
                    (recipient, message) =>
                    {
                        // The filter string is passed through unchanged, so the sender must give
                        // it in the OpenFileDialog "description|pattern" format.
                        OpenFileDialog dialog = new OpenFileDialog();
                        dialog.Filter = message.Filter;
                        dialog.Multiselect = message.MultiSelect;
                        if (dialog.ShowDialog(recipient) == true)
                            message.Reply(message.MultiSelect ? dialog.FileNames : [dialog.FileName]);
                    });
            }
        }

        #endregion
    }
}
