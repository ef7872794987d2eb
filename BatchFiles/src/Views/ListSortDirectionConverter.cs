/*
 * Turns a sort direction into a fixed Japanese display label for the base converter, and returns
 * null for any value outside the two defined directions.
 */
using MyLibrary;
using System.ComponentModel;

namespace BatchFiles.Views
{
    internal class ListSortDirectionConverter : EnumToStringConverter<ListSortDirection>
    {
        protected override string? ConvertToString(ListSortDirection value)
        {
            return value switch
            {
                ListSortDirection.Ascending => "昇順",
                ListSortDirection.Descending => "降順",
                _ => null,
            };
        }
    }
}
