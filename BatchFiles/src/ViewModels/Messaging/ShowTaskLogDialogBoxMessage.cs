/*
 * Request message carrying a log, its starting filter, up to two buttons and the default and
 * cancel indexes. Its properties match those of TaskLogDialogBoxViewModel, which hides a button
 * whose text is null or empty and reads indexes 0 and 1 as Button1 and Button2.
 */
using MyLibrary.Mvvm.Messaging;
using BatchFiles.Models.Logging;

namespace BatchFiles.ViewModels.Messaging;

internal class ShowTaskLogDialogBoxMessage : RequestMessage<int>
{
    // 翻訳対象外の文字列
    private const string OkButtonText = "OK";

    public ShowTaskLogDialogBoxMessage(string title, string message, string logName, List<ITaskLogItem> logItems,
        TaskLogFilter logFilter, string? button1Text, string? button2Text, int? defaultButtonIndex, int? cancelButtonIndex)
    {
        Title = title;
        Message = message;
        LogName = logName;
        LogItems = logItems;
        LogFilter = logFilter;
        Button1Text = button1Text;
        Button2Text = button2Text;
        DefaultButtonIndex = defaultButtonIndex;
        CancelButtonIndex = cancelButtonIndex;
    }

    public string Title { get; }

    public string Message { get; }

    public string LogName { get; }

    public List<ITaskLogItem> LogItems { get; }

    public TaskLogFilter LogFilter { get; }

    public string? Button1Text { get; }

    public string? Button2Text { get; }

    public int? DefaultButtonIndex { get; }

    public int? CancelButtonIndex { get; }

    /// <summary>
    /// OK ボタンを表示する、結果を処理しないダイアログボックスのメッセージを作成します。
    /// </summary>
    /// <param name="title">ダイアログボックスのタイトル。</param>
    /// <param name="message">ダイアログボックスに表示するメッセージ。</param>
    /// <returns>ダイアログボックスのメッセージ。</returns>
    public static ShowTaskLogDialogBoxMessage CreateOkDialogBox(string title, string message, string logName, List<ITaskLogItem> logItems, TaskLogFilter logFilter = TaskLogFilter.All)
    {
        // Shows every entry unless another filter is given, with a single OK button that is the
        // default and no cancel button.
        return new ShowTaskLogDialogBoxMessage(title, message, logName, logItems, logFilter, OkButtonText, null, 0, null);
    }
}
