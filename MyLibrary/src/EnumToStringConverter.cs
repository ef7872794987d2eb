/*
 * Maps values of enum T to display strings through one abstract hook, so a subclass serves both as
 * a TypeConverter and as a one-way WPF binding converter. When the hook returns null, ConvertTo
 * falls back to EnumConverter and Convert falls back to the enum's ToString. ConvertBack and
 * values that aren't T give UnsetValue.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MyLibrary;

/// <summary>
/// 列挙値を表示用の文字列に変換するコンバーター。<br/>
/// [TypeConverter] としても、バインディングのコンバーターとしても使える。
/// </summary>
public abstract class EnumToStringConverter<T> : EnumConverter, IValueConverter where T : struct, Enum
{
    protected EnumToStringConverter() : base(typeof(T)) { }

    /// <summary>
    /// 列挙値の表示用の文字列を返す。 null の場合は既定の変換になる。
    /// </summary>
    protected abstract string? ConvertToString(T value);

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
        => destinationType == typeof(string) && value is T t && this.ConvertToString(t) is string s ? s : base.ConvertTo(context, culture, value, destinationType);

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is T t ? this.ConvertToString(t) ?? t.ToString() : DependencyProperty.UnsetValue;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => DependencyProperty.UnsetValue;
}
