/*
 * Stores the window sizes and position, whether the log is shown, and a tree of favorite
 * operations, together with one process-wide default instance. SetDefaultInstance must be called
 * once before Default is read. Reading Default too early throws, and so does a second call to
 * SetDefaultInstance. Passing true to the constructor seeds FavoriteOperations with two sample
 * folders from AddSampleToFavoriteOperations. That method builds each entry's parameters with
 * CreateDefaultParameters and then overrides some keys. DeepCopy and CopyFrom copy the favorites
 * tree node by node.
 */
using BatchFiles.Models.OperationCommands;
using BatchFiles.OperationCommands;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using System.Windows;
using static MyLibrary.ExceptionExtensions;

namespace BatchFiles.Models;

internal class AppSettings
{
    /// <summary>
    /// Starts null and is set only through SetDefaultInstance.
    /// </summary>
    private static AppSettings? defaultInstance;

    public AppSettings() : this(false) { }

    /// <summary>
    /// Only a true argument adds the sample folders, and they are appended to the initially empty
    /// FavoriteOperations.
    /// </summary>
    public AppSettings(bool firstTime)
    {
        if (firstTime)
        {
            AddSampleToFavoriteOperations();
        }
    }

    public static AppSettings Default
    {
        get
        {
            // Throws instead of returning null, so callers can use the result without a null
            // check.
            if (defaultInstance == null)
            {
                throw CreateInvalidOperationExceptionForDebug("AppSettings のデフォルトインスタンスを設定していません。");
            }
            return defaultInstance;
        }
    }

    public double MainWindowWidth { get; set; } = 800.0;

    public double MainWindowHeight { get; set; } = 500.0;

    public double BatchProjectDialogBoxWidth { get; set; } = 850.0;

    public double BatchProjectDialogBoxHeight { get; set; } = 550.0;

    public bool ShowLog { get; set; } = true;

    public ObservableCollection<FavoriteOperationNode> FavoriteOperations { get; set; } = [];

    /// <summary>
    /// Kept only in memory, because the attribute leaves it out of JSON serialization.
    /// </summary>
    [JsonIgnore]
    public IDataObject? Clipboard { get; set; }

    public double MainWindowLeft { get; set; }

    public double MainWindowTop { get; set; }

    internal static void SetDefaultInstance(AppSettings defaultInstance)
    {
        // A second call throws even with the same instance, and nothing resets the static field.
        if (AppSettings.defaultInstance != null)
        {
            throw CreateInvalidOperationExceptionForDebug("すでにデフォルトインスタンスを設定しています。");
        }
        AppSettings.defaultInstance = defaultInstance;
    }

    public AppSettings DeepCopy()
    {
        // The copy starts from the parameterless constructor, so only FavoriteOperations comes
        // from this object and every other property keeps its initializer value.
        var copy = new AppSettings();
        copy.CopyFrom(this);
        return copy;
    }

    /// <summary>
    /// Replaces only the favorites tree, leaving this instance's window sizes, position, ShowLog
    /// and Clipboard unchanged.
    /// </summary>
    public void CopyFrom(AppSettings source)
    {
        // Clearing first makes this a replacement rather than a merge, and each node is added as
        // the result of its own DeepCopy rather than by reference.
        FavoriteOperations.Clear();
        foreach (var favoriteOperation in source.FavoriteOperations)
        {
            FavoriteOperations.Add((FavoriteOperationNode)favoriteOperation.DeepCopy());
        }
    }

