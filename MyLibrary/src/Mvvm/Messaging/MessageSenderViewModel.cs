namespace MyLibrary.Mvvm.Messaging;

/// <summary>
/// MVVMアプリケーションでの使用向けに <see cref="Messenger"/> を実装し、型メッセージ送受信機能を提供します。
/// </summary>
public abstract class MessageSenderViewModel : ViewModel
{
    /// <summary>
    /// Each instance owns its own Messenger, so messages reach only handlers registered on that
    /// instance.
    /// </summary>
    private Messenger messenger = new();


    /// <summary>
    /// メッセージの送信に使用する <see cref="Messenger"/> を取得します。
    /// </summary>
    public Messenger Messenger
    {
        get
        {
            return messenger;
        }
    }


    /// <summary>
    /// 指定したメッセージを送信します。
    /// </summary>
    /// <typeparam name="TMessage">メッセージの型。</typeparam>
    /// <param name="message">メッセージ。</param>
    /// <returns>送信したメッセージ。</returns>
    protected TMessage SendMessage<TMessage>(TMessage message)
        where TMessage : class
    {
        // Returns the same message so a caller can read a reply set by a handler, for example on a
        // RequestMessage.
        return messenger.Send(message);
    }
}
