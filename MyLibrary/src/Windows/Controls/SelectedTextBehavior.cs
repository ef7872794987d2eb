namespace MyLibrary.Windows.Controls;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

/// <summary>
/// 選択されたテキストを取得に関連する動作ビヘイビアです。
/// </summary>
public static class SelectedTextBehavior
{
    /// <summary>
    /// 管理対象を保持するリストです。
    /// </summary>
    private static List<TextBox> attachingTargets = [];

    /// <summary>
    /// <see cref="TextBox"/> の選択中のテキストを取得または設定する添付プロパティです。
    /// </summary>
    public static readonly DependencyProperty BindableSelectedTextProperty = DependencyProperty.RegisterAttached(
        "BindableSelectedText",
        typeof(string),
        typeof(SelectedTextBehavior),
        new FrameworkPropertyMetadata(
            string.Empty,
            OnBindableSelectedTextChanged));

    /// <summary>
    /// 選択中のテキストを指定する <see cref="BindableSelectedTextProperty"/> の値を取得します。
    /// </summary>
    /// <param name="obj">取得対象の依存プロパティオブジェクトです。</param>
    /// <returns><paramref name="obj"/> に対応する <see cref="BindableSelectedTextProperty"/> の値です。</returns>
    public static string? GetBindableSelectedText(DependencyObject obj)
    {
        return (string?)obj.GetValue(BindableSelectedTextProperty);
    }

    /// <summary>
    /// 選択中のテキストを指定する <see cref="BindableSelectedTextProperty"/> の値を設定します。
    /// </summary>
    /// <param name="obj">設定対象の依存プロパティオブジェクトです。</param>
    /// <param name="value"><see cref="BindableSelectedTextProperty"/> に設定する値です。</param>
    public static void SetBindableSelectedText(DependencyObject obj, string? value)
    {
        obj.SetValue(BindableSelectedTextProperty, value);
    }

    /// <summary>
    /// 選択中のテキストを指定する <see cref="BindableSelectedTextProperty"/> の値が変更された時に実行される処理です。
    /// </summary>
    /// <param name="d"><see cref="TextBox"/> オブジェクトです。</param>
    /// <param name="e"><see cref="BindableSelectedTextProperty"/> のイベント情報です。</param>
    private static void OnBindableSelectedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBox textBox)
        {
            return;
        }

        // The binding mode decides which direction is synced: the control to the source for
        // OneWayToSource and TwoWay, the source to the control for every mode except
        // OneWayToSource.
        var mode = BindingOperations.GetBinding(d, BindableSelectedTextProperty)?.Mode;

        if (mode is BindingMode.OneWayToSource or BindingMode.TwoWay)
        {
            // The list keeps SelectionChanged from being subscribed twice when the value changes
            // repeatedly.
            if (!attachingTargets.Contains(textBox))
            {
                attachingTargets.Add(textBox);

                textBox.Unloaded += TextBox_Unloaded;
                textBox.SelectionChanged += TextBox_SelectionChanged;
            }
        }

        if (mode is not BindingMode.OneWayToSource)
        {
            // Equal text is skipped so that writing back from SelectionChanged does not replace
            // the selection and start a loop.
            if (e.NewValue is string str
                && str != textBox.SelectedText)
            {
                // Setting SelectedText replaces the selected characters in the text box's content;
                // it does not only move the selection.
                textBox.SelectedText = str;
            }
        }
    }

    /// <summary>
    /// <see cref="TextBox"/> がアンロードされた時に実行される処理です。
    /// </summary>
    /// <param name="sender"><see cref="TextBox"/> オブジェクトです。</param>
    /// <param name="e">RoutedEventArgs オブジェクトです。</param>
    private static void TextBox_Unloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        if (attachingTargets.Contains(textBox))
        {
            textBox.Unloaded -= TextBox_Unloaded;
            textBox.SelectionChanged -= TextBox_SelectionChanged;
            attachingTargets.Remove(textBox);
            // Loaded again, the text box takes up its selection again.
            textBox.Loaded += TextBox_Loaded;
        }
    }

    /// <summary>
    /// アンロードされた <see cref="TextBox"/> が再び読み込まれた時に実行される処理です。
    /// </summary>
    /// <param name="sender"><see cref="TextBox"/> オブジェクトです。</param>
    /// <param name="e">RoutedEventArgs オブジェクトです。</param>
    private static void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        textBox.Loaded -= TextBox_Loaded;
        if (!attachingTargets.Contains(textBox))
        {
            attachingTargets.Add(textBox);
            textBox.Unloaded += TextBox_Unloaded;
            textBox.SelectionChanged += TextBox_SelectionChanged;
        }
    }

    /// <summary>
    /// <see cref="TextBox"/> の選択中のテキストが変更された時に実行される処理です。
    /// </summary>
    /// <param name="sender"><see cref="TextBox"/> オブジェクトです。</param>
    /// <param name="e">RoutedEventArgs オブジェクトです。</param>
    private static void TextBox_SelectionChanged(object sender, RoutedEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        // Writing only on a difference stops the property-changed callback from firing again with
        // the same value.
        if (textBox.SelectedText != GetBindableSelectedText(textBox))
        {
            SetBindableSelectedText(textBox, textBox.SelectedText);
        }
    }
}
