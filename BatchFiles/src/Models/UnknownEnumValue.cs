namespace BatchFiles.Models;

/// <summary>
/// 読み込まれなかった列挙型の値を表します。
/// </summary>
/// <param name="missingTypeName">読み込まれなかった列挙型の名前。</param>
/// <param name="value">読み込まれなかった列挙型の値。</param>
internal class UnknownEnumValue(string missingTypeName, string value)
{
    /// <summary>
    /// 読み込まれなかった列挙型の名前を取得します。
    /// </summary>
    public string MissingTypeName { get; } = missingTypeName;

    /// <summary>
    /// 読み込まれなかった列挙型の値を取得します。
    /// </summary>
    public string Value { get; } = value;

    /// <summary>
    /// この <see cref="UnknownEnumValue"/> クラスのインスタンスが表す値に設定されている文字列を返します。
    /// </summary>
    /// <returns>文字列。</returns>
    public override string ToString()
    {
        // A null value is shown as the text "null" so the display is never empty.
        return this.Value ?? "null";
    }
}
