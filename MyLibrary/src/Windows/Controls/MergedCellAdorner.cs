/*
 * Draws one box over a run of merged cells: it adorns the run's first DataGridCell and puts a copy
 * of that cell's TextBlock inside a Border. The box's size comes from CellWidth and CellHeight
 * rather than from the adorned cell, so it can reach down over the cells below. The Border is the
 * only visual child, kept in a list that the visual-tree overrides read.
 */
namespace MyLibrary.Windows.Controls;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

/// <summary>
/// DataGrid に結合されたセルを表示するアダプタです。
/// </summary>
/// <remarks><see href="https://learn.microsoft.com/windows/apps/design/controls/data-grid">Data grid overview - UWP applications | Microsoft Learn</see> を参考にしました。</remarks>
internal class MergedCellAdorner : Adorner
{
    private List<Visual> visualChildren = [];

    /// <summary>
    /// セルの内側の余白を取得または設定します。
    /// </summary>
    public Thickness CellPadding { get; set; } = new(1, 1, 1, 1);

    /// <summary>
    /// セルの背景を取得または設定します。
    /// </summary>
    public Brush CellBackground { get; set; } = Brushes.White;

    /// <summary>
    /// セルの縁の幅を取得または設定します。
    /// </summary>
    public Thickness CellBorderThickness { get; set; } = new(0, 0, 1, 1);

    /// <summary>
    /// セルの縁の色を取得または設定します。
    /// </summary>
    public Brush CellBorderBrush { get; set; } = Brushes.Black;

    /// <summary>
    /// セルの幅を取得または設定します。
    /// </summary>
    public double CellWidth { get; set; } = 100;

    /// <summary>
    /// セルの高さを取得または設定します。
    /// </summary>
    public double CellHeight { get; set; } = 100;

    /// <summary>
    /// <see cref="MergedCellAdorner"/> のインスタンスを初期化します。
    /// </summary>
    /// <param name="cell">アダプタの起点になる最初のセルです。</param>
    public MergedCellAdorner(DataGridCell cell) : base(cell)
    {
        // このアダプタの目的はセルを結合して見栄えをよくすることにあるので、単純に TextBlock をコピーしている

        if (cell.Content is not TextBlock original)
        {
            // Only a TextBlock can be copied, so a cell with any other content stops construction
            // here.
            throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("TextBlock を持つ DataGridCell を指定してください。");
        }

        // The style properties are read here, in the constructor, so values set later, for example
        // in an object initializer, never reach the Border; CellWidth and CellHeight do apply,
        // because they are read at arrange time.
        var border = new Border();
        border.Padding = CellPadding;
        border.Background = CellBackground;
        border.BorderThickness = CellBorderThickness;
        border.BorderBrush = CellBorderBrush;

        var grid = new Grid();

        var clone = CreateClone(original);
        grid.Children.Add(clone);

        border.Child = grid;

        visualChildren.Add(border);
        // AddVisualChild makes the Border this adorner's child for rendering, while the list is
        // what GetVisualChild indexes.
        AddVisualChild(border);
        // The whole overlay, background and border included, lets mouse input through to the
        // cells and their enter and leave handlers.
        IsHitTestVisible = false;

        static TextBlock CreateClone(TextBlock textBlock)
        {
            // Property values are copied once, so later changes to the original TextBlock don't
            // show in the copy.
            return new()
            {
                Text = textBlock.Text,
                Margin = textBlock.Margin,
                Padding = textBlock.Padding,
                HorizontalAlignment = textBlock.HorizontalAlignment,
                VerticalAlignment = textBlock.VerticalAlignment,
                Background = textBlock.Background,
                Foreground = textBlock.Foreground,
                FontFamily = textBlock.FontFamily,
                FontSize = textBlock.FontSize,
                FontStretch = textBlock.FontStretch,
                FontStyle = textBlock.FontStyle,
                FontWeight = textBlock.FontWeight,
                IsHitTestVisible = false,
            };
        }
    }

    protected override int VisualChildrenCount => visualChildren.Count;

    protected override Visual GetVisualChild(int index) => visualChildren[index];

    protected override Size ArrangeOverride(Size finalSize)
    {
        var border = (Border)GetVisualChild(0);

        // The Border sits at the adorned cell's top-left with the set size, whatever finalSize is;
        // for three rows 20 high, CellHeight 60 covers all three.
        border.Arrange(new(0, 0, CellWidth, CellHeight));

        return base.ArrangeOverride(finalSize);
    }
}