    /// <summary>
    /// <see cref="FavoriteOperations"/> プロパティにサンプルコマンドを追加します。
    /// </summary>
    public void AddSampleToFavoriteOperations()
    {
        var regexRenameCommand = OperationCommandExtensions.GetCommand(typeof(ReplaceFileNameByRegexCommand));
        var executeAppCommand = OperationCommandExtensions.GetCommand(typeof(ExecuteAppCommand));

        var regexRenameCommandName = typeof(ReplaceFileNameByRegexCommand).FullName;
        var executeAppCommandName = typeof(ExecuteAppCommand).FullName;

        // If any lookup fails, the method throws before touching FavoriteOperations, so no partial
        // sample folder is left behind.
        if (regexRenameCommand == null || executeAppCommand == null || regexRenameCommandName == null || executeAppCommandName == null)
        {
            throw CreateInvalidOperationExceptionForDebug("サンプルに使うコマンドを取得できません。");
        }

        FavoriteOperationNode rootNode = new(FavoriteOperationNodeType.NodeFolder, "サンプル", null);
        Dictionary<string, object?> parameters;
        string name;

        name = "名前の先頭に文字を挿入する";
        // A fresh dictionary is built for each entry, so no two Operations are handed the same
        // dictionary instance.
        parameters = CreateDefaultParameters(regexRenameCommand);
        // The anchor matches the empty position at the start, so the text goes before the first
        // character: report.txt becomes the inserted text followed by report.txt.
        parameters["FindString"] = "^";
        parameters["ReplaceString"] = "(挿入したい文字列)";
        rootNode.Nodes.Add(new FavoriteOperationNode(FavoriteOperationNodeType.Node, name, new Operation(regexRenameCommandName, parameters)));

        name = "名前の末尾に文字を挿入する";
        parameters = CreateDefaultParameters(regexRenameCommand);
        // On report.txt, lazy group 1 grows only until optional group 2 can take the last
        // dot-suffix and reach the end, giving report and .txt with the text between them. On
        // a.b.txt group 1 is a.b, and on a name with no dot group 2 is empty.
        parameters["FindString"] = @"^(.*?)(\.[^.]+)?$";
        parameters["ReplaceString"] = @"$1(挿入したい文字列)$2";
        rootNode.Nodes.Add(new FavoriteOperationNode(FavoriteOperationNodeType.Node, name, new Operation(regexRenameCommandName, parameters)));

        name = "名前の先頭の 3 文字を置き換える";
        parameters = CreateDefaultParameters(regexRenameCommand);
        // Matches exactly the first three characters, so a name shorter than three characters has
        // no match.
        parameters["FindString"] = "^.{3}";
        parameters["ReplaceString"] = "(置き換えたい文字列)";
        rootNode.Nodes.Add(new FavoriteOperationNode(FavoriteOperationNodeType.Node, name, new Operation(regexRenameCommandName, parameters)));

        name = "名前の末尾の 3 文字を置き換える";
        parameters = CreateDefaultParameters(regexRenameCommand);
        // On report.txt group 1 is rep, the three characters ort are dropped, and group 2 keeps
        // .txt.
        parameters["FindString"] = @"^(.*?).{3}(\.[^.]+)?$";
        parameters["ReplaceString"] = @"$1(置き換えたい文字列)$2";
        rootNode.Nodes.Add(new FavoriteOperationNode(FavoriteOperationNodeType.Node, name, new Operation(regexRenameCommandName, parameters)));

        name = "拡張子を除いた名前を置き換える";
        parameters = CreateDefaultParameters(regexRenameCommand);
        // The non-capturing prefix is discarded and only the last dot-suffix is kept, so
        // report.txt becomes the replacement text plus .txt.
        parameters["FindString"] = @"^(?:.*?)(\.[^.]+)?$";
        parameters["ReplaceString"] = @"(置き換えたい文字列)$1";
        rootNode.Nodes.Add(new FavoriteOperationNode(FavoriteOperationNodeType.Node, name, new Operation(regexRenameCommandName, parameters)));

        name = "拡張子を置き換える";
        parameters = CreateDefaultParameters(regexRenameCommand);
        // The dot is part of the match and is removed, so the replacement must supply its own dot,
        // and a name with no dot is not matched.
        parameters["FindString"] = @"(\.[^.]+)$";
        parameters["ReplaceString"] = "(置き換えたい文字列)";
        rootNode.Nodes.Add(new FavoriteOperationNode(FavoriteOperationNodeType.Node, name, new Operation(regexRenameCommandName, parameters)));

        FavoriteOperations.Add(rootNode);

        rootNode = new(FavoriteOperationNodeType.NodeFolder, "7-Zip のサンプル (7-Zip のインストールが必要)", null);

        // The four entries in this folder differ only in Arguments, where the brace placeholders
        // are stored as written.
        name = "7-Zip で圧縮ファイルを展開する";
        parameters = CreateDefaultParameters(executeAppCommand);
        parameters["WorkDirectory"] = "./";
        parameters["AppFilePath"] = @"C:\Program Files\7-Zip\7z.exe";
        parameters["Arguments"] = "x \"{fp}\"";
        // Password holds the output of CipherProvider.Default.Encrypt rather than plain text, so
        // that provider must be ready when samples are created.
        parameters["Password"] = CipherProvider.Default.Encrypt(string.Empty);
        parameters["CreateNoWindow"] = true;
        rootNode.Nodes.Add(new FavoriteOperationNode(FavoriteOperationNodeType.Node, name, new Operation(executeAppCommandName, parameters)));

        name = "7-Zip で圧縮ファイルを展開する (出力フォルダーを指定)";
        parameters = CreateDefaultParameters(executeAppCommand);
        parameters["WorkDirectory"] = "./";
        parameters["AppFilePath"] = @"C:\Program Files\7-Zip\7z.exe";
        parameters["Arguments"] = "x -o\"./{FN}\" \"{fp}\"";
        parameters["Password"] = CipherProvider.Default.Encrypt(string.Empty);
        parameters["CreateNoWindow"] = true;
        rootNode.Nodes.Add(new FavoriteOperationNode(FavoriteOperationNodeType.Node, name, new Operation(executeAppCommandName, parameters)));

        name = "7-Zip で圧縮ファイルを展開する (パスワードを指定)";
        parameters = CreateDefaultParameters(executeAppCommand);
        parameters["WorkDirectory"] = "./";
        parameters["AppFilePath"] = @"C:\Program Files\7-Zip\7z.exe";
        parameters["Arguments"] = "x -p\"{p}\" \"{fp}\"";
        parameters["Password"] = CipherProvider.Default.Encrypt(string.Empty);
        parameters["CreateNoWindow"] = true;
        rootNode.Nodes.Add(new FavoriteOperationNode(FavoriteOperationNodeType.Node, name, new Operation(executeAppCommandName, parameters)));

        name = "7-Zip で圧縮ファイルを展開する (出力フォルダー、パスワードを指定)";
        parameters = CreateDefaultParameters(executeAppCommand);
        parameters["WorkDirectory"] = "./";
        parameters["AppFilePath"] = @"C:\Program Files\7-Zip\7z.exe";
        parameters["Arguments"] = "x -o\"./{FN}\" -p\"{p}\" \"{fp}\"";
        parameters["Password"] = CipherProvider.Default.Encrypt(string.Empty);
        parameters["CreateNoWindow"] = true;
        rootNode.Nodes.Add(new FavoriteOperationNode(FavoriteOperationNodeType.Node, name, new Operation(executeAppCommandName, parameters)));

        FavoriteOperations.Add(rootNode);
    }

    /// <summary>
    /// 操作コマンドに渡す引数のコレクションを作成します。
    /// </summary>
    /// <param name="command">操作コマンド。</param>
    /// <returns>操作コマンドに渡す引数のコレクション。</returns>
    internal static Dictionary<string, object?> CreateDefaultParameters(IOperationCommand command)
    {
        // Target and Filter go in first and the command defaults are written with the indexer, so
        // a definition using either key replaces the entry instead of throwing as Add would.
        Dictionary<string, object?> parameters = new()
        {
            // ターゲットとフィルター
            ["Target"] = new OperationTarget(),
            ["Filter"] = new FileFilter(),
        };

        // パラメーター定義から値を取得してコレクションに追加
        var definitions = command.GetParameterDefinitionProvider().GetDefaultParameterValues();
        foreach (var key in definitions.Keys)
        {
            parameters[key] = definitions[key];
        }

        return parameters;
    }
}
