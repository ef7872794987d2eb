namespace BatchFiles.OperationCommands;

/// <summary>
/// パラメーターの型を表します。
/// </summary>
public enum ParameterType
{
    /// <summary>
    /// <see langword="bool"/> 型を表します。
    /// </summary>
    Boolean = 0,

    /// <summary>
    /// <see langword="enum"/> 型を表わします。
    /// </summary>
    Enum,

    /// <summary>
    /// 文字列型を表わします。
    /// </summary>
    String,

    /// <summary>
    /// 置換文字列と置換対象の文字列を選択できる文字列型を表わします。
    /// </summary>
    TemplateString,

    /// <summary>
    /// ディレクトリのパス文字列型を表わします。
    /// </summary>
    DirectoryPath,

    /// <summary>
    /// ファイルのパス文字列型を表わします。
    /// </summary>
    FilePath,

    /// <summary>
    /// パスワードの文字列型を表わします。
    /// </summary>
    Password,

    /// <summary>
    /// 操作で定義された型を表わします。
    /// </summary>
    OperationDefined,

    /// <summary>
    /// 型が不明です。
    /// </summary>
    Unknown,
}
