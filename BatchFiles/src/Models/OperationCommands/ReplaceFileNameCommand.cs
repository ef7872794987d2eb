/*
 * Renames a file or folder by replacing each occurrence of a search string in its name, after
 * placeholders in the replacement text are expanded through
 * OperationCommandExtensions.SetSpecialStrings. Execute reads four parameters and logs
 * intermediate values. It skips when the search string is empty or the path would not change, and
 * otherwise moves the entry, returning info for the new path. Test repeats the same name
 * computation without touching the disk and returns a preview string. The key-based methods
 * describe the four parameters and throw on any unknown key.
 */
using BatchFiles.OperationCommands;
using Microsoft.VisualBasic.FileIO;
using MyLibrary;
using Path = System.IO.Path;

namespace BatchFiles.Models.OperationCommands;

public class ReplaceFileNameCommand : OperationCommand
{
    /// <summary>
    /// These keys are shared by the parameter dictionary, the defaults and every key switch below,
    /// so renaming one means changing all of these uses together.
    /// </summary>
    internal const string FindStringParameterKey = "FindString";
    internal const string ReplaceStringParameterKey = "ReplaceString";
    internal const string IgnoreCaseParameterKey = "IgnoreCase";
    internal const string OverwriteParameterKey = "Overwrite";

    /// <summary>
    /// Pipe-separated pairs of display text and inserted text for each placeholder; the constructor
    /// attaches it to the replace-string parameter data under TemplateSpecifiersDataKey.
    /// </summary>
    private const string TemplateSpecifiersData = "{fn}: ファイルの名前|{fn}|{FN}: ファイルの拡張子を除いた名前|{FN}|{fe}: ファイルの拡張子|{fe}|" +
                                                  "{fct:yyyyMMddHHmmss}: ファイルの作成日時|{fct:yyyyMMddHHmmss}|{fwt:yyyyMMddHHmmss}: ファイルの更新日時|{fwt:yyyyMMddHHmmss}|" +
                                                  "{pn}: 親フォルダーの名前|{pn}|{cn}: 子ファイルの名前|{cn}|{CN}: 子ファイルの拡張子を除いた名前|{CN}|" +
                                                  "{s:000;1;1}: 連続した数値|{s:000;1;1}|{S:000;1;1}: フォルダーごとの連続した数値|{S:000;1;1}|" +
                                                  "{n:yyyyMMddHHmmss}: 現在の日時|{n:yyyyMMddHHmmss}";

    /// <summary>
    /// Runs for every instance and overwrites any existing entry under TemplateSpecifiersDataKey in
    /// the replace-string parameter's data.
    /// </summary>
    public ReplaceFileNameCommand()
    {
        var dictionary = this.GetParameterData(ReplaceStringParameterKey);
        dictionary[IParameterDefinitionProvider.TemplateSpecifiersDataKey] = TemplateSpecifiersData;
    }

    public override string Name => "ファイルの名前を置き換える";

    public override FileSystemInfo? Execute(FileSystemInfo file, Dictionary<string, object?> parameters, CommandContext context)
    {
        // The as-casts turn a missing key or a value of the wrong type into null, which triggers
        // the argument exception below.
        var findString = parameters.TryGetValue(FindStringParameterKey, out var value) ? value as string : null;
        var replaceString = parameters.TryGetValue(ReplaceStringParameterKey, out value) ? value as string : null;
        var ignoreCase = parameters.TryGetValue(IgnoreCaseParameterKey, out value) ? value as bool? : null;
        var overwrite = parameters.TryGetValue(OverwriteParameterKey, out value) ? value as bool? : null;

        if (findString is null || replaceString is null || ignoreCase is null || overwrite is null)
            throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");
        
        // An empty search string is skipped rather than passed to string.Replace, because that
        // method rejects an empty oldValue.
        if (string.IsNullOrEmpty(findString))
        {
            context.LogWriter.Skip("検索する文字列が空です。");
            return null;
        }
        
        // Expansion happens per entry, so a placeholder such as {fn} yields this entry's own name;
        // Test makes the same call with the same arguments.
        replaceString = OperationCommandExtensions.SetSpecialStrings(typeof(ReplaceFileNameCommand), replaceString, file, context, false);

        // A null culture makes the comparison use the current culture. Example: name
        // report_old.txt, find old, replace new gives report_new.txt.
        var newName = file.Name.Replace(findString, replaceString, ignoreCase.Value, null);
        // Either parent can be null for a root entry, and then the bare new name becomes the
        // target path.
        var parentDirectory = file is DirectoryInfo directory ? directory.Parent : ((FileInfo)file).Directory;
        var newFullName = parentDirectory is null ? newName : Path.Combine(parentDirectory.FullName, newName);
        
        context.LogWriter.WriteData("中間データ", "置き換える文字列 (処理済み)", replaceString);
        context.LogWriter.WriteData("中間データ", "新しいファイルの名前", newName);

        // == compares the strings ordinally, so a change in case only, such as a.txt to A.txt,
        // counts as a change and goes on to the move.
        if (newFullName == file.FullName)
        {
            context.LogWriter.Skip("ファイルのパスが変わりません。");
            return null;
        }
        
        // The overwrite flag goes to the Visual Basic FileSystem helpers, which throw when the
        // target exists and overwriting is off; nothing here catches that exception.
        if (file is DirectoryInfo)
        {
            FileSystem.MoveDirectory(file.FullName, newFullName, overwrite.Value);
            // The moved entry's new info is the result, while both skip branches return null.
            return new DirectoryInfo(newFullName);
        }
        else
        {
            FileSystem.MoveFile(file.FullName, newFullName, overwrite.Value);
            return new FileInfo(newFullName);
        }
    }

