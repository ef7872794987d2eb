/*
 * Multi-binding converter that concatenates every bound value that is an IEnumerable into one
 * object array and skips the others; a bound string is itself enumerable and adds its characters.
 * ConvertBack returns null.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MyLibrary;

/// <summary>
/// 配列を平坦化する Converter
/// </summary>
public class FlattenConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values.SelectMany(value => value is IEnumerable enumerable ? enumerable.Cast<object>() : []).ToArray();

    [return: MaybeNull]
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null!;
}
