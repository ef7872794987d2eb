/*
 * Choices for filtering the task log, converted through TaskLogFilterConverter.
 */
using System.ComponentModel;

namespace BatchFiles.ViewModels;

[TypeConverter(typeof(TaskLogFilterConverter))]
enum TaskLogFilter
{
    All,
    RecentOperation,
    SuccessOnly,
    FailedOnly,
    SkippedOnly,
}
