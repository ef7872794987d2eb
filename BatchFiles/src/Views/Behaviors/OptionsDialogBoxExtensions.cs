using System.Windows;
using BatchFiles.ViewModels.Messaging;
using MyLibrary.Mvvm.Messaging;

namespace BatchFiles.Views.Behaviors;

/// <summary>
/// <see cref="OptionsDialogBox"/> の拡張機能を提供するクラスです。
/// </summary>
internal static class OptionsDialogBoxExtensions {
    /// <summary>
    /// メッセージの送受信に使用するメッセンジャーを表す DependencyProperty。
    /// </summary>
    public static readonly DependencyProperty MessengerProperty =
        DependencyProperty.RegisterAttached("Messenger", typeof(Messenger), typeof(OptionsDialogBoxExtensions), new PropertyMetadata(null, OnMessengerChanged));

    /// <summary>
    /// メッセージの送受信に使用するメッセンジャーを取得する。
    /// </summary>
    /// <param name="obj"><see cref="MessengerProperty"/> を含むオブジェクト。</param>
    /// <returns>メッセージの送受信に使用するメッセンジャー。</returns>
    public static Messenger GetMessenger(DependencyObject obj) {
        return (Messenger)obj.GetValue(MessengerProperty);
    }

    /// <summary>
    /// メッセージの送受信に使用するメッセンジャーを設定する。
    /// </summary>
    /// <param name="obj"><see cref="MessengerProperty"/> を含むオブジェクト。</param>
    /// <param name="value">メッセージの送受信に使用するメッセンジャー。</param>
    public static void SetMessenger(DependencyObject obj, Messenger value) {
        obj.SetValue(MessengerProperty, value);
    }

    /// <summary>
    /// 指定したオブジェクトの <see cref="MessengerProperty"/> の値が変更された時に実行する処理。
    /// </summary>
    /// <param name="d"><see cref="MessengerProperty"/> を含むオブジェクト。</param>
    /// <param name="e">利用不可。</param>
    private static void OnMessengerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        // Attaching this property to anything other than an OptionsDialogBox has no effect.
        if (d is not OptionsDialogBox window) {
            return;
        }

        // Unregistering from the previous messenger first keeps a reassigned messenger from also
        // closing this window on its CloseMessage.
        if (e.OldValue is Messenger oldValue) {
            oldValue.Unregister<CloseMessage>(window);
        }

        // A null new value only detaches, so clearing the property leaves the window with no close
        // handler.
        if (e.NewValue is Messenger newValue) {
            // CloseMessage を受け取った時にウィンドウを閉じる。
            newValue.Register<OptionsDialogBox, CloseMessage>(window, (recipient, _) => recipient.Close());
        }
    }
}
