/*
 * Maps each of the three OperationResult values to a Japanese display string, and any other value
 * to null.
 */
using MyLibrary;

namespace BatchFiles.Models.Logging;

class OperationResultConverter : EnumToStringConverter<OperationResult>
{
    protected override string? ConvertToString(OperationResult value) => value switch
    {
        OperationResult.Success => "成功",
        OperationResult.Failed => "失敗",
        OperationResult.Skipped => "スキップ",
        _ => null
    };
}
