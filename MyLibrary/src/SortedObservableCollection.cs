/*
 * Observable collection that keeps its items in the order of an optional comparer. With no
 * comparer, insert, set and move act as in ObservableCollection. Once a comparer is set, inserts
 * ignore the requested index, a replaced item moves to its sorted spot, and MoveItem does nothing.
 * Setting a different non-null comparer re-sorts everything by clearing and re-inserting, which
 * raises the matching change notifications.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MyLibrary;

/// <summary>
/// 自動的にソートしてくれる ObservableCollection
/// </summary>
/// <typeparam name="T">要素の型</typeparam>
public class SortedObservableCollection<T> : ObservableCollection<T>
{
    private IComparer<T>? comparer;

    public SortedObservableCollection() : base()
    {
    }

    public SortedObservableCollection(IComparer<T> comparer) : this() => this.comparer = comparer;

    public SortedObservableCollection(IEnumerable<T> collection) : base(collection)
    {
    }

    public SortedObservableCollection(IEnumerable<T> collection, IComparer<T> comparer) : this(collection) => Comparer = comparer;

    public SortedObservableCollection(List<T> list) : base(list)
    {
    }

    public SortedObservableCollection(List<T> list, IComparer<T> comparer) : this(list) => Comparer = comparer;

    public IComparer<T>? Comparer
    {
        get => comparer;
        set
        {
            // Assigning the same comparer again does not re-sort. Assigning null keeps the current
            // order, and later inserts go to the requested index.
            if (value != comparer)
            {
                comparer = value;
                if (value is not null)
                {
                    Sort();
                }
            }
        }
    }

    void InsertAtProperIndex(T item)
    {
        if (comparer is null) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("Comparer プロパティを設定していません。");
        //  新しいアイテムの挿入位置を決める
        int? insertAtIndex = null;
        for (var i = 0; i < Count; i++)
        {
            var existingItem = this[i];
            // Strict less-than puts an item after any items that compare equal to it, so equal
            // items keep their insertion order. Example: inserting 2 into [1,2,3] lands before 3,
            // at index 2.
            if (comparer.Compare(item, existingItem) < 0)
            {
                insertAtIndex = i;
                break;
            }
        }
        insertAtIndex ??= Count;
        base.InsertItem((int)insertAtIndex, item);
    }

    void MoveToProperIndex(int currentIndex)
    {
        if (comparer is null) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("Comparer プロパティを設定していません。");
        var movedItem = this[currentIndex];

        //  ソート順に合致する移動先を探す
        int? moveToIndex = null;
        for (var i = 0; i < Count; i++)
        {
            if (i == currentIndex) continue; // 自分自身は除外する
            var existingItem = this[i];
            if (comparer.Compare(movedItem, existingItem) < 0)
            {
                moveToIndex = i;
                break;
            }
        }

        // i was found in a list that still holds the moved item, so targets past currentIndex
        // shift down one. Example: in [1,5,3,4] with 5 at index 1, no item is greater, and target
        // 4 becomes 3, giving [1,3,4,5].
        moveToIndex ??= Count;

        //  自分自身を取り除いた後の位置に合わせる
        if (moveToIndex > currentIndex) moveToIndex--;

        //  移動先が現在位置と同じ場合は必要な処理がないので、除外する。
        if (moveToIndex != currentIndex)
        {
            base.MoveItem(currentIndex, (int)moveToIndex);
        }
    }

    protected override void InsertItem(int index, T item)
    {
        if (comparer is null)
        {
            base.InsertItem(index, item);
        }
        else
        {
            // The requested index is dropped; the comparer alone decides the position.
            InsertAtProperIndex(item);
        }
    }

    protected override void MoveItem(int oldIndex, int newIndex)
    {
        if (comparer is null)
        {
            base.MoveItem(oldIndex, newIndex);
        }
    }

    protected override void SetItem(int index, T item)
    {
        if (comparer is null)
        {
            base.SetItem(index, item);
        }
        else
        {
            base.SetItem(index, item);
            MoveToProperIndex(index);
        }
    }

    public void Sort()
    {
        if (comparer is not null)
        {
            var sortedList = this.ToList();
            Clear();
            foreach (var item in sortedList)
            {
                InsertAtProperIndex(item);
            }
        }
    }
}
