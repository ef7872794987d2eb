namespace MyLibrary.Windows.Controls;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

/// <summary>
/// プレースホルダーテキストを表示する動作ビヘイビアです。
/// </summary>
public static class PlaceholderBehavior
{
    /// <summary>
    /// アダプタの管理情報を保持するディクショナリです。
    /// </summary>
    private static Dictionary<TextBox, PlaceholderAdorner> attachingTargets = [];

    /// <summary>
    /// <see cref="TextBox"/> の値が無い場合フィールド内に表示する文字列を取得または設定する添付プロパティです。
    /// </summary>
    public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached(
        "Placeholder",
        typeof(string),
        typeof(PlaceholderBehavior),
        new FrameworkPropertyMetadata(
            null,
            OnPlaceholderChanged));

    /// <summary>
    /// <see cref="TextBox"/> の値が無い場合フィールド内に表示する文字列を指定する <see cref="PlaceholderProperty"/> の値を取得します。
    /// </summary>
    /// <param name="obj">取得対象の依存プロパティオブジェクトです。</param>
    /// <returns><paramref name="obj"/> に対応する <see cref="PlaceholderProperty"/> の値です。</returns>
    public static string? GetPlaceholder(DependencyObject obj)
    {
        return (string?)obj.GetValue(PlaceholderProperty);
    }

    /// <summary>
    /// <see cref="TextBox"/> の値が無い場合フィールド内に表示する文字列を指定する <see cref="PlaceholderProperty"/> の値を設定します。
    /// </summary>
    /// <param name="obj">設定対象の依存プロパティオブジェクトです。</param>
    /// <param name="value"><see cref="PlaceholderProperty"/> に設定する値です。</param>
    public static void SetPlaceholder(DependencyObject obj, string? value)
    {
        obj.SetValue(PlaceholderProperty, value);
    }

    /// <summary>
    /// <see cref="TextBox"/> の値が無い場合フィールド内に表示する文字列の値が変更された時に実行される処理です。
    /// </summary>
    /// <param name="d"><see cref="TextBox"/> オブジェクトです。</param>
    /// <param name="e"><see cref="PlaceholderProperty"/> のイベント情報です。</param>
    private static void OnPlaceholderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is TextBox textBox)
        {
            // A null or empty placeholder detaches the behaviour, and a non-empty one attaches it.
            if (e.NewValue is string str
                && str.Length is not 0)
            {
                // An existing adorner is reused and only its text is replaced, so the handlers are
                // never subscribed twice.
                if (attachingTargets.TryGetValue(textBox, out var adorner))
                {
                    adorner.Text = str;
                    return;
                }

                attachingTargets[textBox] = new(textBox, str);
                textBox.Loaded += TextBox_Loaded;
                textBox.Unloaded += TextBox_Unloaded;
                textBox.TextChanged += TextBox_TextChanged;

                // A text box that is not loaded yet gets its adorner from TextBox_Loaded instead.
                if (textBox.IsLoaded)
                {
                    UpdateAdorner(textBox);
                }
            }
            else if(attachingTargets.ContainsKey(textBox))
            {
                textBox.Loaded -= TextBox_Loaded;
                textBox.Unloaded -= TextBox_Unloaded;
                textBox.TextChanged -= TextBox_TextChanged;
                RemoveAdorner(textBox);
                attachingTargets.Remove(textBox);
            }
        }
    }

    /// <summary>
    /// <see cref="TextBox"/> に対応する <see cref="PlaceholderAdorner"/> を更新します。
    /// </summary>
    /// <param name="textBox">更新する <see cref="TextBox"/> です。</param>
    private static void UpdateAdorner(TextBox textBox)
    {
        if (textBox.Text.Length == 0)
        {
            ShowAdorner(textBox);
        }
        else
        {
            HideAdorner(textBox);
        }
    }

    /// <summary>
    /// <see cref="TextBox"/> に対応する <see cref="PlaceholderAdorner"/> を表示します。
    /// </summary>
    /// <param name="textBox"><see cref="PlaceholderAdorner"/> を表示する <see cref="TextBox"/> です。</param>
    private static void ShowAdorner(TextBox textBox)
    {
        // IsLoaded on the adorner is used to tell whether it has already been added to a layer; if
        // so, only its visibility is toggled.
        if (attachingTargets[textBox].IsLoaded)
        {
            attachingTargets[textBox].Visibility = Visibility.Visible;
        }
        else
        {
            // The adorner layer can be null before the text box is placed under an
            // AdornerDecorator, and then no hint is shown.
            var layer = AdornerLayer.GetAdornerLayer(textBox);
            if (layer is not null)
            {
                layer.Add(attachingTargets[textBox]);
                // An adorner hidden before it was first added is shown now.
                attachingTargets[textBox].Visibility = Visibility.Visible;
                // Clipping keeps the hint inside the text box when the text is longer than the
                // box.
                attachingTargets[textBox].IsClipEnabled = true;
            }
        }
    }

    /// <summary>
    /// <see cref="TextBox"/> に対応する <see cref="PlaceholderAdorner"/> を非表示にします。
    /// </summary>
    /// <param name="textBox"><see cref="PlaceholderAdorner"/> を非表示にする <see cref="TextBox"/> です。</param>
    private static void HideAdorner(TextBox textBox)
    {
        attachingTargets[textBox].Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// <see cref="TextBox"/> に対応する <see cref="PlaceholderAdorner"/> を削除します。
    /// </summary>
    /// <param name="textBox"><see cref="PlaceholderAdorner"/> を削除する <see cref="TextBox"/> です。</param>
    private static void RemoveAdorner(TextBox textBox)
    {
        // The layer is the adorner's own parent, which an unloaded text box may no longer reach.
        if (VisualTreeHelper.GetParent(attachingTargets[textBox]) is AdornerLayer layer)
        {
            layer.Remove(attachingTargets[textBox]);
        }
    }

    /// <summary>
    /// <see cref="TextBox"/> が読み込まれた時に実行される処理です。
    /// </summary>
    /// <param name="sender"><see cref="TextBox"/> オブジェクトです。</param>
    /// <param name="e">RoutedEventArgs オブジェクトです。</param>
    private static void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        // A text box loaded again after unloading is tracked again, unless its placeholder was
        // cleared meanwhile.
        if (!attachingTargets.ContainsKey(textBox))
        {
            if (GetPlaceholder(textBox) is not { Length: > 0 } placeholder)
            {
                textBox.Loaded -= TextBox_Loaded;
                return;
            }

            attachingTargets[textBox] = new(textBox, placeholder);
            textBox.Unloaded += TextBox_Unloaded;
            textBox.TextChanged += TextBox_TextChanged;
        }

        UpdateAdorner(textBox);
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

        // The adorner leaves its layer and the text box leaves tracking; the Loaded handler stays,
        // so the hint comes back when the text box is loaded again.
        RemoveAdorner(textBox);
        textBox.Unloaded -= TextBox_Unloaded;
        textBox.TextChanged -= TextBox_TextChanged;
        attachingTargets.Remove(textBox);
    }

    /// <summary>
    /// <see cref="TextBox"/> のテキストが変更された時に実行される処理です。
    /// </summary>
    /// <param name="sender"><see cref="TextBox"/> オブジェクトです。</param>
    /// <param name="e">TextChangedEventArgs オブジェクトです。</param>
    private static void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        UpdateAdorner(textBox);
    }
}
