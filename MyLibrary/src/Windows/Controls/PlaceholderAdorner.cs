namespace MyLibrary.Windows.Controls;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

/// <summary>
/// 指定したテキストを表示する <see cref="Adorner"/> を表すクラスです。
/// </summary>
public class PlaceholderAdorner : Adorner
{
    /// <summary>
    /// This list always holds exactly one TextBlock, created in the constructor; every property
    /// below casts element 0.
    /// </summary>
    private List<Visual> visualChildren = [];

    /// <summary>
    /// テキストの表示場所を調整する値を取得または設定します。
    /// </summary>
    public Vector Offset { get; set; } = new(3, 0);

    /// <summary>
    /// <see cref="PlaceholderAdorner"/> クラスのインスタンスを初期化します。
    /// </summary>
    /// <param name="adornedElement">アダーナを装飾する先となる <see cref="UIElement"/> です。</param>
    public PlaceholderAdorner(UIElement adornedElement) : base(adornedElement)
    {
        var textBlock = new TextBlock();
        textBlock.Foreground = Brushes.Gray;
        visualChildren.Add(textBlock);
        AddVisualChild(textBlock);
    }

    /// <summary>
    /// <see cref="PlaceholderAdorner"/> クラスのインスタンスを初期化します。
    /// </summary>
    /// <param name="adornedElement">アダーナを装飾する先となる <see cref="UIElement"/> です。</param>
    /// <param name="text">アダーナを装飾する先となる <see cref="UIElement"/> に表示する文字列です。</param>
    public PlaceholderAdorner(UIElement adornedElement, string text) : this(adornedElement)
    {
        Text = text;
    }

    protected override int VisualChildrenCount => visualChildren.Count;

    /// <summary>
    /// ビジュアルオブジェクトまたはテキストを表示する <see cref="TextBlock"/> オブジェクトの <see cref="TextBlock.Text"/> プロパティを取得または設定します。
    /// </summary>
    public string Text
    {
        get => ((TextBlock)visualChildren[0]).Text;
        set => ((TextBlock)visualChildren[0]).Text = value;
    }

    /// <summary>
    /// ビジュアルオブジェクトまたはテキストを表示する <see cref="TextBlock"/> オブジェクトの <see cref="TextBlock.Foreground"/> プロパティを取得または設定します。
    /// </summary>
    public Brush Foreground
    {
        get => ((TextBlock)visualChildren[0]).Foreground;
        set => ((TextBlock)visualChildren[0]).Foreground = value;
    }

    /// <summary>
    /// ビジュアルオブジェクトまたはテキストを表示する <see cref="TextBlock"/> オブジェクトの <see cref="TextBlock.FontFamily"/> プロパティを取得または設定します。
    /// </summary>
    public FontFamily FontFamily
    {
        get => ((TextBlock)visualChildren[0]).FontFamily;
        set => ((TextBlock)visualChildren[0]).FontFamily = value;
    }

    /// <summary>
    /// ビジュアルオブジェクトまたはテキストを表示する <see cref="TextBlock"/> オブジェクトの <see cref="TextBlock.FontSize"/> プロパティを取得または設定します。
    /// </summary>
    public double FontSize
    {
        get => ((TextBlock)visualChildren[0]).FontSize;
        set => ((TextBlock)visualChildren[0]).FontSize = value;
    }

    /// <summary>
    /// ビジュアルオブジェクトまたはテキストを表示する <see cref="TextBlock"/> オブジェクトの <see cref="TextBlock.FontStretch"/> プロパティを取得または設定します。
    /// </summary>
    public FontStretch FontStretch
    {
        get => ((TextBlock)visualChildren[0]).FontStretch;
        set => ((TextBlock)visualChildren[0]).FontStretch = value;
    }

    /// <summary>
    /// ビジュアルオブジェクトまたはテキストを表示する <see cref="TextBlock"/> オブジェクトの <see cref="TextBlock.FontStyle"/> プロパティを取得または設定します。
    /// </summary>
    public FontStyle FontStyle
    {
        get => ((TextBlock)visualChildren[0]).FontStyle;
        set => ((TextBlock)visualChildren[0]).FontStyle = value;
    }

    /// <summary>
    /// ビジュアルオブジェクトまたはテキストを表示する <see cref="TextBlock"/> オブジェクトの <see cref="TextBlock.FontWeight"/> プロパティを取得または設定します。
    /// </summary>
    public FontWeight FontWeight
    {
        get => ((TextBlock)visualChildren[0]).FontWeight;
        set => ((TextBlock)visualChildren[0]).FontWeight = value;
    }

    protected override Visual GetVisualChild(int index) => visualChildren[index];

    protected override Size ArrangeOverride(Size finalSize)
    {
        var visual = (TextBlock)visualChildren[0];

        // The text is centred vertically, e.g. a final height of 30 and a text height of 16 give a
        // top of 7; text taller than the box is pinned to 0.
        double top = visual.DesiredSize.Height >= finalSize.Height ? 0 : (finalSize.Height - visual.DesiredSize.Height) / 2;

        // The X offset shifts the hint right, 3 by default, so it sits clear of the box edge.
        visual.Arrange(new(Offset.X, top, visual.DesiredSize.Width, visual.DesiredSize.Height));

        return finalSize;
    }
}
