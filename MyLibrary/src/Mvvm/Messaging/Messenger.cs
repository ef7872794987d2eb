/*
 * Keeps a flat list of registrations, each pairing a recipient, a message type and a handler, and
 * delivers sent messages by scanning that list. Register appends an entry and Send invokes the
 * entries whose type equals the message's generic argument. IsRegistered and Unregister match on
 * recipient reference plus type, and Reset empties the list. Handlers run in registration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MyLibrary.Mvvm.Messaging;

/// <summary>
/// 型メッセージの送受信機能を提供します。
/// </summary>
public class Messenger
{
    private List<RecipientInfo> recipientInfos = new();


    /// <summary>
    /// 指定したメッセージを送信します。
    /// </summary>
    /// <typeparam name="TMessage">メッセージの型。</typeparam>
    /// <param name="message">メッセージ。</param>
    /// <returns>送信したメッセージ。</returns>
    public TMessage Send<TMessage>(TMessage message)
        where TMessage : class
    {
        foreach (RecipientInfo info in recipientInfos)
        {
            // Matching uses the compile-time TMessage, not the message's runtime type, so a
            // derived message sent as its base type reaches only base-type handlers.
            if (info.MessageType == typeof(TMessage))
            {
                // DynamicInvoke calls the handler late-bound with recipient then message, so this
                // loop needs no knowledge of TRecipient.
                info.Handler.DynamicInvoke(info.Recipient, message);
            }
        }

        return message;
    }

    /// <summary>
    /// メッセージの受信を登録し、メッセージに対する処理を実装するハンドラーを登録します。
    /// </summary>
    /// <typeparam name="TRecipient">メッセージの受取手の型。</typeparam>
    /// <typeparam name="TMessage">メッセージの型。</typeparam>
    /// <param name="recipient">メッセージの受取手。</param>
    /// <param name="handler">処理を実装するハンドラー。</param>
    public void Register<TRecipient, TMessage>(
        TRecipient recipient,
        MessageHandler<TRecipient, TMessage> handler)
        where TRecipient : class
        where TMessage : class
    {
        // Duplicates are not checked, so registering the same pair twice makes Send call the
        // handler twice.
        recipientInfos.Add(new RecipientInfo(recipient, typeof(TMessage), handler));
    }

    /// <summary>
    /// 指定した受取手に対して、指定した型のメッセージの受信が登録されているかどうかを判定します。
    /// </summary>
    /// <typeparam name="TMessage">メッセージの型。</typeparam>
    /// <param name="recipient">メッセージの受取手。</param>
    /// <returns>登録されているなら true。そうでないなら false。</returns>
    public bool IsRegistered<TMessage>(object recipient)
    {
        return recipientInfos.Any(recipientInfo => recipientInfo.Recipient == recipient && recipientInfo.MessageType == typeof(TMessage));
    }

    /// <summary>
    /// 指定した受取手において指定した型のメッセージの受信の登録を解除します。
    /// </summary>
    /// <typeparam name="TMessage">メッセージの型。</typeparam>
    /// <param name="recipient">メッセージの受取手。</param>
    public void Unregister<TMessage>(object recipient)
        where TMessage : class
    {
        // Removes every matching entry, including duplicates, and compares recipients by
        // reference.
        recipientInfos.RemoveAll(info => info.Recipient == recipient && info.MessageType == typeof(TMessage));
    }

    /// <summary>
    /// 登録されているすべてのメッセージの受信の登録解除します。
    /// </summary>
    public void Reset()
    {
        recipientInfos.Clear();
    }


    /// <summary>
    /// メッセージの受信情報を表す構造体です。
    /// </summary>
    private struct RecipientInfo
    {
        public object Recipient;

        public Type MessageType;

        public Delegate Handler;


        public RecipientInfo(object recipient, Type messageType, Delegate handler)
        {
            this.Recipient = recipient;
            this.MessageType = messageType;
            this.Handler = handler;
        }
    }
}
