using BatchFiles.OperationCommands;

namespace BatchFiles.Models.OperationCommands;

/// <summary>
/// Placeholder kept in place of a command that could not be loaded, so that a saved operation
/// survives without its plugin.
/// </summary>
class UnknownCommand : OperationCommand
{
    public UnknownCommand()
    {
    }
    
    public UnknownCommand(string missingCommandKey)
    {
        // Keeps the key of the command that could not be found; it stays null when the
        // parameterless constructor is used.
        MissingCommandKey = missingCommandKey;
    }
    
    public string MissingCommandKey { get; }

    public override string Name => "不明";

    public override string Description => "何もしません。" +
                                          "プラグインを読み込めなかった場合などに自動で設定します。";

    /// <summary>
    /// Every parameter is of unknown type, whatever the key, so its value is shown read-only.
    /// </summary>
    public override ParameterType GetParameterType(string key) => ParameterType.Unknown;

    public override string GetParameterName(string key) => "不明";

    public override string? GetParameterDescription(string key) => null;

    public override bool UsesForTest(string key) => false;
}
