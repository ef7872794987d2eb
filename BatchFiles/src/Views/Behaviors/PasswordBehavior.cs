using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using BatchFiles.Models;

namespace BatchFiles.Views.Behaviors;

/// <summary>
/// パスワード保護されたデータをバインドするための <see cref="PasswordBox"/> のビヘイビア。
/// </summary>
internal static class PasswordBehavior {
    /// <summary>
    /// パスワード保護されたデータをバインドするためのプロパティ。
    /// </summary>
    public static readonly DependencyProperty BindablePasswordProperty =
        DependencyProperty.RegisterAttached("BindablePassword", typeof(string), typeof(PasswordBehavior), new PropertyMetadata(CipherProvider.Default.Encrypt(string.Empty), OnBindablePasswordChanged));

    /// <summary>
    /// このビヘイビアを割り当てた <see cref="PasswordBox"/> の一覧 (弱参照)。
    /// </summary>
    private static readonly ConditionalWeakTable<PasswordBox, object?> attachingTargets = new();

    /// <summary>
    /// パスワード保護されたデータの値を取得する。
    /// </summary>
    /// <param name="obj"><see cref="BindablePasswordProperty"/> を含むオブジェクト。</param>
    /// <returns>値。</returns>
    public static string GetBindablePassword(DependencyObject obj) {
        return (string)obj.GetValue(BindablePasswordProperty);
    }

    /// <summary>
    /// パスワード保護されたデータの値を設定する。
    /// </summary>
    /// <param name="obj"><see cref="BindablePasswordProperty"/> を含むオブジェクト。</param>
    /// <param name="value">値。</param>
    public static void SetBindablePassword(DependencyObject obj, string value) {
        obj.SetValue(BindablePasswordProperty, value);
    }

    /// <summary>
    /// 指定したオブジェクトの <see cref="BindablePasswordProperty"/> の値が変更された時に実行する処理。
    /// </summary>
    /// <param name="d"><see cref="BindablePasswordProperty"/> を含むオブジェクト。</param>
    /// <param name="e">利用不可。</param>
    private static void OnBindablePasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        if (d is not PasswordBox passwordBox) {
            return;
        }

        // The table makes sure the PasswordChanged handler is added once per box; without it, each
        // value change would add another handler. It holds the boxes weakly, so a closed dialog's
        // boxes can be collected.
        if (!attachingTargets.TryGetValue(passwordBox, out _)) {
            attachingTargets.Add(passwordBox, null);
            passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
        }

        if (e.NewValue is string newEncryptedValue) {
            var newValue = CipherProvider.Default.Decrypt(newEncryptedValue);
            // Assigning Password raises PasswordChanged, which writes the property back; this
            // comparison stops that loop when the value is already the same.
            if (newValue != passwordBox.Password) {
                passwordBox.Password = newValue;
            }
        }
    }

    /// <summary>
    /// <see cref="PasswordBox.PasswordChanged"/> が発生時に実行する処理。
    /// </summary>
    /// <param name="sender">イベントの発生元のオブジェクト。</param>
    /// <param name="e">利用不可。</param>
    private static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) {
        if (sender is not PasswordBox passwordBox) {
            return;
        }

        var oldValue = CipherProvider.Default.Decrypt(GetBindablePassword(passwordBox));
        var newValue = passwordBox.Password;
        // The property holds only encrypted text, so the comparison is on decrypted values;
        // skipping equal values avoids a change callback that would reset the box.
        if (newValue != oldValue) {
            SetBindablePassword(passwordBox, CipherProvider.Default.Encrypt(newValue));
        }
    }
}
