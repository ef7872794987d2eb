/*
 * Draws a live image of an element as an adorner that can be shifted by Offset. The constructor
 * builds one Rectangle painted with a VisualBrush of the element, and ArrangeOverride places it at
 * the offset on each layout pass. Setting Offset asks the owning AdornerLayer to update, which
 * triggers that re-arrange.
 */
using MyLibrary;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MyLibrary.Windows.Controls
{
	public class VisualAdorner : Adorner
	{
		public VisualAdorner(UIElement adornedElement) : base(adornedElement)
		{
			var rect = new Rectangle()
			{
				Width = adornedElement.DesiredSize.Width,
				Height = adornedElement.DesiredSize.Height,
				Fill = new VisualBrush(adornedElement)
				{
					AlignmentX = AlignmentX.Left,
					AlignmentY = AlignmentY.Top,
					Stretch = Stretch.None
				}
			};

			// For a TreeViewItem the image is cut to the PART_Header height, so the child items
			// below the header are not shown.
			if (adornedElement is TreeViewItem treeViewItem &&
				treeViewItem.Template.FindName("PART_Header", treeViewItem) is FrameworkElement header)
				rect.Height = header.DesiredSize.Height;

			this.visualChildren.Add(rect);
			AddVisualChild(rect);
		}

		#region override

		protected override int VisualChildrenCount
		{
			get
			{
				return visualChildren.Count;
			}
		}

		#endregion
		#region property 

		public Vector Offset
		{
			get
			{
				return (this.offset);
			}
			set
			{
				if (value != this.offset)
				{
					this.offset = value;
					((AdornerLayer)Parent)?.Update(AdornedElement);
				}
			}
		}

		#endregion
		#region private

		private Vector offset;
		private List<Visual> visualChildren = new();

		#endregion
		#region override

		protected override Visual GetVisualChild(int index)
		{
			return visualChildren[index];
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			var rect = (Rectangle)this.visualChildren[0];
			rect.Arrange(new Rect(this.offset.X, this.offset.Y, rect.Width, rect.Height));

			return finalSize;
		}
		#endregion
	}
}
