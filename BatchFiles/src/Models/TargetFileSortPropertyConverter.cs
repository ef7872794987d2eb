/*
 * Supplies the Japanese display text for each TargetFileSortProperty value to the
 * EnumToStringConverter base. This includes TestResult, which TargetFileComparer handles itself
 * rather than passing to FileComparer. Any undefined value maps to null.
 */
namespace BatchFiles.Models;

using MyLibrary;

/// <summary>
/// ファイルの並べ替え操作オプションの情報の値を、文字列に変換したり、文字列を情報の値に変換するクラスを表します。
/// </summary>
internal class TargetFileSortPropertyConverter : EnumToStringConverter<TargetFileSortProperty>
{
    /// <inheritdoc/>
    protected override string ConvertToString(TargetFileSortProperty value)
    {
        return value switch
        {
            TargetFileSortProperty.None => "なし",

            TargetFileSortProperty.Name => "名前",

            TargetFileSortProperty.Type => "種類",

            TargetFileSortProperty.Location => "場所",

            TargetFileSortProperty.Size => "サイズ",

            TargetFileSortProperty.CreationTime => "作成日時",

            TargetFileSortProperty.LastWriteTime => "更新日時",

            TargetFileSortProperty.TestResult => "テスト結果",

            _ => null
        };
    }
}
