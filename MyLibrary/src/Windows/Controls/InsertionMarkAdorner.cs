/*
 * Draws a horizontal insertion mark over the top or bottom edge of an adorned element: a line with
 * a small triangle at each end, built once as a Path sized from the element's desired width.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MyLibrary.Windows.Controls;

[SuppressMessage("Style", "IDE0052")]
[SuppressMessage("CodeQuality", "IDE0052")]
public class InsertionMarkAdorner : Adorner
{
    private Dock dock;
    private List<Visual> visualChildren = [];

    public InsertionMarkAdorner(UIElement adornedElement, Dock dock) : base(adornedElement)
    {
        if (dock is Dock.Left or Dock.Right)
        {
            throw ExceptionExtensions.CreateArgumentExceptionForDebug(
                $"{nameof(dock)} には {Dock.Top} か {Dock.Bottom} を指定できます (値: {dock})。");
        }

        this.dock = dock;

        // For a width of 100 the geometry is a triangle from x 0 to 3, a line from x 3 to 97 at y
        // 3, and a triangle from x 97 to 100, six units tall in all.
        var path = new Path
        {
            Data = Geometry.Parse(
                $"M 0,0 L 3,3 0,6 Z M 3,3 h {adornedElement.DesiredSize.Width - 6} m 3,-3 l -3,3 3,3 Z"),
            Fill = Brushes.Black,
            Stroke = Brushes.Black,
            StrokeThickness = 1,
        };
        visualChildren.Add(path);
        AddVisualChild(path);
    }

    protected override int VisualChildrenCount => visualChildren.Count;

    public Dock Dock => dock;

    public Brush AdornerBrush
    {
        get => ((Path)visualChildren[0]).Fill;
        set
        {
            var adorner = (Path)visualChildren[0];
            if (value != adorner.Fill)
            {
                adorner.Fill = value;
                adorner.Stroke = value;
            }
        }
    }

    protected override Visual GetVisualChild(int index) => visualChildren[index];

    protected override Size ArrangeOverride(Size finalSize)
    {
        var path = (Path)visualChildren[0];
        // An offset of -3 centres the six-unit mark on the top edge, or on the bottom edge when
        // measured from the element's desired height.
        var pos = dock == Dock.Top ? -3d : AdornedElement.DesiredSize.Height - 3;
        path.Arrange(new(0, pos, path.DesiredSize.Width, path.DesiredSize.Height));
        return finalSize;
    }
}
