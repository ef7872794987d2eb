/*
 * Holds one file operation: the chosen command plus a dictionary of parameter values, and answers
 * parameter metadata questions for it. Two keys, Target and Filter, are defined here and added for
 * every command except NoOperationCommand and UnknownCommand. Every other key is delegated to the
 * command's parameter definition provider. Both constructors and the Command setter end with
 * PaddingParameters, so after construction or a change of command the dictionary holds a value for
 * every default key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace BatchFiles.Models;

using BatchFiles.OperationCommands;
using BatchFiles.Models.OperationCommands;
using MyLibrary;

/// <summary>
/// ファイルに対して行う操作を表します。
/// </summary>
internal class Operation : IParameterDefinitionProvider
{
    /// <summary>
    /// Target and Filter are answered by this class itself in GetParameterType, GetParameterName,
    /// GetParameterDescription and UsesForTest, so a command's own switches never see these keys
    /// from those calls.
    /// </summary>
    internal const string TargetParameterKey = "Target";
    internal const string FilterParameterKey = "Filter";

    /// <summary>
    /// Backing field for Command. CopyFrom writes to it directly so that the setter's
    /// clear-and-refill does not run.
    /// </summary>
    private IOperationCommand command;

    /// <summary>
    /// <see cref="NoOperationCommand"/> のインスタンスを使用して <see cref="Operation"/> クラスの新しいインスタンスを初期化します。
    /// </summary>
    public Operation()
    {
        // The parameterless constructor starts from the command registered for NoOperationCommand.
        // A null result means that command cannot be found, and this is treated as a program
        // error.
        var defaultCommand = OperationCommandExtensions.GetCommand(typeof(NoOperationCommand));

        if (defaultCommand is null)
        {
            throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("NoOperationCommand のデフォルトインスタンスを取得できません。");
        }

        this.command = defaultCommand;
        // Parameters must exist before PaddingParameters runs, because that method writes into it.
        this.Parameters = [];
        this.PaddingParameters();
    }

    /// <summary>
    /// 指定したキーで識別される操作コマンドと、指定したパラメーターのコレクションを使用して、<see cref="Operation"/> クラスの新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="commandKey">使用する操作コマンドのキー。</param>
    /// <param name="parameters">操作コマンドのパラメーターのコレクション。</param>
    /// <exception cref="KeyNotFoundException">存在しない操作コマンドのキーが指定されました。</exception>
    [JsonConstructor]
    public Operation(string commandKey, Dictionary<string, object> parameters)
    {
        this.command = OperationCommandExtensions.GetCommand(commandKey);
        this.Parameters = parameters;
        // Padding runs after the given dictionary is assigned, so the given values win and only
        // keys absent from it receive defaults.
        this.PaddingParameters();
    }

    /// <summary>
    /// 使用している操作コマンドのキーを取得します。
    /// </summary>
    public string CommandKey
    {
        get
        {
            return OperationCommandExtensions.GetCommandKey(this.command);
        }
    }

    /// <summary>
    /// 使用している操作コマンドを取得、または設定します。
    /// </summary>
    /// <remarks>
    /// 操作コマンドを変更すると、パラメーターはクリアされてから既定値が格納されます。
    /// </remarks>
    [JsonIgnore]
    public IOperationCommand Command
    {
        get
        {
            return this.command;
        }
        set
        {
            // Commands are compared by reference. Assigning the same instance does nothing, so the
            // current values survive. Any other command discards every entry, including Target and
            // Filter, before the defaults are refilled.
            if (value != this.command)
            {
                this.command = value;
                this.Parameters.Clear();
                this.PaddingParameters();
            }
        }
    }

    /// <summary>
    /// この操作のパラメーターのコレクションを取得します。
    /// </summary>
    public Dictionary<string, object> Parameters { get; }

    // このオブジェクトにまだないパラメーターは既定値で充足します。

    private void PaddingParameters()
    {
        var defaults = this.GetDefaultParameterValues();

        foreach (var key in defaults.Keys)
        {
            // Existing keys are left untouched whatever their value, so only missing keys are
            // added.
            if (this.Parameters.ContainsKey(key) is false)
            {
                this.Parameters[key] = defaults[key];
            }
        }
    }

    /// <summary>
    /// パラメーターの既定値のコレクションを取得します。
    /// </summary>
    /// <returns>パラメーターの既定値のコレクション。</returns>
    public Dictionary<string, object> GetDefaultParameterValues()
    {
        // These two commands get only their provider's defaults, with no Target or Filter. A new
        // Operation() therefore holds exactly the keys that NoOperationCommand's provider returns.
        if (this.command is NoOperationCommand or UnknownCommand)
        {
            return this.command.GetParameterDefinitionProvider().GetDefaultParameterValues();
        }

        // For any other command, Target and Filter come first, followed by the command's keys. For
        // CopyFileCommand this gives Target, Filter, DirectoryPath and Overwrite.
        return new Dictionary<string, object>
        {
            { TargetParameterKey, new OperationTarget() },
            { FilterParameterKey, new FileFilter() },

        }.Concat(this.command.GetParameterDefinitionProvider().GetDefaultParameterValues());
    }

    /// <summary>
    /// 指定したキーで識別されるパラメーターの種類を取得します。
    /// </summary>
    /// <param name="parameterKey">パラメーターのキー。</param>
    /// <returns>パラメーターの種類。</returns>
    /// <exception cref="KeyNotFoundException">存在しないパラメーターのキーが指定されました。</exception>
    public ParameterType GetParameterType(string parameterKey)
    {
        if (parameterKey == TargetParameterKey || parameterKey == FilterParameterKey)
        {
            return ParameterType.OperationDefined;
        }

        // Any other key is passed to the command, and the command's switch decides how to fail.
        // The commands shown here throw through CreateArgumentExceptionForDebug.
        return this.command.GetParameterDefinitionProvider().GetParameterType(parameterKey);
    }

    /// <summary>
    /// 指定したキーで識別されるパラメーターの名前を取得します。
    /// </summary>
    /// <param name="parameterKey">パラメーターのキー。</param>
    /// <returns>パラメーターの名前。</returns>
    /// <exception cref="KeyNotFoundException">存在しないパラメーターのキーが指定されました。</exception>
    public string GetParameterName(string parameterKey)
    {
        return parameterKey switch
        {
            TargetParameterKey => "ファイル操作の対象",

            FilterParameterKey => "フィルター",

            _ => this.command.GetParameterDefinitionProvider().GetParameterName(parameterKey),
        };
    }

    /// <summary>
    /// 指定したキーで識別されるパラメーターの説明を取得します。
    /// </summary>
    /// <param name="parameterKey">パラメーターのキー。</param>
    /// <returns>パラメーターの説明。</returns>
    /// <exception cref="KeyNotFoundException">存在しないパラメーターのキーが指定されました。</exception>
    public string GetParameterDescription(string parameterKey)
    {
        return parameterKey switch
        {
            TargetParameterKey => "ファイル操作の対象を子ファイルや孫ファイルにしたい場合に指定します。\n"
                + "フォルダーの場合にのみ有効となり、ファイルの場合は処理をしません。\n"
                + "ファイル操作の実行時に子ファイルや孫ファイルを検索して、見つかったすべてのファイルに処理をします。\n"
                + "並べ替えで処理の順序を指定できます。",

            FilterParameterKey => "パターンを指定すると特定の名前のファイルだけをファイル操作の対象にすることができます。\n"
                + "ワイルドカード (*、?) を使用できます。また、区切り文字 (;) で複数のパターンを指定できます。\n"
                + "(例) *.jpg;*.png",

            _ => this.command.GetParameterDefinitionProvider().GetParameterDescription(parameterKey),
        };
    }

    /// <summary>
    /// 指定したキーで識別されるパラメーターを実行テストに使用するかを取得します。
    /// </summary>
    /// <param name="parameterKey">パラメーターのキー。</param>
    /// <returns>指定したキーで識別されるパラメーターを実行テストに使用するかどうかを示す値。</returns>
    /// <exception cref="KeyNotFoundException">存在しないパラメーターのキーが指定されました。</exception>
    public bool UsesForTest(string parameterKey)
    {
        if (parameterKey == TargetParameterKey || parameterKey == FilterParameterKey)
        {
            // Target and Filter never take part in the test run. Only parameters owned by the
            // command can.
            return false;
        }

        return this.command.GetParameterDefinitionProvider().UsesForTest(parameterKey);
    }

    /// <summary>
    /// 指定したキーで識別されるパラメーターのデータを取得します。
    /// </summary>
    /// <param name="parameterKey">パラメーターのキー。</param>
    /// <returns>パラメーターのデータのコレクション。</returns>
    /// <exception cref="KeyNotFoundException">存在しないパラメーターのキーが指定されました。</exception>
    public IDictionary<string, object> GetParameterData(string parameterKey)
    {
        // Unlike the other lookups, this one does not intercept Target and Filter, so those keys
        // also go to the command's provider.
        return this.command.GetParameterDefinitionProvider().GetParameterData(parameterKey);
    }

    /// <summary>
    /// この <see cref="Operation"/> クラスのインスタンスのコピーを作成します。
    /// </summary>
    /// <returns>この <see cref="Operation"/> クラスのインスタンスのコピー。</returns>
    public Operation DeepCopy()
    {
        // The copy starts from a fresh no-operation instance, and CopyFrom then replaces its
        // command and parameters.
        var operation = new Operation();
        operation.CopyFrom(this);
        return operation;
    }

    /// <summary>
    /// 指定した操作をコピーします。
    /// </summary>
    /// <param name="source">コピー元の操作。</param>
    public void CopyFrom(Operation source)
    {
        // The command reference is shared rather than recreated. It is written to the field so the
        // setter's reset is skipped.
        this.command = source.command;
        // Clearing first drops keys the source lacks, so the result holds exactly the source's
        // keys. The values are assigned as they are, so both dictionaries refer to the same value
        // objects.
        this.Parameters.Clear();

        foreach (var key in source.Parameters.Keys)
        {
            this.Parameters[key] = source.Parameters[key];
        }
    }
}
