using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MyLibrary.Windows.Controls;

public static class ControlExtensions
{
    /// <summary>
    /// Walks up the visual tree until it reaches an element of either type; returns null when the
    /// root is passed without a match. With withoutSelf false, d itself can be the result.
    /// </summary>
    public static DependencyObject? FindAncester<TAncester1, TAncester2>(DependencyObject d, bool withoutSelf = true)
        where TAncester1 : DependencyObject
        where TAncester2 : DependencyObject
    {
        if (withoutSelf) d = VisualTreeHelper.GetParent(d);
        while (d is not null and not TAncester1 and not TAncester2)
            d = VisualTreeHelper.GetParent(d);
        return d;
    }

    /// <summary>
    /// Walks up the visual tree to the nearest element of type T, or null. With withoutSelf false,
    /// d itself can be the result.
    /// </summary>
    public static T? FindAncester<T>(this DependencyObject d, bool withoutSelf) where T : DependencyObject
        => FindAncester<T, T>(d, withoutSelf) as T;

    /// <summary>
    /// Walks down the visual tree, depth first, to the first element of type T, or null. With
    /// withoutSelf false, d itself can be the result.
    /// </summary>
    public static T? FindDescendant<T>(this DependencyObject d, bool withoutSelf) where T : DependencyObject
    {
        if (!withoutSelf && d is T self) return self;
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
        {
            if (VisualTreeHelper.GetChild(d, i).FindDescendant<T>(false) is T found) return found;
        }
        return null;
    }

    public static (TreeViewItem Item, IndexPath IndexPath)? GetItem(this TreeView treeView, Point p)
    {
        // The first result is a header the point lies above or on; the second is the last realized
        // entry seen, used when the point is below every header.
        var (hitItem, lastItem) = GetItemCore(treeView, null, p, []);
        if (hitItem is not null)
            return (hitItem.Value.Item1, new(hitItem.Value.Item2));
        if (lastItem is not null)
            return (lastItem.Value.Item1, new(lastItem.Value.Item2));
        return null;
    }

    /// <summary>
    /// Depth-first walk in display order, so the first header whose bottom is at or below p.Y is
    /// the topmost row containing the point. Containers that are not generated, for example
    /// virtualized ones, are skipped.
    /// </summary>
    private static ((TreeViewItem, int[])?, (TreeViewItem, int[])?) GetItemCore(
        TreeView treeView, TreeViewItem? parent, Point p, int[] indexPath)
    {
        (TreeViewItem, int[])? backupItem = null;

        var generator = parent is null ? treeView.ItemContainerGenerator : parent.ItemContainerGenerator;
        for (var i = 0; i < generator.Items.Count; i++)
        {
            if (generator.ContainerFromIndex(i) is not TreeViewItem item)
                continue;

            // Records the current path, so a point below everything resolves to the last visible
            // entry.
            backupItem = (item, [.. indexPath, i]);

            var headerBounds = GetItemHeaderBounds(treeView, item);
            // Only Y is compared, so any point level with a header matches it, whatever its X
            // position.
            if (p.Y <= headerBounds.Bottom)
                return ((item, [.. indexPath, i]), null);

            // The children of a collapsed item are hidden, so they are not searched.
            if (!item.IsExpanded)
                continue;

            var (childHitItem, childLastItem) = GetItemCore(treeView, item, p, [.. indexPath, i]);
            if (childHitItem is not null)
                return (childHitItem.Value, null);
            if (childLastItem is not null)
                backupItem = childLastItem.Value;
        }

        return (null, backupItem);
    }

    public static Rect GetItemHeaderBounds(this TreeView treeView, TreeViewItem item)
    {
        // The header is at the item's top-left corner, with the header part's size, so the child
        // rows are left out. Throws if the template has no PART_Header.
        var itemTopLeftPos = item.TransformToAncestor(treeView).Transform(new());
        var header = (FrameworkElement)item.Template.FindName("PART_Header", item);
        return new(itemTopLeftPos.X, itemTopLeftPos.Y, header.ActualWidth, header.ActualHeight);
    }
}
