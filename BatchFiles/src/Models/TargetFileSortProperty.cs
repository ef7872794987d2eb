using System.ComponentModel;

namespace BatchFiles.Models;

/// <summary>
/// 対象のファイルの並べ替え操作に使用できる情報を定義します。
/// None leaves the targets in their existing order.
/// </summary>
[TypeConverter(typeof(TargetFileSortPropertyConverter))]
internal enum TargetFileSortProperty
{
    /// <summary>
    /// 非固定
    /// </summary>
    None,

    /// <summary>
    /// ファイル名
    /// </summary>
    Name,

    /// <summary>
    /// 種類
    /// </summary>
    Type,

    /// <summary>
    /// フォルダー
    /// </summary>
    Location,

    /// <summary>
    /// サイズ
    /// </summary>
    Size,

    /// <summary>
    /// 作成日時
    /// </summary>
    CreationTime,

    /// <summary>
    /// 更新日時
    /// </summary>
    LastWriteTime,

    /// <summary>
    /// テスト結果
    /// </summary>
    TestResult
}
