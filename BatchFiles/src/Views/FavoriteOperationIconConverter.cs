using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Models = BatchFiles.Models;

namespace BatchFiles.Views
{
    /// <summary>
    /// Chooses between two geometries passed in by a multi-binding, based on the node type.
    /// </summary>
    internal class FavoriteOperationIconConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Exactly three values are expected in this order: the node type, then the geometry
            // for folders, then the geometry for operations.
            if (values?.Length is 3
                && values[0] is Models.FavoriteOperationNodeType nodeType
                && values[1] is Geometry folderGeometry
                && values[2] is Geometry operationGeometry)
                return nodeType == Models.FavoriteOperationNodeType.Node ? operationGeometry : folderGeometry;
            // UnsetValue lets the binding use its fallback while the inputs are incomplete.
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// This is a one-way converter, so converting back is not supported.
        /// </summary>
        [return: MaybeNull]
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => null!;
    }
}
