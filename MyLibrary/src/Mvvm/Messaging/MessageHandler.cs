namespace MyLibrary.Mvvm.Messaging;

/// <summary>
/// メッセージの受取手がメッセージを受け取ったときに呼び出されるメソッドを表します。
/// </summary>
/// <typeparam name="TRecipient">メッセージの受取手の型。</typeparam>
/// <typeparam name="TMessage">メッセージの型。</typeparam>
/// <param name="recipient">メッセージの受取手。</param>
/// <param name="message">メッセージ。</param>
public delegate void MessageHandler<
    in TRecipient,
    in TMessage>(TRecipient recipient, TMessage message)
    where TRecipient : class
    where TMessage : class;