    /// <summary>
    /// Builds a preview without touching the file system. It never reads overwrite, which matches
    /// UsesForTest.
    /// </summary>
    public override string? Test(FileSystemInfo file, Dictionary<string, object?> parameters, CommandContext context)
    {
        try
        {
            var findString = parameters.TryGetValue(FindStringParameterKey, out var value) ? value as string : null;
            var replaceString = parameters.TryGetValue(ReplaceStringParameterKey, out value) ? value as string : null;
            var ignoreCase = parameters.TryGetValue(IgnoreCaseParameterKey, out value) ? value as bool? : null;

            if (findString is null || replaceString is null || ignoreCase is null)
                throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");
            
            if (string.IsNullOrEmpty(findString))
                return "スキップ (検索する文字列が空です。)";
            
            replaceString = OperationCommandExtensions.SetSpecialStrings(typeof(ReplaceFileNameCommand), replaceString, file, context, false);
            
            var newName = file.Name.Replace(findString, replaceString, ignoreCase.Value, null);
            var parentDirectory = file is DirectoryInfo directory ? directory.Parent : ((FileInfo)file).Directory;
            var newFullName = parentDirectory is null ? newName : Path.Combine(parentDirectory.FullName, newName);
            
            var result = $"置き換える文字列: {replaceString}\n" +
                         $"新しいファイルの名前: {newName}";
            // Unlike Execute, a skip here is added to the preview, so the computed strings are
            // still shown.
            if (newFullName == file.FullName) result += "\nスキップ (ファイルのパスが変わりません。)";
            return result;
        }
        catch (Exception ex)
        {
            // Exceptions for which ForDebug is true are rethrown unchanged, and all others become
            // a failure line in the preview.
            if (ex.ForDebug()) throw;
            return "失敗 (" + ex.Message + ")";
        }
    }

    /// <summary>
    /// These defaults pass Execute's null checks, but Execute still skips on the empty search
    /// string until a real one is set.
    /// </summary>
    public override Dictionary<string, object?> GetDefaultParameterValues() => new()
    {
        [FindStringParameterKey] = string.Empty,
        [ReplaceStringParameterKey] = string.Empty,
        [IgnoreCaseParameterKey] = false,
        [OverwriteParameterKey] = false,
    };

    /// <summary>
    /// All four key switches cover the same keys, and an unknown key throws the debug argument
    /// exception instead of returning a fallback.
    /// </summary>
    public override ParameterType GetParameterType(string key) => key switch
    {
        FindStringParameterKey => ParameterType.String,
        ReplaceStringParameterKey => ParameterType.TemplateString,
        IgnoreCaseParameterKey => ParameterType.Boolean,
        OverwriteParameterKey => ParameterType.Boolean,
        _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。"),
    };

    public override string GetParameterName(string key) => key switch
    {
        FindStringParameterKey => "検索する文字列",
        ReplaceStringParameterKey => "置き換える文字列",
        IgnoreCaseParameterKey => "大文字と小文字を区別しない",
        OverwriteParameterKey => "同じ名前のファイルを上書きする",
        _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。"),
    };

    /// <summary>
    /// Only the replace string has help text. It lists the same placeholders as
    /// TemplateSpecifiersData, plus notes on date formats, wildcards and sequence numbers.
    /// </summary>
    public override string? GetParameterDescription(string key) => key switch
    {
        FindStringParameterKey => null,
        ReplaceStringParameterKey => "次の特殊文字を使用できます。\n" +
                                     "- {fn}: ファイルの名前\n" +
                                     "- {FN}: ファイルの拡張子を除いた名前\n" +
                                     "- {fe}: ファイルの拡張子\n" +
                                     "- {fct}: ファイルの作成日時※1\n" +
                                     "- {fwt}: ファイルの更新日時※1\n" +
                                     "- {pn}: 親フォルダーの名前\n" +
                                     "- {cn}: 子ファイルの名前※2\n" +
                                     "- {CN}: 子ファイルの拡張子を除いた名前※2\n" +
                                     "- {s}: 連続した数値※3\n" +
                                     "- {S}: フォルダーごとの連続した数値※3\n" +
                                     "- {n}: 現在の日時※1\n\n" +
                                     "※1: 次の文字を使って書式を指定できます。\n    " +
                                     "yy、yyyy: 年  M、MM: 月  d、dd: 日  ddd、dddd: 曜日\n    " +
                                     "h、hh: 時間 (12時間制)  H、HH: 時間 (24時間制)  tt: 午前/午後  m、mm: 分  s、ss: 秒\n    " +
                                     "(例) {n:yyyy-MM-dd_HH-mm-ss} (2024-07-26_19-30-00)\n\n" +
                                     "※2: ワイルドカード (*、?) を使って子ファイルの名前を指定できます。\n    " +
                                     "子ファイルが複数存在する場合は最初に見つかったファイルを使います。\n    " +
                                     "(例) {cn:*.jpg}\n\n" +
                                     "※3: 最小桁数、開始の数値、増分量を指定できます。\n    " +
                                     "(例) {s:000;1;1} (001、002、003、...)",
        IgnoreCaseParameterKey => null,
        OverwriteParameterKey => null,
        _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。"),
    };

    /// <summary>
    /// Overwrite is excluded because only the move in Execute uses it.
    /// </summary>
    public override bool UsesForTest(string key) => key switch
    {
        FindStringParameterKey => true,
        ReplaceStringParameterKey => true,
        IgnoreCaseParameterKey => true,
        OverwriteParameterKey => false,
        _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。"),
    };
}
