using System.Collections.Generic;

namespace BatchFiles.OperationCommands;

/// <summary>
/// ファイルを操作するコマンドの抽象クラス。
/// </summary>
public abstract class OperationCommand : IOperationCommand, IParameterDefinitionProvider
{
    /// <summary>
    /// コマンドの名前を取得します。
    /// </summary>
    public abstract string Name { get; }

    /// <summary>
    /// Built on first read from GetDefaultParameterValues and cached, so an override must return
    /// the same keys on every call.
    /// </summary>
    private Dictionary<string, object> DefaultValues { get => this.defaultValues ??= this.GetDefaultParameterValues(); }

    /// <summary>
    /// コマンドの説明を取得します。
    /// </summary>
    public virtual string Description { get => null; }

    public virtual string Copyright { get => null; }

    public virtual FileSystemInfo Execute(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context)
    {
        // The base operation changes nothing, so it logs a skip and returns null instead of a
        // file.
        context.LogWriter.Skip("何もしないため");

        return null;
    }

    /// <summary>
    /// ファイルを操作できるか確認します。
    /// </summary>
    /// <param name="file">操作対象のファイル。</param>
    /// <param name="parameters">パラメーター。</param>
    /// <param name="context">コンテキスト。</param>
    /// <returns>操作をするうえでの問題点を示すメッセージ。操作に問題が無い場合は <see langword="null"/> 。</returns>
    public virtual string Test(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context) => null;

    /// <summary>
    /// Equality is by concrete type only, so two instances of one command are equal even with
    /// different state.
    /// </summary>
    public override bool Equals(object obj) => obj is IOperationCommand && this.GetType() == obj.GetType();

    /// <summary>
    /// Matches Equals, so every instance of one command type hashes alike.
    /// </summary>
    public override int GetHashCode() => this.GetType().GetHashCode();

    /// <summary>
    /// パラメーターの定義情報を取得します。
    /// </summary>
    /// <returns>パラメーターの定義情報。</returns>
    public virtual IParameterDefinitionProvider GetParameterDefinitionProvider() => this;

    /// <summary>
    /// パラメーターのデフォルト値一覧を取得します。
    /// </summary>
    /// <returns>パラメーターのデフォルト値一覧。</returns>
    public virtual Dictionary<string, object> GetDefaultParameterValues() => [];

    /// <summary>
    /// パラメーターの型を取得します。
    /// </summary>
    /// <param name="key">対象のパラメーターのキー文字列。</param>
    /// <returns>パラメーターの型を返します。</returns>
    /// <exception cref="ArgumentException"><paramref name="key"/> が存在しないキー文字列です。</exception>
    public virtual ParameterType GetParameterType(string key) => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。");

    /// <summary>
    /// パラメーターの名前を取得します。
    /// </summary>
    /// <param name="key">対象のパラメーターのキー文字列。</param>
    /// <returns>パラメーターの名前を返します。</returns>
    /// <exception cref="ArgumentException"><paramref name="key"/> が存在しないキー文字列です。</exception>
    public virtual string GetParameterName(string key) => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。");

    /// <summary>
    /// パラメーターの説明を取得します。
    /// </summary>
    /// <param name="key">対象のパラメーターのキー文字列。</param>
    /// <returns>パラメーターの説明を返します。</returns>
    /// <exception cref="ArgumentException"><paramref name="key"/> が存在しないキー文字列です。</exception>
    public virtual string GetParameterDescription(string key)
    {
        // A key known from the defaults has no description here; any other key throws.
        if (this.DefaultValues.Keys.Contains(key))
        {
            return null;
        }

        throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。");
    }

    /// <summary>
    /// Test メソッドでパラメーターを使用するか取得します。
    /// </summary>
    /// <param name="key">対象のパラメーターのキー文字列。</param>
    /// <returns>Test メソッドでパラメーターを使用するか。</returns>
    /// <exception cref="ArgumentException"><paramref name="key"/> が存在しないキー文字列です。</exception>
    public virtual bool UsesForTest(string key)
    {
        // Known keys default to not used by Test; unknown keys throw, matching
        // GetParameterDescription.
        if (this.DefaultValues.Keys.Contains(key))
        {
            return false;
        }

        throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。");
    }

    /// <summary>
    /// パラメーターに付属するデータを取得します。
    /// </summary>
    /// <param name="key">取得するパラメーターのキー。</param>
    /// <returns>パラメーターに付属するデータの一覧。</returns>
    public virtual IDictionary<string, object> GetParameterData(string key)
    {
        // Creates and stores an empty dictionary on first request, so callers can add data and
        // later calls return the same instance.
        if (!this.parameterDataList.ContainsKey(key))
        {
            return this.parameterDataList[key] = [];
        }

        return this.parameterDataList[key];
    }

    /// <summary>
    /// Per-key extra data, such as TemplateSpecifiers or FileFilter entries, kept for the life of
    /// the command.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, object>> parameterDataList = [];
    private Dictionary<string, object> defaultValues;
}
