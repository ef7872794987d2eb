/*
 * Extracts a ZIP archive into a folder given by DirectoryPath, resolved against the processed
 * item. Execute checks the parameters and rejects a blank target. It then extracts only when the
 * item is a file whose extension matches the ZIP list, ignoring case; any other item is logged as
 * skipped. Test makes the same checks in the same order and returns the resolved path or a skip
 * message instead of extracting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BatchFiles.OperationCommands;
using MyLibrary;

namespace BatchFiles.Models.OperationCommands;

public class ExpandArchiveCommand : OperationCommand
{
    internal const string DirectoryPathParameterKey = "DirectoryPath";
    internal const string OverwriteParameterKey = "Overwrite";
    internal const string PasswordParameterKey = "Password";

    /// <summary>
    /// Entries include the leading dot, because FileInfo.Extension returns the extension with it.
    /// </summary>
    private static readonly string[] ZipFileExtensions = [".zip"];

    public override string Name => "圧縮ファイルを展開する";

    public override string Description => "圧縮ファイルに含まれるすべてのファイルを指定したフォルダーに展開します。\n" +
                                          "ZIP 形式の圧縮ファイルに対応しています。それ以外のファイルは無視します。";

    public override FileSystemInfo Execute(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context)
    {
        var directoryPath = parameters.TryGetValue(DirectoryPathParameterKey, out var directoryPathValue) ? directoryPathValue as string : null;
        var overwrite = parameters.TryGetValue(OverwriteParameterKey, out var overwriteValue) ? overwriteValue as bool? : null;
        var password = parameters.TryGetValue(PasswordParameterKey, out var passwordValue) ? passwordValue as string : null;

        if ((directoryPath is null) || (overwrite is null) || (password is null))
            throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");

        // This check runs before the extension test, so a blank target fails the command even for
        // an item that would otherwise be skipped.
        if (string.IsNullOrWhiteSpace(directoryPath))
            throw new InvalidOperationException("展開先のフォルダーのパスが指定されていません。");

        // Directories, and any file whose last extension is not in the list, are skipped. For
        // example, "photos.ZIP" matches, while "backup.zip.bak" yields ".bak" and is skipped.
        if ((file is FileInfo) && CheckExtension(((FileInfo)file).Extension, ZipFileExtensions))
        {
            // Resolution happens only for archives, so skipped items never reach GetFullPath.
            directoryPath = directoryPath.GetFullPath(file);
            context.LogWriter.WriteData("中間データ", "展開先のフォルダーのパス (絶対パス)", directoryPath);
            // With overwrite false, an existing file of the same name in the target makes
            // ExtractToDirectory throw. A target folder that does not exist is created.
            ZipFile.ExtractToDirectory(file.FullName, directoryPath, overwrite.Value);
            return null;
        }
        else
        {
            context.LogWriter.Skip("ZIP 形式の圧縮ファイルではありません。");
            return null;
        }
    }

    /// <summary>
    /// Compares case-insensitively against each entry. An empty group returns false, and a file
    /// with no dot has an extension of "", which matches nothing in the list.
    /// </summary>
    private static bool CheckExtension(string extension, string[] extensionGroup)
    {
        return extensionGroup.Any(groupItem => string.Compare(groupItem, extension, true) == 0);
    }

    public override string Test(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context)
    {
        try
        {
            var directoryPath = parameters.TryGetValue(DirectoryPathParameterKey, out var directoryPathValue) ? directoryPathValue as string : null;
            if (directoryPath is null)
                throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");

            if (string.IsNullOrWhiteSpace(directoryPath))
                throw new InvalidOperationException("展開先のフォルダーのパスが指定されていません。");

            // Uses the same test as Execute, so the preview reports a skip for the same items
            // Execute would skip.
            if ((file is FileInfo) && CheckExtension(((FileInfo)file).Extension, ZipFileExtensions))
            {
                directoryPath = directoryPath.GetFullPath(file);
                return "展開先のフォルダーのパス: " + directoryPath;
            }
            else
            {
                return "スキップ (ZIP 形式の圧縮ファイルではありません。)";
            }
        }
        catch (Exception ex)
        {
            // Exceptions for which ForDebug returns true propagate; any other failure is returned
            // as text carrying its message.
            if (ex.ForDebug()) throw;
            else return $"失敗 ({ex.Message})";
        }
    }

    public override Dictionary<string, object> GetDefaultParameterValues()
    {
        // The defaults satisfy the presence checks in Execute, but the empty DirectoryPath still
        // fails the blank-path check until it is set.
        return new Dictionary<string, object>()
        {
            [DirectoryPathParameterKey] = string.Empty,
            [OverwriteParameterKey] = false,
            [PasswordParameterKey] = CipherProvider.Default.Encrypt(string.Empty),
        };
    }

    public override ParameterType GetParameterType(string key)
    {
        return key switch
        {
            DirectoryPathParameterKey => ParameterType.DirectoryPath,
            OverwriteParameterKey => ParameterType.Boolean,
            PasswordParameterKey => ParameterType.Password,
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug("存在しないパラメーターのキーが指定されました" +
                                                                           $" (キー: {key})。"),
        };
    }

    public override string GetParameterName(string key)
    {
        return key switch
        {
            DirectoryPathParameterKey => "展開先のフォルダーのパス",
            OverwriteParameterKey => "同じ名前のファイルを上書きする",
            PasswordParameterKey => "パスワード",
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug("存在しないパラメーターのキーが指定されました" +
                                                                           $" (キー: {key})。"),
        };
    }

    public override string GetParameterDescription(string key)
    {
        return key switch
        {
            DirectoryPathParameterKey => "絶対パス、相対パスを指定できます。" +
                                         "相対パスはファイルの場所が基準になります。",
            OverwriteParameterKey => null,
            PasswordParameterKey => "使いません。",
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug("存在しないパラメーターのキーが指定されました" +
                                                                           $" (キー: {key})。"),
        };
    }

    /// <summary>
    /// Only DirectoryPath feeds Test; Overwrite matters only during extraction.
    /// </summary>
    public override bool UsesForTest(string key)
    {
        return key switch
        {
            DirectoryPathParameterKey => true,
            OverwriteParameterKey => false,
            PasswordParameterKey => false,
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug("存在しないパラメーターのキーが指定されました" +
                                                                           $" (キー: {key})。"),
        };
    }
}
