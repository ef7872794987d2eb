/*
 * Supplies the Japanese display text for each OperationTargetType value to the
 * EnumToStringConverter base. Any value outside the three named cases maps to null.
 */
namespace BatchFiles.Models;

using MyLibrary;

/// <summary>
/// ファイル操作の対象の種類の値を、文字列に変換したり、文字列を種類の値に変換するクラスを表します。
/// </summary>
internal class OperationTargetTypeConverter : EnumToStringConverter<OperationTargetType>
{
    /// <inheritdoc/>
    protected override string ConvertToString(OperationTargetType value)
    {
        return value switch
        {
            OperationTargetType.File => "ファイル",

            OperationTargetType.ChildFiles => "すべての子ファイル",

            OperationTargetType.GrandchildFiles => "すべての孫ファイル",

            _ => null
        };
    }
}
