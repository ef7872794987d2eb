using System.Windows;

namespace MyLibrary;

/// <summary>
/// <see cref="Rect"/>に対する拡張メソッド
/// </summary>
public static class RectExtensions
{
    /// <summary>
    /// 指定した baseRect の中央に target rect が位置するように Location を変更する。
    /// </summary>
    /// <param name="baseRect">位置決定の土台となる Rect</param>
    /// <param name="r">target Rect。 Width, Height は固定し、 baseRect の中央を基準とした Location に位置を変更した Rect を返す。</param>
    public static Rect Center(this Rect baseRect, Rect r)
    {
        // Example: base (0,0,100,100) and r of size 40x20 give location (30,40); a larger r gets a
        // negative offset.
        r.Location = new Point(baseRect.Left + (baseRect.Width - r.Width) / 2.0, baseRect.Top + (baseRect.Height - r.Height) / 2.0);
        return r;
    }

    /// <summary>
    /// 第1引数の Rect に第2引数の Rect を含んでいない場合、含んでいるように第2引数を移動する。
    /// </summary>
    /// <param name="container">容器となる Rect</param>
    /// <param name="r">移動される Rect</param>
    public static Rect OffsetIfNotContains(this Rect container, Rect r)
    {
        if (!container.Contains(r))
        {
            double offsetX = 0, offsetY = 0;
            // On an axis where r is larger than the container, r is left in place, because it
            // cannot fit on that axis.
            if (r.Width <= container.Width)
            {
                if (r.Left < container.Left)
                {
                    // Only one edge is corrected on each axis. Left takes priority, which is
                    // enough because r fits on that axis.
                    offsetX = container.Left - r.Left;
                }
                else if (r.Right > container.Right)
                {
                    offsetX = container.Right - r.Right;
                }
            }
            if (r.Height <= container.Height)
            {
                if (r.Top < container.Top)
                {
                    offsetY = container.Top - r.Top;
                }
                else if (r.Bottom > container.Bottom)
                {
                    offsetY = container.Bottom - r.Bottom;
                }
            }
            r.Offset(offsetX, offsetY);
        }
        return r;
    }
}
