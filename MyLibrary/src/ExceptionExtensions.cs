/*
 * Builds common exception types tagged with an entry in Exception.Data. ForDebug later tests that
 * entry, so handlers can tell these exceptions apart from others of the same type.
 */
using System.Text.Json;

namespace MyLibrary;

/// <summary>
/// 例外に関する拡張メソッド
/// </summary>
public static class ExceptionExtensions
{
    public const string ForDebugKey = nameof(ForDebug);

    public static ArgumentException CreateArgumentExceptionForDebug(string message) => AddForDebugKey(new ArgumentException(message));

    public static InvalidOperationException CreateInvalidOperationExceptionForDebug(string message) => AddForDebugKey(new InvalidOperationException(message));

    public static JsonException CreateJsonExceptionForDebug(string message) => AddForDebugKey(new JsonException(message));

    public static NotSupportedException CreateNotSupportedExceptionForDebug(string message) => AddForDebugKey(new NotSupportedException(message));

    static T AddForDebugKey<T>(T e) where T : Exception
    {
        // ForDebug checks for a boxed true here; an exception without this key yields null there,
        // so it returns false.
        e.Data[ForDebugKey] = true;
        return e;
    }

    /// <summary>
    /// デバッグ用の例外かどうかを返す。
    /// </summary>
    /// <param name="e">例外</param>
    public static bool ForDebug(this Exception e) => e.Data[ForDebugKey] is true;
}
