/*
 * Holds a TreeView item's position as child indexes from the root, such as [0, 2] for the third
 * child of the first root item, and resolves it against a data source. A path is built from given
 * indexes or by walking a TreeViewItem's visual ancestors; GetItem and GetParent then follow it
 * down a hierarchy of T, reading each level's children through a property named by string via
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MyLibrary.Windows.Controls;

public class IndexPath
{
    private IEnumerable<int> source;

    public IndexPath(IEnumerable<int> source)
    {
        if (source.Count() == 0)
            throw ExceptionExtensions.CreateArgumentExceptionForDebug("長さが 0 の配列で初期化できません。");
        this.source = source;
    }

    public IndexPath(TreeViewItem item)
    {
        var array = Array.Empty<int>();

        var d = (DependencyObject?)item;
        while (d is not null and not TreeView)
        {
            // Each step finds the nearest TreeView or TreeViewItem above d and prepends d's
            // container index within it; for the third child of the first root item this gives
            // [2], then [0, 2].
            var ancestor = ControlExtensions.FindAncester<TreeView, TreeViewItem>(d);
            if (ancestor is ItemsControl itemsControl)
                array = [itemsControl.ItemContainerGenerator.IndexFromContainer(d), .. array];
            d = ancestor;
        }

        // Reaching null means no TreeView was found above the item.
        if (d is null)
            throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("TreeView に所属していない TreeViewItem です。");

        source = array;
    }

    public int this[int index] => source.ElementAt(index);

    public int Length => source.Count();

    public int LastIndex => source.Last();

    public static bool TryCreate(TreeViewItem item, [NotNullWhen(returnValue: true)] out IndexPath? indexPath)
    {
        try
        {
            indexPath = new(item);
            return true;
        }
        catch
        {
            indexPath = null;
            return false;
        }
    }

    public int[] ToArray() => source.ToArray();

    public List<int> ToList() => source.ToList();

    /// <summary>
    /// True when both paths have the same length and agree on every index but the last, as [1, 4,
    /// 0] and [1, 4, 7] do.
    /// </summary>
    public bool IsSameParent(IndexPath x)
    {
        if (Length != x.Length)
            return false;
        for (var i = 0; i < Length - 1; i++)
        {
            if (this[i] != x[i])
                return false;
        }
        return true;
    }

    /// <summary>
    /// アイテムのソース、アイテムを返却します。
    /// </summary>
    /// <typeparam name="T">アイテムの型</typeparam>
    /// <param name="itemsSource">ソースにするアイテムの列挙可能なコレクション</param>
    /// <param name="itemsPropertyName">アイテムの子要素にアクセスするために使うプロパティの名前</param>
    public (T ItemsSource, T Item)? GetItem<T>(IEnumerable<T> itemsSource, string itemsPropertyName) where T : class?
    {
        T? itemsSourceCandidate = default;
        T? itemCandidate = default;

        var source = itemsSource;
        for (var i = 0; i < Length; i++)
        {
            if (i >= 1)
            {
                itemsSourceCandidate = itemCandidate;
                source = typeof(T).GetProperty(itemsPropertyName)?.GetValue(itemsSourceCandidate!) as IEnumerable<T>;
                if (source is null)
                    throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("子項目のコレクションが取得できません。");
            }
            itemCandidate = source.ElementAt(this[i]);
        }

        // With a single index the loop never reads child collections, so the first element is
        // null; otherwise it is the parent item of Item.
        return itemCandidate is not null
            ? (itemsSourceCandidate!, itemCandidate) : null;
    }

    /// <summary>
    /// 親アイテムを返却します。
    /// </summary>
    /// <typeparam name="T">アイテムの型</typeparam>
    /// <param name="itemsSource">ソースにするアイテムの列挙可能なコレクション</param>
    /// <param name="itemsPropertyName">アイテムの子要素にアクセスするために使うプロパティの名前</param>
    /// <exception cref="InvalidOperationException">子項目のコレクションが取得できません。</exception>
    public T GetParent<T>(IEnumerable<T> itemsSource, string itemsPropertyName) where T : class?
    {
        T? itemsSourceCandidate = default;
        T? itemCandidate = default;

        var source = itemsSource;
        // Stops one level short of the last index; for a single-index path the loop does not run
        // and null is returned.
        for (var i = 0; i < Length - 1; i++)
        {
            if (i >= 1)
            {
                itemsSourceCandidate = itemCandidate;
                source = typeof(T).GetProperty(itemsPropertyName)?.GetValue(itemsSourceCandidate!) as IEnumerable<T>;
                if (source is null)
                    throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("子項目のコレクションが取得できません。");
            }
            itemCandidate = source.ElementAt(this[i]);
        }

        return itemCandidate;
    }
}
