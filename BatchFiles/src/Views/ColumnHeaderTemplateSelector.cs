/*
 * Chooses a column header template from the column's sort direction: one template for ascending,
 * one for descending, and a default for an unsorted column. The three templates are assigned
 * through properties. An item that is not a ColumnInfo is passed to the base selector.
 */
using MyLibrary;
using System.Windows;
using System.Windows.Controls;

namespace BatchFiles.Views
{
    internal class ColumnHeaderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? DefaultTemplate { get; set; }
        public DataTemplate? AscendingSortTemplate { get; set; }
        public DataTemplate? DescendingSortTemplate { get; set; }

        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            if (item is ViewModels.ColumnInfo columnInfo)
            {
                // A null direction means the column is unsorted. An unset template, or a direction
                // outside the two defined values, raises the exception built by
                // CreateInvalidOperationExceptionForDebug.
                return columnInfo.SortDirection switch
                {
                    System.ComponentModel.ListSortDirection.Ascending => AscendingSortTemplate
                        ?? throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("AscendingSortTemplate を設定していません。"),
                    System.ComponentModel.ListSortDirection.Descending => DescendingSortTemplate
                        ?? throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("DescendingSortTemplate を設定していません。"),
                    null => DefaultTemplate
                        ?? throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("DefaultTemplate を設定していません。"),
                    _ => throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"列の並べ替えの値が不正です (列の並べ替え: {columnInfo.SortDirection})。"),
                };
            }
            // Other item types get the base behaviour, which returns no template.
            return base.SelectTemplate(item, container);
        }
    }
}
