using Microsoft.Win32;
using BatchFiles.ViewModels;
using BatchFiles.ViewModels.Messaging;
using MyLibrary.Mvvm.Messaging;
using System.Windows;

namespace BatchFiles.Views.Behaviors
{
    /// <summary>
    /// Attached property that lets the input prompt's view model close the window with a
    /// CloseMessage.
    /// </summary>
    static class InputDialogBoxExtensions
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

        public static readonly DependencyProperty MessengerProperty
            = DependencyProperty.RegisterAttached(
                nameof(Messenger),
                typeof(Messenger),
                typeof(InputDialogBoxExtensions),
                new PropertyMetadata(default, OnMessengerChanged));

        /// <summary>
        /// The handler only attaches to an InputDialogBox and replaces any earlier messenger's
        /// registration.
        /// </summary>
        private static void OnMessengerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not InputDialogBox inputDialogBox)
                return;

            if (e.OldValue is Messenger oldMessenger)
            {
                oldMessenger.Unregister<CloseMessage>(inputDialogBox);
            }

            if (e.NewValue is Messenger newMessenger)
            {
                newMessenger.Register<InputDialogBox, CloseMessage>(
                    inputDialogBox,
                    (recipient, message) =>
                    {
                        recipient.Close();
                    });
            }
        }

        #endregion
    }
}
