using System.ComponentModel;

namespace BatchFiles.Models;

/// <summary>
/// ファイル操作の対象を使用する子や孫のファイルの並べ替えオプションを表します。
/// </summary>
/// <param name="type">ファイル操作の対象の種類。</param>
/// <param name="sortProperty">並べ替えに使用する情報。</param>
/// <param name="sortDirection">並べ替えの方向。</param>
internal readonly struct OperationTarget(OperationTargetType type, TargetFileSortProperty sortProperty, ListSortDirection sortDirection)
{
    /// <summary>
    /// ファイル操作の対象の種類を取得します。
    /// </summary>
    public OperationTargetType Type { get; } = type;

    /// <summary>
    /// 並べ替えに使用する情報を取得します。
    /// </summary>
    public TargetFileSortProperty SortProperty { get; } = sortProperty;

    /// <summary>
    /// 並べ替えの方向を取得します。
    /// </summary>
    public ListSortDirection SortDirection { get; } = sortDirection;

    /// <summary>
    /// <see cref="OperationTarget"/> 構造体の新しいインスタンスを初期化します。
    /// </summary>
    public OperationTarget() : this(default, default, default)
    {
    }
}
