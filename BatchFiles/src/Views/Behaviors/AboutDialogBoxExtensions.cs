using BatchFiles.ViewModels.Messaging;
using MyLibrary.Mvvm.Messaging;
using System.Windows;

namespace BatchFiles.Views.Behaviors
{
    /// <summary>
    /// Attached property that ties the about box to a messenger so the view model can close it with
    /// a CloseMessage.
    /// </summary>
    static class AboutDialogBoxExtensions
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
                typeof(AboutDialogBoxExtensions),
                new PropertyMetadata(default, OnMessengerChanged));

        /// <summary>
        /// The attached property only takes effect on an AboutDialogBox; on other elements it is
        /// stored but nothing is registered.
        /// </summary>
        private static void OnMessengerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not AboutDialogBox aboutDialogBox)
                return;

            // The old messenger is unregistered before the new one is registered, so swapping
            // messengers leaves no handler behind that would close the window twice or keep it
            // referenced.
            if (e.OldValue is Messenger oldMessenger)
            {
                oldMessenger.Unregister<CloseMessage>(aboutDialogBox);
            }

            if (e.NewValue is Messenger newMessenger)
            {
                newMessenger.Register<AboutDialogBox, CloseMessage>(
                    aboutDialogBox,
                    (recipient, message) =>
                    {
                        recipient.Close();
                    });
            }
        }

        #endregion
    }
}
