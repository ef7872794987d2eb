/*
 * Attached property that mirrors a bool? on a Window to and from its DialogResult. A binding can
 * close a dialog by setting a result and can read the result after the window closes. A static
 * list records windows whose Closed handler is attached, so each window subscribes once and is
 * removed from the list when it closes.
 */
using System.Collections.Generic;
using System.Windows;

namespace MyLibrary.Windows;

/// <summary>
/// 結果ダイアログのビヘイビア
/// </summary>
public static class DialogResultBehavior
{
    /// <summary>
    /// 結果ダイアログ
    /// </summary>
    public static readonly DependencyProperty BindableDialogResultProperty =
        DependencyProperty.RegisterAttached(
            "BindableDialogResult",
            typeof(bool?),
            typeof(DialogResultBehavior),
            new FrameworkPropertyMetadata(null, OnBindableDialogResultChanged)
        );

    public static bool? GetBindableDialogResult(DependencyObject obj) => (bool?)obj.GetValue(BindableDialogResultProperty);

    public static void SetBindableDialogResult(DependencyObject obj, bool? value) => obj.SetValue(BindableDialogResultProperty, value);

    private static readonly List<Window> attachingTargets = [];
    private static void OnBindableDialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Window window) return;
        if (!attachingTargets.Contains(window))
        {
            attachingTargets.Add(window);
            window.Closed += Window_Closed;
        }
        // Null never writes DialogResult. Setting it to true or false on a window shown with
        // ShowDialog closes that window.
        if (e.NewValue is bool boolValue && boolValue != window.DialogResult)
        {
            window.DialogResult = boolValue;
        }
    }

    private static void Window_Closed(object? sender, EventArgs e)
    {
        if (sender is not Window window) return;
        if (window.DialogResult != GetBindableDialogResult(window)) SetBindableDialogResult(window, window.DialogResult);
        window.Closed -= Window_Closed;
        _ = attachingTargets.Remove(window);
    }
}
