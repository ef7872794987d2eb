using System.Collections.Generic;

namespace BatchFiles.OperationCommands;

public interface IParameterDefinitionProvider
{
    /// <summary>
    /// パラメーターに指定可能なフォーマット指定子を保存できるコレクションのデータのキー文字列を表します。
    /// </summary>
    public const string TemplateSpecifiersDataKey = "TemplateSpecifiers";

    /// <summary>
    /// <see cref="ParameterType.DirectoryPath"/> または、<see cref="ParameterType.FilePath"/> のパラメーターにフィルター情報を保存できるコレクションのデータのキー文字列を表します。
    /// </summary>
    public const string FileFilterDataKey = "FileFilter";

    /// <summary>
    /// パラメーターのデフォルト値一覧を取得します。
    /// </summary>
    /// <returns>パラメーターのデフォルト値一覧。</returns>
    Dictionary<string, object> GetDefaultParameterValues();

    /// <summary>
    /// Implementations throw for a key they do not define rather than returning a fallback type.
    /// </summary>
    ParameterType GetParameterType(string key);

    string GetParameterName(string key);

    string GetParameterDescription(string key);

    /// <summary>
    /// True when Test reads this parameter, so that Test can be rerun when the value changes.
    /// </summary>
    bool UsesForTest(string key);

    /// <summary>
    /// パラメーターに付属するデータを取得します。
    /// </summary>
    /// <param name="key">取得するパラメーターのキー。</param>
    /// <returns>パラメーターに付属するデータの一覧。</returns>
    IDictionary<string, object> GetParameterData(string key);
}
