/*
 * Copies a file or folder into a destination folder under its own name, with an overwrite flag.
 * Execute and Test read the same DirectoryPath parameter and reject a null or blank path. Both
 * resolve the path through GetFullPath with the file and combine it with the file name. Execute
 * then copies with the Visual Basic FileSystem helpers, while Test only returns a text preview.
 * The remaining overrides describe the two parameters, DirectoryPath and Overwrite, to Operation.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BatchFiles.Models.OperationCommands;

using Microsoft.VisualBasic.FileIO;
using BatchFiles.OperationCommands;
using MyLibrary;

/// <summary>
/// ファイルをコピーする操作コマンドを表します。
/// </summary>
public class CopyFileCommand : OperationCommand
{
    internal const string DirectoryPathParameterKey = "DirectoryPath";
    internal const string OverwriteParameterKey = "Overwrite";

    /// <inheritdoc/>
    public override string Name
    {
        get
        {
            return "ファイルをコピーする";
        }
    }

    /// <inheritdoc/>
    public override string Description
    {
        get
        {
            return "ファイルを指定したフォルダーにコピーします。\nコピー先のフォルダーが存在しない場合は作成します。";
        }
    }

    /// <inheritdoc/>
    public override FileSystemInfo Execute(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context)
    {
        // A missing key and a value of another type both yield null here, because `as` does not
        // throw on a type mismatch. The same holds for the `as bool?` read of Overwrite below.
        string directoryPath = parameters.TryGetValue(DirectoryPathParameterKey, out var directoryPathValue) ? directoryPathValue as string : null;

        bool? overwrite = parameters.TryGetValue(OverwriteParameterKey, out var overwriteValue) ? (overwriteValue as bool?) : null;

        // Null means the parameter dictionary is malformed, which is reported as a debug argument
        // exception. A blank path is a user input problem and gets an InvalidOperationException
        // with a readable message.
        if (directoryPath == null || overwrite is null)
        {
            throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");
        }

        // Validation という用語がなじまないので throw で処理します。
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            throw new InvalidOperationException("コピー先のフォルダーのパスが指定されていません。");
        }

        directoryPath = directoryPath.GetFullPath(file);

        // For a resolved folder C:\out and a file a.txt, the destination is C:\out\a.txt.
        string copyDestinationPath = Path.Combine(directoryPath, file.Name);

        context.LogWriter.WriteData("中間データ", "コピー先のフォルダーのパス (絶対パス)", directoryPath);

        context.LogWriter.WriteData("中間データ", "コピー先のファイルのパス", copyDestinationPath);

        // The comparison is ordinal and case-sensitive. A copy onto its own path is logged as a
        // skip and never reaches FileSystem.
        if (copyDestinationPath == file.FullName)
        {
            context.LogWriter.Skip("ファイルのパスが変わりません。");
            return default;
        }

        // Folders need CopyDirectory, which copies their contents. With overwrite false, an
        // existing item at the destination makes the FileSystem call fail.
        if (file is DirectoryInfo)
        {
            FileSystem.CopyDirectory(file.FullName, copyDestinationPath, overwrite.Value);
        }
        else
        {
            FileSystem.CopyFile(file.FullName, copyDestinationPath, overwrite.Value);
        }

        return default;
    }

    /// <inheritdoc/>
    public override string Test(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context)
    {
        // Test mirrors Execute's path handling without touching the disk and reports problems as
        // text. Exceptions that ForDebug flags are rethrown; all others become a 失敗 line.
        // Overwrite is not read, and UsesForTest marks it false.
        try
        {
            string directoryPath = parameters.TryGetValue(DirectoryPathParameterKey, out var directoryPathValue) ? directoryPathValue as string : null;

            if (directoryPath == null)
            {
                throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");
            }

            // Validation という用語がなじまないので throw で処理します。
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new InvalidOperationException("コピー先のフォルダーのパスが指定されていません。");
            }

            directoryPath = directoryPath.GetFullPath(file);

            string copyDestinationPath = Path.Combine(directoryPath, file.Name);

            string result = $"コピー先のフォルダーのパス: {directoryPath}\n"
                + $"コピー先のファイルのパス: {copyDestinationPath}";

            // This is the same self-copy check as in Execute, but it appends a skip note instead
            // of returning early.
            if (copyDestinationPath == file.FullName)
            {
                result += "\nスキップ (ファイルのパスが変わりません。)";
            }

            return result;
        }
        catch (Exception ex)
        {
            if (ex.ForDebug())
            {
                throw;
            }

            return $"失敗 ({ex.Message})";
        }
    }
    
    /// <inheritdoc/>
    public override Dictionary<string, object> GetDefaultParameterValues()
    {
        // The empty default path makes Execute and Test fail with the missing-path message until
        // the user sets one.
        return new Dictionary<string, object>{
            { DirectoryPathParameterKey, string.Empty },
            { OverwriteParameterKey, false }
        };
    }

    /// <inheritdoc/>
    public override ParameterType GetParameterType(string key)
    {
        // Each metadata switch knows only DirectoryPath and Overwrite, and any other key throws.
        return key switch
        {
            DirectoryPathParameterKey => ParameterType.DirectoryPath,

            OverwriteParameterKey => ParameterType.Boolean,

            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }

    /// <inheritdoc/>
    public override string GetParameterName(string key)
    {
        return key switch
        {
            DirectoryPathParameterKey => "コピー先のフォルダーのパス",

            OverwriteParameterKey => "同じ名前のファイルを上書きする",

            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }

    /// <inheritdoc/>
    public override string GetParameterDescription(string key)
    {
        // Overwrite has no description text, so null is returned for it.
        return key switch
        {
            DirectoryPathParameterKey => "絶対パス、相対パスを指定できます。相対パスはファイルの場所が基準になります。",

            OverwriteParameterKey => null,

            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }

    /// <inheritdoc/>
    public override bool UsesForTest(string key)
    {
        return key switch
        {
            DirectoryPathParameterKey => true,

            OverwriteParameterKey => false,

            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }
}
