/*
 * Maps a binding value to Visibility: null gives Collapsed and anything else gives Visible. Other
 * target types, and every ConvertBack, return DependencyProperty.UnsetValue, so the binding falls
 * back.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MyLibrary.Windows.Controls
{
	public class VisibleIfNotNullConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (targetType == typeof(Visibility))
			{
				return value==null? Visibility.Collapsed : Visibility.Visible;
			}

			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}
}
