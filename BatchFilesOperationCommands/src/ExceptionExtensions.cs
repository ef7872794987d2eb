/*
 * Builds standard exceptions tagged with a ForDebug flag in their Data dictionary, so a catcher
 * can tell them apart from other failures by calling ForDebug.
 */
using System;
using System.Text.Json;

namespace BatchFiles.OperationCommands;

internal static class ExceptionExtensions
{
    public const string ForDebugKey = "ForDebug";

    public static ArgumentException CreateArgumentExceptionForDebug(string message) => AddForDebugKey(new ArgumentException(message));

    public static InvalidOperationException CreateInvalidOperationExceptionForDebug(string message) => AddForDebugKey(new InvalidOperationException(message));

    public static JsonException CreateJsonExceptionForDebug(string message) => AddForDebugKey(new JsonException(message));

    public static NotSupportedException CreateNotSupportedExceptionForDebug(string message) => AddForDebugKey(new NotSupportedException(message));

    private static T AddForDebugKey<T>(T e) where T : Exception
    {
        // Indexer assignment overwrites an existing entry, so tagging twice does not throw.
        e.Data[ForDebugKey] = true;

        return e;
    }

    /// <summary>
    /// Yields false when the key is absent or holds anything but boxed true.
    /// </summary>
    public static bool ForDebug(Exception e) => e.Data[ForDebugKey] is true;
}
