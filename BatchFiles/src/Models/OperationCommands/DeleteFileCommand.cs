/*
 * Deletes a file, or a folder with its contents, through the Visual Basic FileSystem helpers. The
 * SendToRecycleBin parameter chooses between the recycle bin and permanent deletion, and it
 * defaults to true. Among the parameter metadata, only the type and name lookups are overridden
 * here.
 */
using System.Collections.Generic;
using System.IO;

namespace BatchFiles.Models.OperationCommands;

using Microsoft.VisualBasic.FileIO;
using BatchFiles.OperationCommands;
using MyLibrary;

/// <summary>
/// ファイルを削除する操作コマンドを表します。
/// </summary>
public class DeleteFileCommand : OperationCommand
{
    internal const string SendToRecycleBinParameterKey = "SendToRecycleBin";

    /// <inheritdoc/>
    public override string Name
    {
        get
        {
            return "ファイルを削除する";
        }
    }

    /// <inheritdoc/>
    public override string Description
    {
        get
        {
            return "ファイルを削除します。\nフォルダーの場合はフォルダーとフォルダーの内容を削除します。";
        }
    }

    /// <inheritdoc/>
    public override FileSystemInfo Execute(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context)
    {
        // A missing key or a non-bool value gives null. This is reported as a malformed-parameter
        // debug exception.
        bool? sendToRecycleBin = parameters.TryGetValue(SendToRecycleBinParameterKey, out var sendToRecycleBinValue) ? (sendToRecycleBinValue as bool?) : null;

        if (sendToRecycleBin is null)
        {
            throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");
        }

        // Folders and files need separate FileSystem calls. Both receive the same dialog and
        // recycle options.
        if (file is DirectoryInfo)
        {
            // OnlyErrorDialogs hides progress UI but still lets FileSystem show error dialogs. The
            // flag maps true to SendToRecycleBin and false to DeletePermanently.
            FileSystem.DeleteDirectory(
                    file.FullName,
                    UIOption.OnlyErrorDialogs,
                    sendToRecycleBin.Value ? RecycleOption.SendToRecycleBin : RecycleOption.DeletePermanently);
        }
        else
        {
            FileSystem.DeleteFile(
                    file.FullName,
                    UIOption.OnlyErrorDialogs,
                    sendToRecycleBin.Value ? RecycleOption.SendToRecycleBin : RecycleOption.DeletePermanently);
        }

        return default;
    }

    /// <inheritdoc/>
    public override Dictionary<string, object> GetDefaultParameterValues()
    {
        // Recycling is the default, so a deletion stays recoverable unless the user turns it off.
        return new Dictionary<string, object>{
            { SendToRecycleBinParameterKey, true }
        };
    }

    /// <inheritdoc/>
    public override ParameterType GetParameterType(string key)
    {
        return key switch
        {
            SendToRecycleBinParameterKey => ParameterType.Boolean,

            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }

    /// <inheritdoc/>
    public override string GetParameterName(string key)
    {
        return key switch
        {
            SendToRecycleBinParameterKey => "ファイルをごみ箱に移動する",

            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug($"存在しないパラメーターのキーが指定されました (キー: {key})。")
        };
    }
}
