/*
 * Attached properties that rebuild a TextBlock's inlines from its text, cutting it to a number of
 * lines and appending a hyperlink that switches between the shortened and full view. A change to
 * any of the five properties calls the same handler, which rebuilds everything from their current
 * values. Hyperlink clicks only flip IsAbbreviated, and that change triggers the rebuild. Only
 * TextBlock targets are affected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MyLibrary.Windows.Controls;

/// <summary>
/// 省略可能なテキストをサポートするビヘイビア
/// </summary>
public static class AbbreviateableTextBehavior
{
    /// <summary>
    /// 全体を表示する の文字列定数。
    /// </summary>
    private const string DefaultShowAllText = "全体を表示する";

    /// <summary>
    /// 省略する の文字列定数
    /// </summary>
    private const string DefaultAbbreviateText = "省略する";

    /// <summary>
    /// AbbreviateableText 添付プロパティ。
    /// 行数制限がありかつ省略状態では先頭の行だけを表示し、末尾に <see cref="ShowAllTextProperty"/> のハイパーリンクを付加する。<br/>
    /// 行数制限がありかつ非省略状態では全体を表示し、末尾に <see cref="AbbreviateTextProperty"/> のハイパーリンクを付加する。<br/>
    /// 行数制限がなければ全体をそのまま表示する。
    /// </summary>
    public static readonly DependencyProperty AbbreviateableTextProperty =
        DependencyProperty.RegisterAttached("AbbreviateableText", typeof(string), typeof(AbbreviateableTextBehavior), new PropertyMetadata(null, OnPropertyChanged));

    /// <summary>
    /// MaxLines 添付プロパティ。0以下の場合は行数制限なしと判断する。
    /// </summary>
    public static readonly DependencyProperty MaxLinesProperty =
        DependencyProperty.RegisterAttached("MaxLines", typeof(int), typeof(AbbreviateableTextBehavior), new PropertyMetadata(0, OnPropertyChanged));

    /// <summary>
    /// IsAbbreviated 添付プロパティ。 True の場合に <see cref="MaxLinesProperty"/>  に基づいて省略する。
    /// </summary>
    public static readonly DependencyProperty IsAbbreviatedProperty =
        DependencyProperty.RegisterAttached("IsAbbreviated", typeof(bool), typeof(AbbreviateableTextBehavior), new PropertyMetadata(false, OnPropertyChanged));

    /// <summary>
    /// ShowAllText 添付プロパティ。省略時のハイパーリンクテキスト。既定値は「<see cref="DefaultShowAllText"/>」。
    /// </summary>
    public static readonly DependencyProperty ShowAllTextProperty =
        DependencyProperty.RegisterAttached("ShowAllText", typeof(string), typeof(AbbreviateableTextBehavior), new PropertyMetadata(DefaultShowAllText, OnPropertyChanged));

    /// <summary>
    /// AbbreviateText 添付プロパティ。非省略状態から省略状態へ戻すハイパーリンクテキスト。既定値は「<see cref="DefaultAbbreviateText"/>」。
    /// </summary>
    public static readonly DependencyProperty AbbreviateTextProperty =
        DependencyProperty.RegisterAttached("AbbreviateText", typeof(string), typeof(AbbreviateableTextBehavior), new PropertyMetadata(DefaultAbbreviateText, OnPropertyChanged));

    public static string? GetAbbreviateableText(DependencyObject obj) => (string?)obj.GetValue(AbbreviateableTextProperty);

    public static void SetAbbreviateableText(DependencyObject obj, string? value) => obj.SetValue(AbbreviateableTextProperty, value);

    public static int GetMaxLines(DependencyObject obj) => (int)obj.GetValue(MaxLinesProperty);

    public static void SetMaxLines(DependencyObject obj, int value) => obj.SetValue(MaxLinesProperty, value);

    public static bool GetIsAbbreviated(DependencyObject obj) => (bool)obj.GetValue(IsAbbreviatedProperty);

    public static void SetIsAbbreviated(DependencyObject obj, bool value) => obj.SetValue(IsAbbreviatedProperty, value);

    public static string GetShowAllText(DependencyObject obj) => (string)obj.GetValue(ShowAllTextProperty);

    public static void SetShowAllText(DependencyObject obj, string? value) => obj.SetValue(ShowAllTextProperty, value);

    public static string GetAbbreviateText(DependencyObject obj) => (string)obj.GetValue(AbbreviateTextProperty);

    public static void SetAbbreviateText(DependencyObject obj, string? value) => obj.SetValue(AbbreviateTextProperty, value);

    private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // On other element types the values are stored but nothing is shown.
        if (d is not TextBlock textBlock) return;
        UpdateInlines(textBlock);
    }

    private static void UpdateInlines(TextBlock textBlock)
    {
        var text = GetAbbreviateableText(textBlock);
        var maxLines = GetMaxLines(textBlock);
        var isAbbreviated = GetIsAbbreviated(textBlock);

        // Clearing first lets each rebuild replace the old runs and hyperlinks; null or empty text
        // leaves the block empty.
        textBlock.Inlines.Clear();
        if (string.IsNullOrEmpty(text)) return;

        // The text is split on '\n' only, so a "\r\n" line keeps its '\r'. Example: "a\nb\nc" with
        // MaxLines 3, or 0, shows whole with no link, while MaxLines 2 leads to the shortened or
        // full view with a link.
        var lines = text.Split('\n');
        if (maxLines <= 0 || lines.Length <= maxLines)
        {
            textBlock.Inlines.Add(new Run(text));
            return;
        }

        if (isAbbreviated)
        {
            // The first maxLines lines are rejoined with a trailing newline so the hyperlink
            // starts on its own line. Example: "a\nb\nc" with MaxLines 2 shows "a\nb" and then the
            // show-all link.
            textBlock.Inlines.Add(new Run(string.Join('\n', lines.Take(maxLines)) + '\n'));
            var showAllTerm = new Hyperlink(new Run(GetShowAllText(textBlock)));
            textBlock.Inlines.Add(showAllTerm);
            // The click only sets IsAbbreviated on the TextBlock; that property's change callback
            // rebuilds the inlines, so the link keeps no state of its own.
            showAllTerm.Click += (sender, e)
                 => SetIsAbbreviated(textBlock, false);
        }
        else
        {
            // The whole text is followed by a newline and the link that sets IsAbbreviated back to
            // true.
            textBlock.Inlines.Add(new Run(text + '\n'));
            var abbreviateTerm = new Hyperlink(new Run(GetAbbreviateText(textBlock)));
            textBlock.Inlines.Add(abbreviateTerm);
            abbreviateTerm.Click += (sender, e) => SetIsAbbreviated(textBlock, true);
        }
    }
}
