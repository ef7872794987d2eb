/*
 * Lets the user reorder or copy rows of a GridView-based ListView by dragging them, and reports
 * each drop to a command set through an attached property. Setting that command attaches the
 * preview mouse and drag handlers. A left press on an item records a ListViewItemDragInfo in the
 * static dragInfo field. Moving past the system drag distance starts a blocking
 * DragDrop.DoDragDrop; while it runs, the drag handlers move a faded copy of the row, draw an
 * insertion mark and auto-scroll. A drop executes the command with a ListViewItemDropInfo, and
 * dragInfo is cleared after DoDragDrop returns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace MyLibrary.Windows.Controls;

public static class ListViewItemDragDropBehavior
{
	public static ICommand GetDropCommand(DependencyObject obj) => (ICommand)obj.GetValue(DropCommandProperty);

	public static void SetDropCommand(DependencyObject obj, ICommand value) => obj.SetValue(DropCommandProperty, value);

	/// <summary>
	/// Defaults to null; the change callback is where the handlers are attached and detached.
	/// </summary>
	public static readonly DependencyProperty DropCommandProperty = DependencyProperty.RegisterAttached("DropCommand", typeof(ICommand), typeof(ListViewItemDragDropBehavior), new PropertyMetadata(null, new(OnDropCommandChanged)));

	public static DragDropEffects GetAllowedEffects(DependencyObject obj) => (DragDropEffects)obj.GetValue(AllowedEffectsProperty);

	public static void SetAllowedEffects(DependencyObject obj, DragDropEffects value) => obj.SetValue(AllowedEffectsProperty, value);

	/// <summary>
	/// Passed as the allowed effects to DoDragDrop, so it bounds which of Move and Copy the drop
	/// can report.
	/// </summary>
	public static readonly DependencyProperty AllowedEffectsProperty = DependencyProperty.RegisterAttached("AllowedEffects", typeof(DragDropEffects), typeof(ListViewItemDragDropBehavior), new PropertyMetadata(DragDropEffects.Copy | DragDropEffects.Move));

	public static bool GetAutoScroll(DependencyObject obj) => (bool)obj.GetValue(AutoScrollProperty);

	public static void SetAutoScroll(DependencyObject obj, bool value) => obj.SetValue(AutoScrollProperty, value);

	/// <summary>
	/// Read once per drag, when ListViewItemDragInfo is built, so a change takes effect on the next
	/// press.
	/// </summary>
	public static readonly DependencyProperty AutoScrollProperty = DependencyProperty.RegisterAttached(nameof(AutoScroll), typeof(bool), typeof(ListViewItemDragDropBehavior), new PropertyMetadata(true));


	private static void OnDropCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		// Lists that are not a ListView with a GridView view get no handlers.
		if (d is not ListView listView || listView.View is not GridView) return;

		// A null command detaches the handlers; another command keeps the ones attached.
		if (e.NewValue is ICommand && e.OldValue is not ICommand)
		{
			listView.PreviewMouseLeftButtonDown += ListView_PreviewMouseLeftButtonDown;
			listView.PreviewMouseMove += ListView_PreviewMouseMove;
			listView.PreviewMouseLeftButtonUp += ListView_PreviewMouseLeftButtonUp;
			listView.PreviewDragEnter += ListView_PreviewDragEnter;
			listView.PreviewDragLeave += ListView_PreviewDragLeave;
			listView.PreviewDragOver += ListView_PreviewDragOver;
			listView.PreviewDrop += ListView_PreviewDrop;
		}
		else if (e.NewValue is not ICommand)
		{
			listView.PreviewMouseLeftButtonDown -= ListView_PreviewMouseLeftButtonDown;
			listView.PreviewMouseMove -= ListView_PreviewMouseMove;
			listView.PreviewMouseLeftButtonUp -= ListView_PreviewMouseLeftButtonUp;
			listView.PreviewDragEnter -= ListView_PreviewDragEnter;
			listView.PreviewDragLeave -= ListView_PreviewDragLeave;
			listView.PreviewDragOver -= ListView_PreviewDragOver;
			listView.PreviewDrop -= ListView_PreviewDrop;
		}
	}

	/// <summary>
	/// Shared by every list using the behavior, so only one drag is tracked at a time; a new press
	/// replaces it.
	/// </summary>
	private static ListViewItemDragInfo? dragInfo = null;

	private static void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		if (sender is not ListView listView) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("ListView を取得できません。");

		if (e.OriginalSource is not DependencyObject source) return;
		// A press outside any row leaves dragInfo unchanged and starts no drag.
		if (source.FindAncester<ListViewItem>(true) is not ListViewItem item) return;

		// Start is relative to the root element, as the move handler also measures from it.
		dragInfo = new(listView, item, e.GetPosition(null));
	}

	private static void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
	{
		if (dragInfo is null) return;
		// A button released where this list did not see it ends the press without a drag.
		if (e.LeftButton != MouseButtonState.Pressed)
		{
			dragInfo = null;
			return;
		}

		// Both coordinates are measured against the same root, so diff is the distance moved since
		// the press.
		var diff = e.GetPosition(null) - dragInfo.Start;

		if (Math.Abs(diff.X) >= SystemParameters.MinimumHorizontalDragDistance
		 || Math.Abs(diff.Y) >= SystemParameters.MinimumVerticalDragDistance)
		{
			// The grab point inside the row lets the drag-over handler keep the row copy at the
			// same spot under the cursor.
			dragInfo.DragStart = e.GetPosition(dragInfo.Item);
			DragDrop.DoDragDrop(dragInfo.ListView, new DataObject(dragInfo.Item), GetAllowedEffects(dragInfo.ListView));
			// DoDragDrop returns only after the drag ends, so the adorners are removed after the
			// drop or cancel.
			dragInfo.ClearAdorner();
			dragInfo = null;
		}
	}

	public static void ListView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		if (dragInfo is null) return;

		// 念のためドラッグドロップに紐付けられているイベント(ListView_PreviewDrop)が起動する可能性を鑑みて、dragInfo がすでに null の場合は何もしない。
		dragInfo = null;
	}

	private static void ListView_PreviewDragEnter(object sender, DragEventArgs e)
	{
		// Only the list the drag started in takes part; indices and command are that list's.
		if (!e.Data.GetDataPresent(typeof(ListViewItem)) || dragInfo is null || sender != dragInfo.ListView) return;

		// Drop accepts the item only while this flag is set, that is, while the cursor is over the
		// source list.
		dragInfo.IsDroppable = true;
		dragInfo.AddAdorner(dragInfo.ItemAdorner);
	}

	private static void ListView_PreviewDragLeave(object sender, DragEventArgs e)
	{
		if (!e.Data.GetDataPresent(typeof(ListViewItem)) || dragInfo is null || sender != dragInfo.ListView) return;

		dragInfo.IsDroppable = false;
		// The insertion mark goes too; the next drag-over creates a fresh one.
		dragInfo.ClearAdorner();
	}

	private static void ListView_PreviewDragOver(object sender, DragEventArgs e)
	{
		if (!e.Data.GetDataPresent(typeof(ListViewItem)) || dragInfo is null || sender != dragInfo.ListView) return;

		if (dragInfo.DragStart is null) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("ドラッグ開始時の位置を取得できません。");
		var p = e.GetPosition(dragInfo.Item);
		// Example: grabbed at (30, 8) inside the row, cursor now at (30, 58) relative to it, so
		// the copy is offset by (0, 50).
		dragInfo.ItemAdorner.Offset = p - dragInfo.DragStart.Value;

		p = e.GetPosition(dragInfo.ListView);
		if (dragInfo.DropTest(p) is not (ListViewItem listViewItem, Dock dock, int index)) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("現在のカーソル位置に近い項目を取得できません。");

		// The mark is rebuilt on each drag-over, so the old one is removed first to leave one
		// mark.
		if (dragInfo.InsertionMarkAdorner is not null) dragInfo.RemoveAdorner(dragInfo.InsertionMarkAdorner);
		dragInfo.InsertionMarkAdorner = new(listViewItem, dock) { IsClipEnabled = true };
		dragInfo.AddAdorner(dragInfo.InsertionMarkAdorner);

		if (e.AllowedEffects.HasFlag(DragDropEffects.Move) && !e.KeyStates.HasFlag(DragDropKeyStates.ControlKey))
		{
			// Slot ItemIndex is just above the dragged row and ItemIndex + 1 just below it; moving
			// there keeps the order, so the cursor shows no drop.
			if (index == dragInfo.ItemIndex || index == dragInfo.ItemIndex + 1)
			{
				e.Handled = true;
				e.Effects = DragDropEffects.None;
			}
		}

		AutoScroll(dragInfo, p);
	}

	/// <summary>
	/// Scrolls the list's ScrollViewer when the cursor is inside a band along an edge given by
	/// AutoScrollThickness, at most once per AutoScrollDelay milliseconds.
	/// </summary>
	private static void AutoScroll(ListViewItemDragInfo dragInfo, Point current)
	{
		if (dragInfo.AutoScroll is false) return;

		var now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

		// Example: last scroll at 1000 ms, now 1050 ms; 50 is under the 100 ms delay, so nothing
		// scrolls.
		if (dragInfo.LastAutoScroll is not null && now - dragInfo.LastAutoScroll < dragInfo.AutoScrollDelay) return;

		dragInfo.LastAutoScroll = now;

		// Item-based scroll units count rows, not pixels. The step of 10 becomes 10 / 20 = 0.5,
		// which is raised to the minimum of 1 row per tick.
		var scroll = dragInfo.ScrollUnit == ScrollUnit.Pixel ? dragInfo.AutoScrollStep : Math.Max(dragInfo.AutoScrollStep / 20, 1);

		// Horizontal scrolling is in pixels and uses the raw step.
		if (current.X <= dragInfo.AutoScrollThickness.Left)
		{
			if (dragInfo.ScrollViewer.HorizontalOffset > 0)
			{
				dragInfo.ScrollViewer.ScrollToHorizontalOffset(dragInfo.ScrollViewer.HorizontalOffset - dragInfo.AutoScrollStep);
			}
		}
		else if (current.X >= dragInfo.ListView.ActualWidth - dragInfo.AutoScrollThickness.Right)
		{
			dragInfo.ScrollViewer.ScrollToHorizontalOffset(dragInfo.ScrollViewer.HorizontalOffset + dragInfo.AutoScrollStep);
		}

		if (current.Y <= dragInfo.AutoScrollThickness.Top)
		{
			if (dragInfo.ScrollViewer.VerticalOffset > 0)
			{
				dragInfo.ScrollViewer.ScrollToVerticalOffset(dragInfo.ScrollViewer.VerticalOffset - scroll);
			}
		}
		else if (current.Y >= dragInfo.ListView.ActualHeight - dragInfo.AutoScrollThickness.Bottom)
		{
			dragInfo.ScrollViewer.ScrollToVerticalOffset(dragInfo.ScrollViewer.VerticalOffset + scroll);
		}
	}

	private static void ListView_PreviewDrop(object sender, DragEventArgs e)
	{
		if (!e.Data.GetDataPresent(typeof(ListViewItem)) || dragInfo is null || sender != dragInfo.ListView) return;

		// Handled even when the drop is refused, so nothing else processes it.
		e.Handled = true;
		if (dragInfo.IsDroppable is false) return;

		var p = e.GetPosition(dragInfo.ListView);
		if (dragInfo.DropTest(p) is not (_, _, var index)) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("ドロップした項目の移動先のインデックスを取得できません。");

		// With both effects allowed, Ctrl chooses Copy; otherwise the single allowed effect is
		// used.
		var effects = (e.AllowedEffects.HasFlag(DragDropEffects.Move), e.AllowedEffects.HasFlag(DragDropEffects.Copy)) switch
		{
			(true, false) => DragDropEffects.Move,
			(false, true) => DragDropEffects.Copy,
			(true, true) => e.KeyStates.HasFlag(DragDropKeyStates.ControlKey) ? DragDropEffects.Copy : DragDropEffects.Move,
			(false, false) => DragDropEffects.None,
		};

		// NewIndex is the insertion slot from DropTest, counted against the list as it was before
		// the drop.
		dragInfo.Command.Execute(new ListViewItemDropInfo(effects, dragInfo.ItemIndex, index));
	}
}

/// <summary>
/// State of one drag: the source list and row, their ScrollViewer and command, adorners, and
/// auto-scroll timing.
/// </summary>
class ListViewItemDragInfo
{
	/// <summary>
	/// Widths of the edge bands in list coordinates: left 20, top 40, right 20, bottom 20.
	/// </summary>
	public Thickness AutoScrollThickness { get; } = new Thickness(20, 40, 20, 20);

	public int AutoScrollDelay { get; } = 100;

	public double AutoScrollStep { get; } = 10;

	public ListViewItemDragInfo(ListView listView, ListViewItem item, Point start)
	{
		this.Start = start;
		this.ListView = listView;
		this.Item = item;
		// Computed once at press time; the index stays fixed for the drag.
		this.ItemIndex = listView.ItemContainerGenerator.IndexFromContainer(item);
		this.AdornerLayer = AdornerLayer.GetAdornerLayer(listView);
		this.ItemAdorner = new(item) { Opacity = 0.6 };
		this.AutoScroll = ListViewItemDragDropBehavior.GetAutoScroll(listView);

		var scrollViewer = listView.FindDescendant<ScrollViewer>(true);
		var command = ListViewItemDragDropBehavior.GetDropCommand(listView);
		// Both are needed later for scrolling and executing the drop, so a missing one fails at
		// construction.
		if (scrollViewer is null || command is null) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("ScrollViewer かコマンドを取得できません。");
		this.ScrollViewer = scrollViewer;
		this.Command = command;

		// With content scrolling on, the list's ScrollUnit attached value decides whether offsets
		// count items or pixels; without it offsets are pixels.
		if ((bool)ListView.GetValue(ScrollViewer.CanContentScrollProperty))
		{
			this.ScrollUnit = (ScrollUnit)ListView.GetValue(VirtualizingPanel.ScrollUnitProperty);
		}
		else
		{
			this.ScrollUnit = System.Windows.Controls.ScrollUnit.Pixel;
		}
	}

	public Point Start { get; }

	public Point? DragStart { get; set; }

	public ListView ListView { get; }

	public ScrollViewer ScrollViewer { get; }

	public ListViewItem Item { get; }

	public int ItemIndex { get; }

	public bool IsDroppable { get; set; }

	public AdornerLayer AdornerLayer { get; }

	public VisualAdorner ItemAdorner { get; }

	public InsertionMarkAdorner? InsertionMarkAdorner { get; set; }

	public bool AutoScroll { get; }

	public long? LastAutoScroll { get; set; }

	public ScrollUnit? ScrollUnit { get; set; }

	public ICommand Command { get; }

	/// <summary>
	/// Maps a vertical position in list coordinates to the row it is nearest and the slot to insert
	/// at. Only rows with a generated container are checked, in index order. Example: row 3 at Y
	/// 60, height 20; Y 65 is in its top half and gives (row 3, Top, 3), Y 75 gives (row 3, Bottom,
	/// 4). Below every checked row, the last one gives Bottom and its index plus one; null means
	/// the list is empty or no row has a container.
	/// </summary>
	public (ListViewItem listViewItem, Dock dock, int index)? DropTest(Point p)
	{
		var count = ListView.Items.Count;

		if (count == 0) return null;

		var transform = new Point();

		(ListViewItem listViewItem, int index)? last = null;

		for (var i = 0; i <= count - 1; i++)
		{
			if (ListView.ItemContainerGenerator.ContainerFromIndex(i) is not ListViewItem listViewItem) continue;

			last = (listViewItem, i);

			// The row's top-left corner in list coordinates.
			var point = listViewItem.TransformToAncestor(ListView).Transform(transform);

			if (p.Y <= point.Y + listViewItem.ActualHeight / 2) return (listViewItem, Dock.Top, i);

			if (p.Y <= point.Y + listViewItem.ActualHeight) return (listViewItem, Dock.Bottom, i + 1);
		}

		if (last is not null)
		{
			var (listViewItem, i) = last.Value;
			return (listViewItem, Dock.Bottom, i + 1);
		}

		return null;
	}

	public bool ContainsAdorner(Adorner adorner) => AdornerLayer.GetAdorners(adorner.AdornedElement) is { } adorners && adorners.Contains(adorner);

	/// <summary>
	/// Checked first so a repeated drag-enter does not add the row copy to the layer twice.
	/// </summary>
	public void AddAdorner(Adorner adorner)
	{
		if (!ContainsAdorner(adorner)) AdornerLayer.Add(adorner);
	}

	public void RemoveAdorner(Adorner adorner)
	{
		if (ContainsAdorner(adorner)) AdornerLayer.Remove(adorner);
	}

	/// <summary>
	/// Removes the row copy and any insertion mark; each removal is skipped when that adorner is
	/// not in the layer.
	/// </summary>
	public void ClearAdorner()
	{
		RemoveAdorner(ItemAdorner);
		if (InsertionMarkAdorner is not null) RemoveAdorner(InsertionMarkAdorner);
	}
}

/// <summary>
/// Argument passed to the drop command: the effect chosen, the dragged row's index and the
/// insertion slot.
/// </summary>
public struct ListViewItemDropInfo(DragDropEffects effects, int oldIndex, int newIndex)
{
	public DragDropEffects Effects { get; } = effects;

	public int OldIndex { get; } = oldIndex;

	public int NewIndex { get; } = newIndex;
}
