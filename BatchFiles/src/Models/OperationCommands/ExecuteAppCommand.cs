/*
 * Runs an external program once for each processed item, building its start options from seven
 * stored parameters and from details of that item. Execute reads every parameter and fails if any
 * is missing or has the wrong type. It then expands the argument template against the item, logs
 * the resolved working folder and a second expansion made without the password, starts the
 * process, and can wait for it and check its exit code. Test repeats only the folder and argument
 * resolution, so a preview can be shown without starting anything. GetDefaultParameterValues and
 * the four key switches must list the same seven keys that Execute reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BatchFiles.OperationCommands;
using MyLibrary;

namespace BatchFiles.Models.OperationCommands;

public class ExecuteAppCommand : OperationCommand
{
    /// <summary>
    /// These keys are shared by the parameter dictionary, the defaults and every key switch below.
    /// Renaming one changes which stored value Execute finds.
    /// </summary>
    internal const string WorkDirectoryParameterKey = "WorkDirectory";
    internal const string AppFilePathParameterKey = "AppFilePath";
    internal const string ArgumentsParameterKey = "Arguments";
    internal const string PasswordParameterKey = "Password";
    internal const string CreateNoWindowParameterKey = "CreateNoWindow";
    internal const string WaitForExitParameterKey = "WaitForExit";
    internal const string NotifyErrorParameterKey = "NotifyError";

    /// <summary>
    /// Holds pipe-separated pairs of display text and pattern, in the usual file-dialog filter
    /// form: executables first, then all files.
    /// </summary>
    private const string FileFilterData = "アプリケーション (*.exe)|*.exe|すべてのファイル|*.*";
    /// <summary>
    /// Laid out like the filter, alternating a label and the token it inserts, so each entry adds
    /// two pipe-separated fields. The tokens match those listed in the Arguments description.
    /// </summary>
    private const string TemplateSpecifiersData = "{fn}: ファイルの名前|{fn}" +
                                                  "|{FN}: ファイルの拡張子を除いた名前|{FN}" +
                                                  "|{fe}: ファイルの拡張子|{fe}" +
                                                  "|{fp}: ファイルのパス|{fp}" +
                                                  "|{fct:yyyyMMddHHmmss}: ファイルの作成日時|{fct:yyyyMMddHHmmss}" +
                                                  "|{fwt:yyyyMMddHHmmss}: ファイルの更新日時|{fwt:yyyyMMddHHmmss}" +
                                                  "|{pn}: 親フォルダーの名前|{pn}" +
                                                  "|{pp}: 親フォルダーのパス|{pp}" +
                                                  "|{cn}: 子ファイルの名前|{cn}" +
                                                  "|{CN}: 子ファイルの拡張子を除いた名前|{CN}" +
                                                  "|{s:000;1;1}: 連続した数値|{s:000;1;1}" +
                                                  "|{S:000;1;1}: フォルダーごとの連続した数値|{S:000;1;1}" +
                                                  "|{n:yyyyMMddHHmmss}: 現在の日時|{n:yyyyMMddHHmmss}" +
                                                  "|{p}: パスワード|{p}";

    /// <summary>
    /// Attaches picker metadata to the parameter entries for AppFilePath and Arguments.
    /// </summary>
    public ExecuteAppCommand()
    {
        // The filter goes to AppFilePath and the token list to Arguments. No other parameter gets
        // extra data here.
        GetParameterData(AppFilePathParameterKey)[IParameterDefinitionProvider.FileFilterDataKey] = FileFilterData;
        GetParameterData(ArgumentsParameterKey)[IParameterDefinitionProvider.TemplateSpecifiersDataKey] = TemplateSpecifiersData;
    }

    public override string Name => "アプリケーションを実行する";

    public override string Description => "ファイルの情報を使って外部のアプリケーションを実行します。";

    /// <summary>
    /// Returns null on every path that does not throw, unlike MoveFileCommand, which returns the
    /// moved item.
    /// </summary>
    public override FileSystemInfo Execute(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context)
    {
        // Each value is read with as, so a key that is absent or holds the wrong type yields null.
        // For the booleans, as bool? turns a boxed bool into a nullable and anything else into
        // null.
        var workDirectory = parameters.TryGetValue(WorkDirectoryParameterKey, out var workDirectoryValue) ? workDirectoryValue as string : null;
        var appFilePath = parameters.TryGetValue(AppFilePathParameterKey, out var appFilePathValue) ? appFilePathValue as string : null;
        var arguments = parameters.TryGetValue(ArgumentsParameterKey, out var argumentsValue) ? argumentsValue as string : null;
        var password = parameters.TryGetValue(PasswordParameterKey, out var passwordValue) ? passwordValue as string : null;
        var createNoWindow = parameters.TryGetValue(CreateNoWindowParameterKey, out var createNoWindowValue) ? createNoWindowValue as bool? : null;
        var waitForExit = parameters.TryGetValue(WaitForExitParameterKey, out var waitForExitValue) ? waitForExitValue as bool? : null;
        var notifyError = parameters.TryGetValue(NotifyErrorParameterKey, out var notifyErrorValue) ? notifyErrorValue as bool? : null;

        // All seven keys must be present, including Password and the booleans that a given run may
        // not use. The dictionary from GetDefaultParameterValues passes this check; one that lacks
        // a key fails here before anything starts.
        if (workDirectory is null || appFilePath is null || arguments is null || password is null ||
            createNoWindow is null || waitForExit is null || notifyError is null)
            throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");

        var startInfo = new ProcessStartInfo();
        startInfo.FileName = appFilePath;
        // CreateNoWindow only takes effect when UseShellExecute is false, so the two are set
        // together. With the option off, UseShellExecute keeps its default.
        if (createNoWindow.Value)
        {
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
        }
        // A blank or whitespace value leaves WorkingDirectory unset, so the started program uses
        // the current folder of this process.
        if (!string.IsNullOrWhiteSpace(workDirectory))
        {
            // The stored path is resolved by GetFullPath with the current item, and that absolute
            // path is what gets logged.
            startInfo.WorkingDirectory = workDirectory.GetFullPath(file);
            context.LogWriter.WriteData("中間データ", "作業フォルダーのパス (絶対パス)", startInfo.WorkingDirectory);
        }
        if (!string.IsNullOrWhiteSpace(arguments))
        {
            // The template is expanded twice with the same item and context. This call passes the
            // password and false, and its result goes to the process. The next call passes true
            // and no password and only feeds the log, so the password value is never handed to the
            // logged expansion.
            startInfo.Arguments = OperationCommandExtensions.SetSpecialStrings(typeof(ExecuteAppCommand), arguments, file, context, false, password);
            var maskedArguments = OperationCommandExtensions.SetSpecialStrings(typeof(ExecuteAppCommand), arguments, file, context, true, null);
            context.LogWriter.WriteData("中間データ", "アプリケーションの引数 (処理済み)", maskedArguments);
        }

        // Process.Start returns null when no new process resource is started. Disposing the
        // Process at the end of the method releases only the handle, so a program that is not
        // waited on keeps running.
        using var process = Process.Start(startInfo);
        if (process is null)
            throw new InvalidDataException("アプリケーションが起動しません。");
        else if (waitForExit.Value)
        {
            // WaitForExit has no timeout here, so the command blocks until the program ends.
            process.WaitForExit();
            // The exit code is checked only after waiting, so NotifyError has no effect when
            // WaitForExit is false. For example, a program that ends with code 2 while NotifyError
            // is true throws with 2 in the message; code 0, or NotifyError false, returns
            // normally.
            if (notifyError.Value && (process.ExitCode != 0))
                throw new InvalidOperationException($"アプリケーションが異常終了しました (終了コード: {process.ExitCode})。");
        }

        return null;
    }

    /// <summary>
    /// Reads only WorkDirectory and Arguments, the two keys UsesForTest marks true, and returns
    /// both resolved values as two lines of text instead of starting anything.
    /// </summary>
    public override string Test(FileSystemInfo file, Dictionary<string, object> parameters, CommandContext context)
    {
        try
        {
            var workDirectory = parameters.TryGetValue(WorkDirectoryParameterKey, out var workDirectoryValue) ? workDirectoryValue as string : null;
            var arguments = parameters.TryGetValue(ArgumentsParameterKey, out var argumentsValue) ? argumentsValue as string : null;
            if (workDirectory is null || arguments is null)
                throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正なパラメーターが見つかりました。");

            // A blank value is shown as an empty string rather than resolved.
            workDirectory = string.IsNullOrWhiteSpace(workDirectory) ? string.Empty : workDirectory.GetFullPath(file);
            // Uses the same flag and null password as the logged copy in Execute, so the preview
            // matches that logged expansion.
            arguments = string.IsNullOrWhiteSpace(arguments) ? string.Empty : OperationCommandExtensions.SetSpecialStrings(typeof(ExecuteAppCommand), arguments, file, context, true, null);
            return $"作業フォルダーのパス: {workDirectory}\n" +
                   $"アプリケーションの引数: {arguments}";
        }
        catch (Exception ex)
        {
            // Exceptions for which ForDebug returns true propagate. Every other failure becomes a
            // result string that carries the exception message.
            if (ex.ForDebug()) throw;
            else return $"失敗 ({ex.Message})";
        }
    }

    /// <summary>
    /// Password defaults to the output of Encrypt on an empty string, not to the empty string
    /// itself. The booleans default to waiting and reporting errors, with the window shown.
    /// </summary>
    public override Dictionary<string, object> GetDefaultParameterValues()
    {
        return new Dictionary<string, object>
        {
            [WorkDirectoryParameterKey] = string.Empty,
            [AppFilePathParameterKey] = string.Empty,
            [ArgumentsParameterKey] = string.Empty,
            [PasswordParameterKey] = CipherProvider.Default.Encrypt(string.Empty),
            [CreateNoWindowParameterKey] = false,
            [WaitForExitParameterKey] = true,
            [NotifyErrorParameterKey] = true,
        };
    }

    /// <summary>
    /// This switch and the three below map the same seven keys and throw for any other key. A new
    /// parameter needs an arm in all four, plus a default value.
    /// </summary>
    public override ParameterType GetParameterType(string key)
    {
        return key switch
        {
            WorkDirectoryParameterKey => ParameterType.DirectoryPath,
            AppFilePathParameterKey => ParameterType.FilePath,
            ArgumentsParameterKey => ParameterType.TemplateString,
            PasswordParameterKey => ParameterType.Password,
            CreateNoWindowParameterKey => ParameterType.Boolean,
            WaitForExitParameterKey => ParameterType.Boolean,
            NotifyErrorParameterKey => ParameterType.Boolean,
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug("存在しないパラメーターのキーが指定されました" +
                                                                           $" (キー: {key})。"),
        };
    }

    public override string GetParameterName(string key)
    {
        return key switch
        {
            WorkDirectoryParameterKey => "作業フォルダーのパス",
            AppFilePathParameterKey => "アプリケーションのパス",
            ArgumentsParameterKey => "アプリケーションの引数",
            PasswordParameterKey => "パスワード",
            CreateNoWindowParameterKey => "ウィンドウを表示しない",
            WaitForExitParameterKey => "アプリケーションの終了を待つ",
            NotifyErrorParameterKey => "異常終了を知らせる",
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug("存在しないパラメーターのキーが指定されました" +
                                                                           $" (キー: {key})。"),
        };
    }

    public override string GetParameterDescription(string key)
    {
        return key switch
        {
            WorkDirectoryParameterKey => "絶対パス、相対パスを指定できます。" +
                                         "相対パスはファイルの場所が基準になります。",
            AppFilePathParameterKey => null,
            ArgumentsParameterKey => "次の特殊文字を使用できます。\n" +
                                     "- {fn}: ファイルの名前\n" +
                                     "- {FN}: ファイルの拡張子を除いた名前\n" +
                                     "- {fe}: ファイルの拡張子\n" +
                                     "- {fp}: ファイルのパス\n" +
                                     "- {fct}: ファイルの作成日時※1\n" +
                                     "- {fwt}: ファイルの更新日時※1\n" +
                                     "- {pn}: 親フォルダーの名前\n" +
                                     "- {pp}: 親フォルダーのパス\n" +
                                     "- {cn}: 子ファイルの名前※2\n" +
                                     "- {CN}: 子ファイルの拡張子を除いた名前※2\n" +
                                     "- {s}: 連続した数値※3\n" +
                                     "- {S}: フォルダーごとの連続した数値※3\n" +
                                     "- {n}: 現在の日時※1\n" +
                                     "- {p}: パスワード" +
                                     "\n\n" +
                                     "※1: 次の文字を使って書式を指定できます。\n" +
                                     "    yy、yyyy: 年  M、MM: 月  d、dd: 日  ddd、dddd: 曜日\n" +
                                     "    h、hh: 時間 (12時間制)  H、HH: 時間 (24時間制)  tt: 午前/午後  m、mm: 分  s、ss: 秒\n" +
                                     "    (例) {n:yyyy-MM-dd_HH-mm-ss} (2024-07-26_19-30-00)\n" +
                                     "\n" +
                                     "※2: ワイルドカード (*、?) を使って子ファイルの名前を指定できます。\n" +
                                     "    子ファイルが複数存在する場合は最初に見つかったファイルを使います。\n" +
                                     "    (例) {cn:*.jpg}\n" +
                                     "\n" +
                                     "※3: 最小桁数、開始の数値、増分量を指定できます。\n" +
                                     "    (例) {s:000;1;1} (001、002、003、...)",
            PasswordParameterKey => "引数で使います。",
            CreateNoWindowParameterKey => "コンソールアプリケーションの場合にコンソールウィンドウを表示しません。",
            WaitForExitParameterKey => null,
            NotifyErrorParameterKey => "アプリケーションが異常終了した場合に処理を続けるかどうかを確認します。\n" +
                                       "アプリケーションの終了を待たない場合は無視します。",
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug("存在しないパラメーターのキーが指定されました" +
                                                                           $" (キー: {key})。"),
        };
    }

    /// <summary>
    /// Must agree with Test: only the keys marked true are read there.
    /// </summary>
    public override bool UsesForTest(string key)
    {
        return key switch
        {
            WorkDirectoryParameterKey => true,
            AppFilePathParameterKey => false,
            ArgumentsParameterKey => true,
            PasswordParameterKey => false,
            CreateNoWindowParameterKey => false,
            WaitForExitParameterKey => false,
            NotifyErrorParameterKey => false,
            _ => throw ExceptionExtensions.CreateArgumentExceptionForDebug("存在しないパラメーターのキーが指定されました" +
                                                                           $" (キー: {key})。"),
        };
    }
}
