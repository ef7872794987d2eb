/*
 * For object or string targets, null passes through as null, and a string value is formatted with
 * the ConverterParameter as a composite format, so "abc" with "[{0}]" gives "[abc]". Every other
 * case returns DependencyProperty.UnsetValue.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MyLibrary;

public class FormatIfNotNullConverter : IValueConverter
{
    [return: MaybeNull]
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (targetType == typeof(object) || targetType == typeof(string))
        {
            if (value is null) return null;
            if (value is string stringValue && parameter is string format) return string.Format(format, stringValue);
        }
        return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => DependencyProperty.UnsetValue;
}
