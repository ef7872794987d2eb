/*
 * Lets a toolbar restyle its overflow area: once the template is applied, the overflow grid gets
 * OverflowVisibility and the overflow button and panel get OverflowBackground, or the toolbar's
 * Background when that is null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MyLibrary.Windows.Controls;

public class ExtendedToolBar : ToolBar
{
    /// <summary>
    /// These are plain properties read only in OnApplyTemplate, so changing them afterwards has no
    /// effect until the template is applied again.
    /// </summary>
    public Brush? OverflowBackground { get; set; }
    public Visibility OverflowVisibility { get; set; }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        if (Template.FindName("OverflowGrid", this) is Grid grid)
            grid.Visibility = OverflowVisibility;

        if (Template.FindName("OverflowButton", this) is ToggleButton button)
            button.Background = OverflowBackground ?? Background;

        if (Template.FindName("PART_ToolBarOverflowPanel", this) is ToolBarOverflowPanel panel)
            panel.Background = OverflowBackground ?? Background;
    }
}
