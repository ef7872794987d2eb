/*
 * Maps each TaskLogFilter value to its Japanese display label for the base enum converter; an
 * unlisted value maps to null.
 */
using MyLibrary;

namespace BatchFiles.ViewModels;

internal class TaskLogFilterConverter : EnumToStringConverter<TaskLogFilter>
{
    protected override string? ConvertToString(TaskLogFilter value) => value switch
    {
        TaskLogFilter.All => "すべて",
        TaskLogFilter.RecentOperation => "最近のファイル操作",
        TaskLogFilter.SuccessOnly => "成功のみ",
        TaskLogFilter.FailedOnly => "失敗のみ",
        TaskLogFilter.SkippedOnly => "スキップのみ",
        _ => null,
    };
}
