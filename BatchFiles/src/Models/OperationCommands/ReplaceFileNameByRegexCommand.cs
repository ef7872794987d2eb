/*
 * Renames a file or folder by running a regular expression over its name and moving it to the
 * result inside the same parent folder. Before use, the replacement text has its placeholders
 * expanded by OperationCommandExtensions.SetSpecialStrings, which doubles "$" in substituted
 * values so that only the user's own "$1"-style references act as group references. Execute moves
 * the item on disk, while Test does the same computation without moving anything and returns a
 * description. The remaining overrides describe the three parameters (find pattern, replacement
 * template, overwrite flag) by key.
 */
using BatchFiles.OperationCommands;
using Microsoft.VisualBasic.FileIO;
using MyLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace BatchFiles.Models.OperationCommands;

public class ReplaceFileNameByRegexCommand : OperationCommand
{
    internal const string FindStringParameterKey = "FindString";
    internal const string ReplaceStringParameterKey = "ReplaceString";
    internal const string OverwriteParameterKey = "Overwrite";

    /// <summary>
    /// These are the specifiers offered for the replacement parameter, joined by "|". They leave
    /// out fp, pp and p, which SetSpecialStrings replaces only for ExecuteAppCommand.
    /// </summary>
    private const string TemplateSpecifiersData =
        "{fn}: ファイルの名前|{fn}|" +
        "{FN}: ファイルの拡張子を除いた名前|{FN}|" +
        "{fe}: ファイルの拡張子|{fe}|" +
        "{fct:yyyyMMddHHmmss}: ファイルの作成日時|{fct:yyyyMMddHHmmss}|" +
        "{fwt:yyyyMMddHHmmss}: ファイルの更新日時|{fwt:yyyyMMddHHmmss}|" +
        "{pn}: 親フォルダーの名前|{pn}|" +
        "{cn}: 子ファイルの名前|{cn}|" +
        "{CN}: 子ファイルの拡張子を除いた名前|{CN}|" +
        "{s:000;1;1}: 連続した数値|{s:000;1;1}|" +
        "{S:000;1;1}: フォルダーごとの連続した数値|{S:000;1;1}|" +
        "{n:yyyyMMddHHmmss}: 現在の日時|{n:yyyyMMddHHmmss}";

    /// <summary>
    /// Attaches the specifier list to the ReplaceString parameter's data under
    /// TemplateSpecifiersDataKey.
    /// </summary>
    public ReplaceFileNameByRegexCommand()
    {
        var data = GetParameterData(ReplaceStringParameterKey);

        data[IParameterDefinitionProvider.TemplateSpecifiersDataKey] = TemplateSpecifiersData;
    }

    public override string Name => "正規表現を使ってファイルの名前を置き換える";

    /// <summary>
    /// A missing parameter or one of the wrong type becomes null through "as" and throws. An empty
    /// find string logs a skip and returns null. Otherwise the method returns a new FileInfo or
    /// DirectoryInfo for the renamed item.
    /// </summary>
    public override FileSystemInfo? Execute(FileSystemInfo file, Dictionary<string, object?> parameters, CommandContext context)
    {
        var findString = parameters.TryGetValue(FindStringParameterKey, out var findStringValue) ? findStringValue as string : null;
        var replaceString = parameters.TryGetValue(ReplaceStringParameterKey, out var replaceStringValue) ? replaceStringValue as string : null;
        var overwrite = parameters.TryGetValue(OverwriteParameterKey, out var overwriteValue) ? overwriteValue as bool? : null;

        if (findString is null || replaceString is null || overwrite is null)
        {
            throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");
        }

        if (string.IsNullOrEmpty(findString))
        {
            context.LogWriter.Skip("検索する文字列が空です。");
            return default;
        }

        replaceString = OperationCommandExtensions.SetSpecialStrings(typeof(ReplaceFileNameByRegexCommand), replaceString, file, context)!;

        // Only the name is matched, and every match is replaced. For example, find "(\d+)" with
        // replacement "img_$1" turns "12.jpg" into "img_12.jpg". An invalid pattern throws
        // ArgumentException.
        var newFileName = Regex.Replace(file.Name, findString, replaceString);

        var parentDirectory = file switch
        {
            DirectoryInfo d => d.Parent,
            var f => ((FileInfo)f).Directory
        };

        // When there is no parent folder, the new name is used on its own as a relative path.
        var newFilePath = parentDirectory is null ? newFileName : Path.Combine(parentDirectory.FullName, newFileName);

        context.LogWriter.WriteData("中間データ", "置き換える文字列 (処理済み)", replaceString);
        context.LogWriter.WriteData("中間データ", "新しいファイルの名前", newFileName);

        // The == comparison is ordinal and case-sensitive, so a change only in letter case is not
        // skipped.
        if (newFilePath == file.FullName)
        {
            context.LogWriter.Skip("ファイルのパスが変わりません。");
            return default;
        }

        // When overwrite is false and the target already exists, the move throws.
        if (file is DirectoryInfo)
        {
            FileSystem.MoveDirectory(file.FullName, newFilePath, overwrite.Value);
            return new DirectoryInfo(newFilePath);
        }
        else
        {
            FileSystem.MoveFile(file.FullName, newFilePath, overwrite.Value);
            return new FileInfo(newFilePath);
        }
    }

