/*
 * Moves the processed file or folder into a target folder given by DirectoryPath, keeping its
 * name. Execute resolves the folder against the item, builds the new path from the item's name and
 * logs both. If the path would not change it skips; otherwise it moves the item with the
 * VisualBasic FileSystem helpers and returns a FileSystemInfo for the new location. Test performs
 * the same resolution and reports the paths and any skip without moving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BatchFiles.OperationCommands;
using Microsoft.VisualBasic.FileIO;
using MyLibrary;

namespace BatchFiles.Models.OperationCommands;

public class MoveFileCommand : OperationCommand
{
    internal const string DirectoryPathParameterKey = "DirectoryPath";
    internal const string OverwriteParameterKey = "Overwrite";

    public override string Name => "ファイルを移動する";

    public override string Description => "ファイルを指定したフォルダーに移動します。\n" +
                                          "移動先のフォルダーが存在しない場合は作成します。";

    public override FileSystemInfo Execute(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context)
    {
        var directoryPath = parameters.TryGetValue(DirectoryPathParameterKey, out var directoryPathValue) ? directoryPathValue as string : null;
        var overwrite = parameters.TryGetValue(OverwriteParameterKey, out var overwriteValue) ? overwriteValue as bool? : null;

        if ((directoryPath is null) || (overwrite is null))
            throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");

        // A blank target is rejected before any path is built, so the empty default fails until a
        // folder is set.
        if (string.IsNullOrWhiteSpace(directoryPath))
            throw new InvalidOperationException("移動先のフォルダーのパスが指定されていません。");

        directoryPath = directoryPath.GetFullPath(file);
        // For example, a target that resolves to C:\out and an item named a.txt give C:\out\a.txt.
        var newPath = Path.Combine(directoryPath, file.Name);
        context.LogWriter.WriteData("中間データ", "移動先のフォルダーのパス (絶対パス)", directoryPath);
        context.LogWriter.WriteData("中間データ", "移動先のファイルのパス", newPath);
        // Uses plain string equality, which is exact and case-sensitive. When the paths are equal
        // nothing is moved and null is returned.
        if (newPath == file.FullName)
        {
            context.LogWriter.Skip("ファイルのパスが変わりません。");
            return null;
        }

        // Directories and files use different helpers. The returned object is built from newPath,
        // so the caller receives the item at its new location.
        if (file is DirectoryInfo)
        {
            // With overwrite false, an existing target makes the helper throw; with true,
            // MoveDirectory merges into an existing folder.
            FileSystem.MoveDirectory(file.FullName, newPath, overwrite.Value);
            return new DirectoryInfo(newPath);
        }
        else
        {
            FileSystem.MoveFile(file.FullName, newPath, overwrite.Value);
            return new FileInfo(newPath);
        }
    }

    public override string Test(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context)
    {
        try
        {
            var directoryPath = parameters.TryGetValue(DirectoryPathParameterKey, out var directoryPathValue) ? directoryPathValue as string : null;
            if (directoryPath is null)
                throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");

            if (string.IsNullOrWhiteSpace(directoryPath))
                throw new InvalidOperationException("移動先のフォルダーのパスが指定されていません。");

            directoryPath = directoryPath.GetFullPath(file);
            var newPath = Path.Combine(directoryPath, file.Name);
            var result = $"移動先のフォルダーのパス: {directoryPath}\n" +
                         $"移動先のファイルのパス: {newPath}";
            // Unlike in Execute, a skip is appended after the paths instead of replacing them.
            if (newPath == file.FullName)
                result += "\nスキップ (ファイルのパスが変わりません。)";
            return result;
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
        return new Dictionary<string, object>()
        {
            [DirectoryPathParameterKey] = string.Empty,
            [OverwriteParameterKey] = false,
        };
    }

    public override ParameterType GetParameterType(string key)
    {
        return key switch
        {
            DirectoryPathParameterKey => ParameterType.DirectoryPath,
            OverwriteParameterKey => ParameterType.Boolean,
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug("存在しないパラメーターのキーが指定されました" +
                                                                           $" (キー: {key})。"),
        };
    }

    public override string GetParameterName(string key)
    {
        return key switch
        {
            DirectoryPathParameterKey => "移動先のフォルダーのパス",
            OverwriteParameterKey => "同じ名前のファイルを上書きする",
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
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug("存在しないパラメーターのキーが指定されました" +
                                                                           $" (キー: {key})。"),
        };
    }

    /// <summary>
    /// Only DirectoryPath is read by Test; Overwrite affects only the move itself.
    /// </summary>
    public override bool UsesForTest(string key)
    {
        return key switch
        {
            DirectoryPathParameterKey => true,
            OverwriteParameterKey => false,
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug("存在しないパラメーターのキーが指定されました" +
                                                                           $" (キー: {key})。"),
        };
    }
}
