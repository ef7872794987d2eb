/*
 * Creates a folder at a path given by the DirectoryPath parameter, resolved through GetFullPath
 * with the current file. Execute validates the path, logs the resolved path and creates the folder
 * unless it already exists. Test performs the same validation and resolution and returns the
 * resolved path as text. The file itself is never modified; it is used only as the argument to
 * GetFullPath.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BatchFiles.Models.OperationCommands;

using Microsoft.VisualBasic.FileIO;
using BatchFiles.OperationCommands;
using MyLibrary;

/// <summary>
/// フォルダーを作成する操作コマンドを表します。
/// </summary>
public class CreateDirectoryCommand : OperationCommand
{
    internal const string DirectoryPathParameterKey = "DirectoryPath";

    /// <inheritdoc/>
    public override string Name
    {
        get
        {
            return "フォルダーを作成する";
        }
    }

    /// <inheritdoc/>
    public override FileSystemInfo Execute(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context)
    {
        // A missing key or a non-string value becomes null. This is treated as malformed
        // parameters rather than as a user error.
        string directoryPath = parameters.TryGetValue(DirectoryPathParameterKey, out var directoryPathValue) ? directoryPathValue as string : null;

        if (directoryPath == null)
        {
            throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");
        }

        // Validation という用語がなじまないので throw で処理します。
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            throw new InvalidOperationException("フォルダーのパスが指定されていません。");
        }

        // The blank check comes first, so GetFullPath never receives an empty or whitespace path.
        directoryPath = directoryPath.GetFullPath(file);

        context.LogWriter.WriteData("中間データ", "フォルダーのパス (絶対パス)", directoryPath);

        // An existing folder is logged as a skip. When the operation runs over many files that
        // resolve to the same folder, the first run creates it and the later ones skip.
        if (Directory.Exists(directoryPath))
        {
            context.LogWriter.Skip("既にフォルダーが存在します。");
            return default;
        }

        // FileSystem.CreateDirectory also creates any missing parent folders on the way.
        FileSystem.CreateDirectory(directoryPath);

        return default;
    }

    /// <inheritdoc/>
    public override string Test(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context)
    {
        // Unlike Execute, Test does not check whether the folder exists, so the preview never
        // reports a skip.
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
                throw new InvalidOperationException("フォルダーのパスが指定されていません。");
            }

            directoryPath = directoryPath.GetFullPath(file);

            return $"フォルダーのパス: {directoryPath}";
        }
        catch (Exception ex)
        {
            // Exceptions that ForDebug flags are program errors and propagate. All others become a
            // 失敗 line in the preview text.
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
        // The empty default makes both Execute and Test fail with the missing-path message until a
        // path is entered.
        return new Dictionary<string, object>{
            { DirectoryPathParameterKey, string.Empty }
        };
    }

    /// <inheritdoc/>
    public override ParameterType GetParameterType(string key)
    {
        return key switch
        {
            DirectoryPathParameterKey => ParameterType.DirectoryPath,

            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }

    /// <inheritdoc/>
    public override string GetParameterName(string key)
    {
        return key switch
        {
            DirectoryPathParameterKey => "フォルダーのパス",

            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }

    /// <inheritdoc/>
    public override string GetParameterDescription(string key)
    {
        return key switch
        {
            DirectoryPathParameterKey => "絶対パス、相対パスを指定できます。相対パスはファイルの場所が基準になります。",

            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }

    /// <inheritdoc/>
    public override bool UsesForTest(string key)
    {
        // The single parameter decides the previewed path, so it is marked for use in the test.
        return key switch
        {
            DirectoryPathParameterKey => true,

            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }
}