    /// <summary>
    /// Mirrors Execute up to computing the new path but never reads Overwrite and never moves
    /// anything. Its output can differ from a later Execute because "{n}" reads the clock and
    /// "{cn}" reads the folder's contents at call time. Exceptions for which ForDebug() is true are
    /// rethrown, and all others become a failure message.
    /// </summary>
    public override string Test(FileSystemInfo file, Dictionary<string, object?> parameters, CommandContext context)
    {
        try
        {
            var findString = parameters.TryGetValue(FindStringParameterKey, out var findStringValue) ? findStringValue as string : null;
            var replaceString = parameters.TryGetValue(ReplaceStringParameterKey, out var replaceStringValue) ? replaceStringValue as string : null;

            if (findString is null || replaceString is null)
            {
                throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");
            }

            if (string.IsNullOrEmpty(findString))
            {
                return "スキップ (検索する文字列が空です。)";
            }

            replaceString = OperationCommandExtensions.SetSpecialStrings(typeof(ReplaceFileNameByRegexCommand), replaceString, file, context)!;

            var newFileName = Regex.Replace(file.Name, findString, replaceString);

            var parentDirectory = file switch
            {
                DirectoryInfo d => d.Parent,
                var f => ((FileInfo)f).Directory
            };

            var newFilePath = parentDirectory is null ? newFileName : Path.Combine(parentDirectory.FullName, newFileName);

            var message = $"置き換える文字列: {replaceString}\n" +
                          $"新しいファイルの名前: {newFileName}";

            if (newFilePath == file.FullName)
            {
                message += "\nスキップ (ファイルのパスが変わりません。)";
            }

            return message;
        }
        catch (Exception ex)
        {
            if (ex.ForDebug()) throw;

            return $"失敗 ({ex.Message})";
        }
    }

    /// <summary>
    /// The find string starts empty, so Execute skips until the user sets one.
    /// </summary>
    public override Dictionary<string, object?> GetDefaultParameterValues()
    {
        return new Dictionary<string, object?>
        {
            [FindStringParameterKey] = string.Empty,
            [ReplaceStringParameterKey] = string.Empty,
            [OverwriteParameterKey] = false
        };
    }

    /// <summary>
    /// TemplateString marks the replacement as a template that accepts the specifiers. An unknown
    /// key throws.
    /// </summary>
    public override ParameterType GetParameterType(string key)
    {
        return key switch
        {
            FindStringParameterKey => ParameterType.String,
            ReplaceStringParameterKey => ParameterType.TemplateString,
            OverwriteParameterKey => ParameterType.Boolean,
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }

    public override string GetParameterName(string key)
    {
        return key switch
        {
            FindStringParameterKey => "検索する文字列",
            ReplaceStringParameterKey => "置き換える文字列",
            OverwriteParameterKey => "同じ名前のファイルを上書きする",
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }

    /// <summary>
    /// The description lists the same specifiers as TemplateSpecifiersData and explains their
    /// format, wildcard and sequence options.
    /// </summary>
    public override string? GetParameterDescription(string key)
    {
        return key switch
        {
            FindStringParameterKey => null,
            ReplaceStringParameterKey => """
                次の特殊文字を使用できます。
                - {fn}: ファイルの名前
                - {FN}: ファイルの拡張子を除いた名前
                - {fe}: ファイルの拡張子
                - {fct}: ファイルの作成日時※1
                - {fwt}: ファイルの更新日時※1
                - {pn}: 親フォルダーの名前
                - {cn}: 子ファイルの名前※2
                - {CN}: 子ファイルの拡張子を除いた名前※2
                - {s}: 連続した数値※3
                - {S}: フォルダーごとの連続した数値※3
                - {n}: 現在の日時※1

                ※1: 次の文字を使って書式を指定できます。
                    yy、yyyy: 年  M、MM: 月  d、dd: 日  ddd、dddd: 曜日
                    h、hh: 時間 (12時間制)  H、HH: 時間 (24時間制)  tt: 午前/午後  m、mm: 分  s、ss: 秒
                    (例) {n:yyyy-MM-dd_HH-mm-ss} (2024-07-26_19-30-00)

                ※2: ワイルドカード (*、?) を使って子ファイルの名前を指定できます。
                    子ファイルが複数存在する場合は最初に見つかったファイルを使います。
                    (例) {cn:*.jpg}

                ※3: 最小桁数、開始の数値、増分量を指定できます。
                    (例) {s:000;1;1} (001、002、003、...)
                """,
            OverwriteParameterKey => null,
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }

    /// <summary>
    /// Overwrite is reported as unused by Test, which matches Test never reading it.
    /// </summary>
    public override bool UsesForTest(string key)
    {
        return key switch
        {
            FindStringParameterKey => true,
            ReplaceStringParameterKey => true,
            OverwriteParameterKey => false,
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }
}
