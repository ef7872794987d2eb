using System.ComponentModel;

namespace BatchFiles.Models;

/// <summary>
/// ファイル操作の対象の種類を定義します。
/// Whether the item itself, its children or its grandchildren are operated on.
/// </summary>
[TypeConverter(typeof(OperationTargetTypeConverter))]
internal enum OperationTargetType
{
    /// <summary>
    /// ファイル自身
    /// </summary>
    File,

    /// <summary>
    /// すべての子ファイル
    /// </summary>
    ChildFiles,

    /// <summary>
    /// すべての孫ファイル
    /// </summary>
    GrandchildFiles
}
