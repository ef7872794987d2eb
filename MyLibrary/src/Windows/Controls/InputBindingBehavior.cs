/*
 * Lets one InputBinding be set on a Control through an attached property, so a binding can supply
 * it; each change removes the old binding from the Control's InputBindings and adds the new one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MyLibrary.Windows.Controls;

/// <summary>
/// Control に InputBinding をバインドできるアタッチドプロパティを提供する静的クラスです。
/// </summary>
public static class InputBindingBehavior
{
    /// <summary>
    /// Control に InputBinding をバインドできるアタッチドプロパティです。
    /// </summary>
    public static readonly DependencyProperty BindableInputBindingProperty =
        DependencyProperty.RegisterAttached(
            "BindableInputBinding",
            typeof(InputBinding),
            typeof(InputBindingBehavior),
            new FrameworkPropertyMetadata(null, OnBindableInputBindingChanged));

    /// <summary>
    /// <see cref="BindableInputBindingProperty"/> の値を取得します。
    /// </summary>
    public static InputBinding? GetBindableInputBinding(DependencyObject obj) =>
        (InputBinding?)obj.GetValue(BindableInputBindingProperty);

    /// <summary>
    /// <see cref="BindableInputBindingProperty"/> の値を設定します。
    /// </summary>
    public static void SetBindableInputBinding(DependencyObject obj, InputBinding? value) =>
        obj.SetValue(BindableInputBindingProperty, value);

    private static void OnBindableInputBindingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // On targets that are not Controls the value is stored but has no effect.
        if (d is not Control control)
            return;

        // Removing before adding means a replaced value does not leave the previous binding
        // behind, and setting null only removes.
        if (e.OldValue is InputBinding oldInputBinding)
            control.InputBindings.Remove(oldInputBinding);

        if (e.NewValue is InputBinding newInputBinding)
            control.InputBindings.Add(newInputBinding);
    }
}
