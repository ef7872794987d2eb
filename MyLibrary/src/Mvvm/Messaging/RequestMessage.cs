/*
 * Carries a single reply back to the sender. A handler calls Reply once, after which the sender
 * reads Response. Reading before a reply, or replying twice, throws InvalidOperationException.
 */
using System;

namespace MyLibrary.Mvvm.Messaging;

/// <summary>
/// 返答を要求するメッセージを表すクラスです。
/// </summary>
/// <typeparam name="T">返答を表すオブジェクトの型。</typeparam>
public class RequestMessage<T>
{
    private T response;


    public RequestMessage()
    {
    }


    /// <summary>
    /// 返答を受け取ったかどうかを取得します。
    /// </summary>
    public bool HasReceivedResponse { get; private set; }

    /// <summary>
    /// 返答を取得します。
    /// </summary>
    public T Response
    {
        get
        {
            if (HasReceivedResponse)
            {
                return response;
            }

            throw new InvalidOperationException("返信を受け取っていません。");
        }
    }


    /// <summary>
    /// 返答を設定します。
    /// </summary>
    /// <param name="response">返答。</param>
    /// <exception cref="InvalidOperationException">すでに返信を受け取った場合。</exception>
    public void Reply(T response)
    {
        if (HasReceivedResponse)
        {
            throw new InvalidOperationException("すでに返信を受け取っています。");
        }

        // The flag, not the stored value, marks receipt, so replying with null or default still
        // counts as a reply.
        HasReceivedResponse = true;
        this.response = response;
    }
}
