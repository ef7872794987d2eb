/*
 * Lets a TreeView move or copy its own items by mouse drag. Setting DropCommand on a TreeView
 * hooks its preview mouse and drag events. A left press records the item under the cursor, and
 * moving past the system drag distance starts DoDragDrop with that item. While the drag is over
 * the same tree, a faded copy of the item follows the cursor, an insertion mark shows the drop
 * slot, the view scrolls near its edges and collapsed items expand after a hover. On drop the
 * command receives the effect and the old and new index paths, and one static dragInfo holds the
 * state of the current gesture.
 */
using MyLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace MyLibrary.Windows.Controls
{
	public static class TreeViewItemDragDropBehavior
	{
		#region attached property

		#region DropCommand

		/// <summary>
		/// Any ICommand set on a TreeView turns the behavior on, and clearing it turns it off.
		/// CanExecute is asked on each drag-over and Execute is called on drop, both with a
		/// TreeViewItemDropInfo.
		/// </summary>
		public static readonly DependencyProperty DropCommandProperty = DependencyProperty.RegisterAttached("DropCommand", typeof(ICommand), typeof(TreeViewItemDragDropBehavior), new PropertyMetadata(null, OnDropCommandChanged));

		public static ICommand GetDropCommand(DependencyObject obj)
		{
			return ((ICommand)obj.GetValue(DropCommandProperty));
		}

		public static void SetDropCommand(DependencyObject obj, ICommand value)
		{
			obj.SetValue(DropCommandProperty, value);
		}

		#endregion
		#region AllowedEffects

		/// <summary>
		/// Passed to DoDragDrop as the effects the source permits. The default allows both, so
		/// holding Ctrl picks Copy and otherwise the drag picks Move.
		/// </summary>
		public static readonly DependencyProperty AllowedEffectsProperty = DependencyProperty.RegisterAttached("AllowedEffects", typeof(DragDropEffects), typeof(TreeViewItemDragDropBehavior), new PropertyMetadata(DragDropEffects.Copy | DragDropEffects.Move));

		public static DragDropEffects GetAllowedEffects(DependencyObject obj)
		{
			return ((DragDropEffects)obj.GetValue(AllowedEffectsProperty));
		}

		public static void SetAllowedEffects(DependencyObject obj, DragDropEffects value)
		{
			obj.SetValue(AllowedEffectsProperty, value);
		}

		#endregion
		#region AutoScroll

		/// <summary>
		/// Read once per gesture, when the drag info is built at mouse down, so a change during a
		/// drag is not seen until the next press. AutoExpand below is read the same way.
		/// </summary>
		public static readonly DependencyProperty AutoScrollProperty =
			DependencyProperty.RegisterAttached("AutoScroll", typeof(bool), typeof(TreeViewItemDragDropBehavior), new PropertyMetadata(true));

		public static bool GetAutoScroll(DependencyObject obj)
		{
			return ((bool)obj.GetValue(AutoScrollProperty));
		}

		public static void SetAutoScroll(DependencyObject obj, bool value)
		{
			obj.SetValue(AutoScrollProperty, value);
		}

		#endregion
		#region AutoExpand

		public static readonly DependencyProperty AutoExpandProperty = DependencyProperty.RegisterAttached("AutoExpand", typeof(bool), typeof(TreeViewItemDragDropBehavior), new PropertyMetadata(true));

		public static bool GetAutoExpand(DependencyObject obj)
		{
			return ((bool)obj.GetValue(AutoExpandProperty));
		}

		public static void SetAutoExpand(DependencyObject obj, bool value)
		{
			obj.SetValue(AutoExpandProperty, value);
		}

		#endregion
		#region property changed

		private static void OnDropCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Only TreeView targets are wired; on other elements the value is stored but has no
			// effect.
			if (!(d is TreeView treeView))
				return;

			// Another command keeps the handlers attached, so each event is handled once.
			if (e.NewValue is ICommand && e.OldValue is not ICommand)
			{
				treeView.PreviewMouseLeftButtonDown += TreeView_PreviewMouseLeftButtonDown;
				treeView.PreviewMouseMove += TreeView_PreviewMouseMove;
				treeView.PreviewMouseLeftButtonUp += TreeView_PreviewMouseLeftButtonUp;
				treeView.PreviewDragEnter += TreeView_PreviewDragEnter;
				treeView.PreviewDragLeave += TreeView_PreviewDragLeave;
				treeView.PreviewDragOver += TreeView_PreviewDragOver;
				treeView.PreviewDrop += TreeView_PreviewDrop;
			}
			else if (e.NewValue is not ICommand)
			{
				// Runs when the command is cleared. The handlers are static methods, so these are
				// the same delegates that were added.
				treeView.PreviewMouseLeftButtonDown -= TreeView_PreviewMouseLeftButtonDown;
				treeView.PreviewMouseMove -= TreeView_PreviewMouseMove;
				treeView.PreviewMouseLeftButtonUp -= TreeView_PreviewMouseLeftButtonUp;
				treeView.PreviewDragEnter -= TreeView_PreviewDragEnter;
				treeView.PreviewDragLeave -= TreeView_PreviewDragLeave;
				treeView.PreviewDragOver -= TreeView_PreviewDragOver;
				treeView.PreviewDrop -= TreeView_PreviewDrop;
			}
		}

		#endregion
		#endregion


		/// <summary>
		/// State of the press or drag in progress, shared by every tree that uses this behavior. It
		/// is null when no left press on a TreeViewItem is pending, and it is cleared on release,
		/// on a move without the button, or after DoDragDrop returns.
		/// </summary>
		private static TreeViewItemDragInfo dragInfo = null;

		#region event handler

		// TreeView
		private static void TreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!(sender is TreeView treeView))
				throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("TreeView を取得できません。");

			// TreeViewItem
			if (e.OriginalSource is DependencyObject source &&
				source.FindAncester<TreeViewItem>(true) is TreeViewItem item)
			{
				// The position is taken relative to the window so the move handler can measure
				// drag distance in the same coordinates. A press outside any item leaves dragInfo
				// as it was.
				dragInfo = new TreeViewItemDragInfo(treeView, item, e.GetPosition(null));
			}
		}

		private static void TreeView_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (dragInfo == null)
				return;
			// A button released where this tree did not see it ends the press without a drag.
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				dragInfo = null;
				return;
			}

			var diff = e.GetPosition(null) - dragInfo.Start;
			// Dragging starts once either axis reaches the system minimum drag distance, even if
			// the other axis has not moved.
			if (Math.Abs(diff.X) >= SystemParameters.MinimumHorizontalDragDistance ||
				Math.Abs(diff.Y) >= SystemParameters.MinimumVerticalDragDistance)
			{
				// Grab point inside the item. Drag-over uses it to keep the ghost image under the
				// cursor at the same spot.
				dragInfo.DragStart = (e.GetPosition(dragInfo.Item));

				// DoDragDrop returns only when the drop or cancel is over, so the drag handlers
				// below run inside this call and still see dragInfo set.
				DragDrop.DoDragDrop(dragInfo.TreeView, new DataObject(dragInfo.Item), GetAllowedEffects(dragInfo.TreeView));

				// Removes the ghost and the insertion mark whatever the outcome, then ends the
				// gesture.
				dragInfo.ClearAdorner();
				dragInfo = null;
			}
		}

		public static void TreeView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (dragInfo == null)
				return;

			dragInfo = null;
		}

		private static void TreeView_PreviewDragEnter(object sender, DragEventArgs e)
		{
			// Only drags carrying a TreeViewItem and started in this tree are handled.
			if (!e.Data.GetDataPresent(typeof(TreeViewItem)))
				return;
			// Drags from another tree or another source fall through to default handling.
			if (dragInfo == null || sender != dragInfo.TreeView)
				return;

			// Adorner
			dragInfo.IsDroppable = true;
			// IsDroppable gates the drop handler. AddAdorner skips the ghost if it is already
			// shown.
			dragInfo.AddAdorner(dragInfo.ItemAdorner);
		}

		private static void TreeView_PreviewDragLeave(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(typeof(TreeViewItem)))
				return;
			if (dragInfo == null || sender != dragInfo.TreeView)
				return;

			// Adorner
			dragInfo.IsDroppable = false;
			// Leaving the tree hides the ghost and the insertion mark, and a later drop is then
			// ignored.
			dragInfo.ClearAdorner();
		}

		private static void TreeView_PreviewDragOver(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(typeof(TreeViewItem)))
				return;
			if (dragInfo == null || sender != dragInfo.TreeView)
				return;
			if (!dragInfo.DragStart.HasValue)
				throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("ドラッグ開始時の位置を取得できません。");

			var cursorOffset = e.GetPosition(dragInfo.Item);
			// Example: an item grabbed at (30,5) with the cursor now at (30,65) relative to the
			// item gives an offset of (0,60), so the ghost moves with the cursor.
			dragInfo.ItemAdorner.Offset = cursorOffset - dragInfo.DragStart.Value;

			var current = e.GetPosition(dragInfo.TreeView);
			if (dragInfo.DropTest(current) is not
				(TreeViewItem dragOverItem, Dock dragOverPosition, IndexPath dropIndexPath) ||
				dropIndexPath == null)
				throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("現在のカーソル位置に近い項目を取得できません。");

			// The insertion mark is rebuilt on every drag-over for the current item and side,
			// replacing the previous one.
			if (dragInfo.InsertionMarkAdorner != null)
				dragInfo.RemoveAdorner(dragInfo.InsertionMarkAdorner);
			dragInfo.InsertionMarkAdorner =
				new InsertionMarkAdorner(dragOverItem, dragOverPosition) { IsClipEnabled = true };
			dragInfo.AddAdorner(dragInfo.InsertionMarkAdorner);

			// If both effects are allowed, Ctrl chooses Copy and otherwise Move is chosen. If only
			// one is allowed, that one is used; if neither is, the result is None.
			var effects =
				e.AllowedEffects.HasFlag(DragDropEffects.Move) && e.AllowedEffects.HasFlag(DragDropEffects.Copy) ?
					(e.KeyStates.HasFlag(DragDropKeyStates.ControlKey) ? DragDropEffects.Copy : DragDropEffects.Move) :
				e.AllowedEffects.HasFlag(DragDropEffects.Move) ?
					DragDropEffects.Move :
				e.AllowedEffects.HasFlag(DragDropEffects.Copy) ?
					DragDropEffects.Copy :
					DragDropEffects.None;
			// When the command refuses the drop, the event is handled with no effect, which shows
			// the no-drop cursor.
			if (!dragInfo.Command.CanExecute(new TreeViewItemDropInfo(effects, dragInfo.IndexPath, dropIndexPath)))
			{
				e.Handled = true;
				e.Effects = DragDropEffects.None;
			}
			// A plain move within the same parent into the item's own slot or the slot just after
			// it would leave the order unchanged, so it is shown as no drop. Example: dragging
			// [0,2] above [0,2], or below it (which gives [0,3]), is refused, while a drop below
			// [0,3] gives [0,4] and is allowed.
			if (e.AllowedEffects.HasFlag(DragDropEffects.Move) &&
				!e.KeyStates.HasFlag(DragDropKeyStates.ControlKey))
			{
				if (dropIndexPath.IsSameParent(dragInfo.IndexPath))
				{
					if (dropIndexPath.LastIndex == dragInfo.IndexPath.LastIndex ||
						dropIndexPath.LastIndex == dragInfo.IndexPath.LastIndex + 1)
					{
						e.Handled = true;
						e.Effects = DragDropEffects.None;
					}
				}
			}

			// AutoScroll
			AutoScroll(dragInfo, current);

			// AutoExpand
			AutoExpand(dragInfo, e.OriginalSource);
		}

		private static void TreeView_PreviewDrop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(typeof(TreeViewItem)))
				return;
			if (dragInfo == null || sender != dragInfo.TreeView)
				return;

			// Marking the drop as handled here stops it from going further, even when it is
			// ignored below.
			e.Handled = true;

			if (!dragInfo.IsDroppable)
				return;

			// DropCommand
			var current = e.GetPosition(dragInfo.TreeView);
			// The target is recomputed from the drop point rather than taken from the last
			// drag-over.
			if (dragInfo.DropTest(current) is not (_, _, IndexPath dropIndexPath))
				throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("ドロップした項目の移動先のインデックスを取得できません。");

			var effects =
				e.AllowedEffects.HasFlag(DragDropEffects.Move) && e.AllowedEffects.HasFlag(DragDropEffects.Copy) ?
					(e.KeyStates.HasFlag(DragDropKeyStates.ControlKey) ? DragDropEffects.Copy : DragDropEffects.Move) :
				e.AllowedEffects.HasFlag(DragDropEffects.Move) ?
					DragDropEffects.Move :
				e.AllowedEffects.HasFlag(DragDropEffects.Copy) ?
					DragDropEffects.Copy :
					DragDropEffects.None;

			// Gets the path recorded at mouse down and the target slot; the command itself carries
			// out the move or copy.
			dragInfo.Command.Execute(new TreeViewItemDropInfo(effects, dragInfo.IndexPath, dropIndexPath));
		}

		#endregion

		#region method

		private static void AutoScroll(TreeViewItemDragInfo dragInfo, Point current)
		{
			if (!dragInfo.AutoScroll)
				return;

			// Time in milliseconds. While LastAutoScroll is null, the difference is null and the
			// comparison is false, so the first call scrolls at once. Later calls scroll at most
			// once per AutoScrollDelay.
			var ticks = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
			if (ticks - dragInfo.LastAutoScroll < dragInfo.AutoScrollDelay)
				return;

			dragInfo.LastAutoScroll = ticks;

			// Edges are tested in tree coordinates against AutoScrollThickness. Example: with a
			// tree 300 high and a bottom band of 20, y = 285 scrolls down by AutoScrollStep, which
			// is 10.
			if (current.X <= dragInfo.AutoScrollThickness.Left)
			{
				if (dragInfo.ScrollViewer.HorizontalOffset > 0)
					dragInfo.ScrollViewer.ScrollToHorizontalOffset(
						dragInfo.ScrollViewer.HorizontalOffset - dragInfo.AutoScrollStep);
			}
			else if (current.X >= dragInfo.TreeView.ActualWidth - dragInfo.AutoScrollThickness.Right)
				dragInfo.ScrollViewer.ScrollToHorizontalOffset(
					dragInfo.ScrollViewer.HorizontalOffset + dragInfo.AutoScrollStep);

			if (current.Y <= dragInfo.AutoScrollThickness.Top)
			{
				if (dragInfo.ScrollViewer.VerticalOffset > 0)
					dragInfo.ScrollViewer.ScrollToVerticalOffset(
						dragInfo.ScrollViewer.VerticalOffset - dragInfo.AutoScrollStep);
			}
			else if (current.Y >= dragInfo.TreeView.ActualHeight - dragInfo.AutoScrollThickness.Bottom)
				dragInfo.ScrollViewer.ScrollToVerticalOffset(
					dragInfo.ScrollViewer.VerticalOffset + dragInfo.AutoScrollStep);
		}

		private static void AutoExpand(TreeViewItemDragInfo dragInfo, object originalSource)
		{
			if (!dragInfo.AutoExpand)
				return;

			// The item under the pointer, found from the original source of the drag-over event.
			var item = (originalSource as DependencyObject)?.FindAncester<TreeViewItem>(true);

			// An item expands only after the same collapsed item with children has been hovered
			// longer than AutoExpandDelay. Hovering a different item restarts the timer, and any
			// other target clears it. Example: the first hover at t=5000 records the start, and a
			// drag-over at t=6001 expands the item.
			if (item != null && item.HasItems && !item.IsExpanded)
			{
				if (item == dragInfo.AutoExpandTarget)
				{
					var ticks = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
					if (ticks - dragInfo.AutoExpandStart > dragInfo.AutoExpandDelay)
					{
						item.IsExpanded = true;
						dragInfo.AutoExpandTarget = null;
						dragInfo.AutoExpandStart = null;
					}
				}
				else
				{
					dragInfo.AutoExpandTarget = item;
					dragInfo.AutoExpandStart = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
				}
			}
			else
			{
				dragInfo.AutoExpandTarget = null;
				dragInfo.AutoExpandStart = null;
			}
		}

		#endregion
	}

	#region internal class

	internal class TreeViewItemDragInfo
	{
		/// <summary>
		/// Bands in pixels (left, top, right, bottom) near the tree's edges where dragging scrolls
		/// the view; the top band is the widest.
		/// </summary>
		public Thickness AutoScrollThickness { get; } = new(20, 40, 20, 20);

		/// <summary>
		/// millisecond
		/// </summary>
		public int AutoScrollDelay { get; } = 100;

		public double AutoScrollStep { get; } = 10;

		/// <summary>
		/// Milliseconds a collapsed item must be hovered before it expands.
		/// </summary>
		public int AutoExpandDelay { get; } = 1000;


		/// <summary>
		/// Built at mouse down, before any drag starts. It throws if the tree has no ScrollViewer
		/// or no command, so every later handler can rely on both.
		/// </summary>
		public TreeViewItemDragInfo(TreeView treeView, TreeViewItem item, Point start)
		{
			this.Start = start;
			this.TreeView = treeView;
			this.Item = item;
			this.IndexPath = new IndexPath(item);
			this.AdornerLayer = AdornerLayer.GetAdornerLayer(treeView);
			// Semi-transparent copy of the pressed item, used as the drag ghost; it is added to
			// the layer on drag-enter.
			this.ItemAdorner = new VisualAdorner(item) { Opacity = 0.6 };

			this.AutoScroll = TreeViewItemDragDropBehavior.GetAutoScroll(treeView);
			this.AutoExpand = TreeViewItemDragDropBehavior.GetAutoExpand(treeView);

			if (treeView.FindDescendant<ScrollViewer>(true) is not ScrollViewer sv ||
				TreeViewItemDragDropBehavior.GetDropCommand(treeView) is not ICommand command)
				throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("ScrollViewer かコマンドを取得できません。");
			this.ScrollViewer = sv;
			this.Command = command;
		}

		public Point Start { get; }
		public Point? DragStart { get; set; }

		public TreeView TreeView { get; }
		public ScrollViewer ScrollViewer { get; }
		public TreeViewItem Item { get; }
		public IndexPath IndexPath { get; }

		public bool IsDroppable { get; set; }


		public AdornerLayer AdornerLayer { get; }

		public VisualAdorner ItemAdorner { get; }
		public InsertionMarkAdorner InsertionMarkAdorner { get; set; }


		public bool AutoScroll { get; }
		public long? LastAutoScroll { get; set; }

		public bool AutoExpand { get; }
		public long? AutoExpandStart { get; set; }

		public TreeViewItem AutoExpandTarget { get; set; }

		public ICommand Command { get; }

		/// <summary>
		/// マウスの位置とクライアント領域の矩形のスケールから、前後どちらか近い方のアイテム・境界線・インデックスを返します。
		/// </summary>
		public (TreeViewItem Item, Dock Position, IndexPath IndexPath)? DropTest(Point p)
		{
			// The upper half of the header maps to the slot before the item and the lower half to
			// the slot after it. Example: with a header top of 100 and a height of 20, y = 105
			// returns the item's own path with Dock.Top, and y = 115 returns the path with its
			// last index raised by one, so [0,2] becomes [0,3].
			if (this.TreeView.GetItem(p) is (TreeViewItem item, IndexPath indexPath))
			{
				var bounds = this.TreeView.GetItemHeaderBounds(item);
				if (p.Y <= bounds.Top + bounds.Height / 2)
					return (item, Dock.Top, indexPath);

				var indices = indexPath.ToArray();
				indices[indices.Length - 1] = indices[indices.Length - 1] + 1;
				return (item, Dock.Bottom, new IndexPath(indices));
			}
			else
				return null;
		}


		public bool ContainsAdorner(Adorner adorner)
		{
			// GetAdorners returns null when the element has no adorners, hence the check. This
			// test lets AddAdorner and RemoveAdorner be called repeatedly without duplicating or
			// failing.
			var adorners = this.AdornerLayer.GetAdorners(adorner.AdornedElement);
			return adorners != null && adorners.Contains(adorner);
		}

		public void AddAdorner(Adorner adorner)
		{
			if (!this.ContainsAdorner(adorner))
			{
				this.AdornerLayer.Add(adorner);
			}
		}

		public void RemoveAdorner(Adorner adorner)
		{
			if (this.ContainsAdorner(adorner))
			{
				this.AdornerLayer.Remove(adorner);
			}
		}

		public void ClearAdorner()
		{
			this.RemoveAdorner(this.ItemAdorner);
			if (this.InsertionMarkAdorner != null)
			{
				this.RemoveAdorner(this.InsertionMarkAdorner);
			}
		}
	}

	/// <summary>
	/// Parameter for the drop command's CanExecute and Execute. NewIndexPath is an insertion slot
	/// counted with the dragged item still in place.
	/// </summary>
	public struct TreeViewItemDropInfo
	{
		public TreeViewItemDropInfo(DragDropEffects effects, IndexPath oldIndexPath, IndexPath newIndexPath)
		{
			this.Effects = effects;
			this.OldIndexPath = oldIndexPath;
			this.NewIndexPath = newIndexPath;
		}

		public DragDropEffects Effects { get; }
		public IndexPath OldIndexPath { get; }
		public IndexPath NewIndexPath { get; }
	}

	#endregion
}
