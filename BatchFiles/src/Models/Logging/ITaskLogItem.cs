/*
 * Common shape of a task log entry: each one exposes a message.
 */
namespace BatchFiles.Models.Logging;

interface ITaskLogItem
{
    string Message { get; }
}
