/*
 * Request message describing a dialog with a title, a message, an optional description, one or two
 * buttons, and which button index is the default or cancel button; its type argument is int.
 */
using MyLibrary.Mvvm.Messaging;

namespace BatchFiles.ViewModels.Messaging;

internal class ShowMessageDialogBoxMessage : RequestMessage<int>
{
    // 翻訳対象外の文字列
    private const string OkButtonText = "OK";

    /// <summary>
    /// Description, Button2Text and both indexes may be null.
    /// </summary>
    public ShowMessageDialogBoxMessage(string title, string message, string? description,
        string button1Text, string? button2Text, int? defaultButtonIndex, int? cancelButtonIndex)
    {
        Title = title;
        Message = message;
        Description = description;
        Button1Text = button1Text;
        Button2Text = button2Text;
        DefaultButtonIndex = defaultButtonIndex;
        CancelButtonIndex = cancelButtonIndex;
    }

    public string Title { get; }

    public string Message { get; }

    public string? Description { get; }

    public string Button1Text { get; }

    public string? Button2Text { get; }

    public int? DefaultButtonIndex { get; }

    public int? CancelButtonIndex { get; }

    /// <summary>
    /// OK ボタンを表示する、結果を処理しないダイアログボックスのメッセージを作成します。
    /// </summary>
    /// <param name="title">ダイアログボックスのタイトル。</param>
    /// <param name="message">ダイアログボックスに表示するメッセージ。</param>
    /// <param name="description">ダイアログボックスに表示する詳細なメッセージ。</param>
    /// <returns>ダイアログボックスのメッセージ。</returns>
    public static ShowMessageDialogBoxMessage CreateOkDialogBox(string title, string message, string? description = null)
    {
        // Builds a single-button dialog with the untranslated OK text as the first button, no
        // second button, index 0 as the default and no cancel index.
        return new ShowMessageDialogBoxMessage(title, message, description, OkButtonText, null, 0, null);
    }
}
