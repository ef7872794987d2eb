using System.Text.Json.Serialization;

namespace BatchFiles.OperationCommands;

public interface IOperationCommand
{
    [JsonIgnore]
    string Name { get; }

    [JsonIgnore]
    string Description { get; }

    [JsonIgnore]
    string Copyright { get; }

    /// <summary>
    /// ファイルを操作します。
    /// </summary>
    /// <param name="file">操作対象のファイル。</param>
    /// <param name="parameters">パラメーター。</param>
    /// <param name="context">コンテキスト。</param>
    /// <returns>操作後のファイル。ファイルの属性を維持しない場合は、<see cref="FileSystemInfo.RefreshState"/> を呼び出して、属性情報を最新の状態にしてください。</returns>
    FileSystemInfo Execute(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context);

    /// <summary>
    /// ファイルを操作できるか確認します。
    /// </summary>
    /// <param name="file">操作対象のファイル。</param>
    /// <param name="parameters">パラメーター。</param>
    /// <param name="context">コンテキスト。</param>
    /// <returns>操作の問題点を示すメッセージ。操作に問題が無い場合は <see langword="null"/> 。</returns>
    string Test(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context);

    /// <summary>
    /// パラメーターの定義情報を取得します。
    /// </summary>
    /// <returns>パラメーターの定義情報。</returns>
    IParameterDefinitionProvider GetParameterDefinitionProvider();
}
