/*
 * Attached property that cancels a Window's closing while it is true. Setting it true subscribes
 * the window's Closing and Closed events once, tracked in a static list. Setting it false, or the
 * window closing, unsubscribes the window and removes it from the list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace MyLibrary.Windows;

/// <summary>
/// ウィンドウを閉じることを防ぐビヘイビア
/// </summary>
public class PreventCloseBehavior
{
    /// <summary>
    /// ウィンドウを閉じることを防ぐかどうか
    /// </summary>
    public static readonly DependencyProperty PreventCloseProperty =
        DependencyProperty.RegisterAttached(
            "PreventClose",
            typeof(bool),
            typeof(PreventCloseBehavior),
            new FrameworkPropertyMetadata(false, OnPreventCloseChanged)
        );

    public static bool GetPreventClose(DependencyObject obj) => (bool)obj.GetValue(PreventCloseProperty);

    public static void SetPreventClose(DependencyObject obj, bool value) => obj.SetValue(PreventCloseProperty, value);

    private static readonly List<Window> attachingTargets = [];
    private static void OnPreventCloseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Window window) return;
        if (e.NewValue is true)
        {
            AttachWindow(window);
        }
        else
        {
            DetachWindow(window);
        }
    }

    private static void AttachWindow(Window window)
    {
        // The Contains check keeps repeated true values from subscribing the handlers twice.
        if (!attachingTargets.Contains(window))
        {
            attachingTargets.Add(window);
            window.Closing += Window_Closing;
            window.Closed += Window_Closed;
        }
    }

    private static void DetachWindow(Window window)
    {
        if (attachingTargets.Contains(window))
        {
            window.Closing -= Window_Closing;
            window.Closed -= Window_Closed;
            _ = attachingTargets.Remove(window);
        }
    }

    private static void Window_Closing(object? sender, CancelEventArgs e)
    {
        if (sender is not Window window) return;
        // The property is read at closing time rather than stored, so the value current at that
        // moment decides whether the close is cancelled.
        e.Cancel = GetPreventClose(window);
    }

    private static void Window_Closed(object? sender, EventArgs e)
    {
        if (sender is not Window window) return;
        // Closed fires only when closing was not cancelled. By then the handlers can be removed
        // and the window released from the static list, which would otherwise keep a reference to
        // it.
        DetachWindow(window);
    }
}
