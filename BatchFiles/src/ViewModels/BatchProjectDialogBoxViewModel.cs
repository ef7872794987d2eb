/*
 * Backs the batch project edit dialog. It holds the project being edited, its operations and a
 * list of test files. While the test tab is shown, it reruns the current operation's Test on every
 * test file whenever the operation, its test parameters or the file list change. Every trigger
 * goes through RequestUpdateTestResult, which starts UpdateTestResultAsync on the thread pool;
 * that method allows one run at a time and replays one queued request when it ends. The path
 * commands ask the view, through the messenger, for a single folder or file and store it in the
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BatchFiles.Models;
using BatchFiles.OperationCommands;
using BatchFiles.ViewModels.Messaging;
using MyLibrary;
using MyLibrary.Mvvm;

namespace BatchFiles.ViewModels;

/// <summary>
/// 「バッチプロジェクト」ダイアログボックスに紐づく ViewModel。
/// </summary>
internal class BatchProjectDialogBoxViewModel : DialogBoxViewModel {
    /// <summary>
    /// Values compared with CurrentOperationTabIndex. Only TestTabIndex lets test runs start, and
    /// InsertSpecifierCommand sends a specifier to TemplateStringSelectionInTestTab for any index
    /// other than ParametersTabIndex, not just for 1.
    /// </summary>
    private const int ParametersTabIndex = 0;
    private const int TestTabIndex = 1;

    /// <summary>
    /// バッチプロジェクトのデータ。
    /// </summary>
    public BatchProjectViewModel BatchProject { get; }

    /// <summary>
    /// 操作のデータ。
    /// </summary>
    public OperationsViewModel Operations { get; }

    /// <summary>
    /// テストファイルのデータ。
    /// </summary>
    public TargetFilesViewModel TestFiles { get; }

    /// <summary>
    /// テンプレート文字列の指定を挿入するためのコマンド。
    /// </summary>
    public System.Windows.Input.ICommand InsertSpecifierCommand { get; }

    /// <summary>
    /// フォルダーパスを表示するパラメーターに対してフォルダーパスを参照するコマンド。
    /// </summary>
    public System.Windows.Input.ICommand SelectDirectoryPathParameterCommand { get; }

    /// <summary>
    /// ファイルパスを表示するパラメーターに対してファイルパスを参照するコマンド。
    /// </summary>
    public System.Windows.Input.ICommand SelectFilePathParameterCommand { get; }

    /// <summary>
    /// ウィンドウの幅。
    /// </summary>
    public double WindowWidth { get => AppSettings.Default.BatchProjectDialogBoxWidth; set { AppSettings.Default.BatchProjectDialogBoxWidth = value; NotifyPropertyChanged(); } }

    /// <summary>
    /// ウィンドウの高さ。
    /// </summary>
    public double WindowHeight { get => AppSettings.Default.BatchProjectDialogBoxHeight; set { AppSettings.Default.BatchProjectDialogBoxHeight = value; NotifyPropertyChanged(); } }

    /// <summary>
    /// 操作の選択しているタブのインデックス。
    /// </summary>
    public int CurrentOperationTabIndex {
        get => currentOperationTabIndex;
        set {
            // Setting the current index again does nothing, so there is no notification and no
            // extra run. Switching to the test tab starts a run, because RequestUpdateTestResult
            // ignores requests while another tab is shown, so results can be stale on arrival.
            if (value != currentOperationTabIndex) {
                currentOperationTabIndex = value;
                NotifyPropertyChanged();
                if (value == TestTabIndex) {
                    RequestUpdateTestResult();
                }
            }
        }
    }
    private int currentOperationTabIndex;

    /// <summary>
    /// 操作の選択しているタブがパラメーターの場合、これを変更することでテンプレート文字列を挿入する。
    /// </summary>
    public object TemplateStringSelection {
        get => templateStringSelection;
        set {
            // The value is readable only while NotifyPropertyChanged runs. Afterwards the getter
            // returns UnsetValue again, so inserting the same specifier twice still notifies twice
            // and any later read finds nothing.
            templateStringSelection = value;
            NotifyPropertyChanged();
            templateStringSelection = System.Windows.DependencyProperty.UnsetValue;
        }
    }
    private object templateStringSelection = System.Windows.DependencyProperty.UnsetValue;

    /// <summary>
    /// 操作の選択しているタブがテストの場合、これを変更することでテンプレート文字列を挿入する。
    /// </summary>
    public object TemplateStringSelectionInTestTab {
        // Works like TemplateStringSelection but for the test tab: the value lives only for the
        // duration of the notification, then reverts to UnsetValue.
        get => templateStringSelectionInTestTab;
        set {
            templateStringSelectionInTestTab = value;
            NotifyPropertyChanged();
            templateStringSelectionInTestTab = System.Windows.DependencyProperty.UnsetValue;
        }
    }
    private object templateStringSelectionInTestTab = System.Windows.DependencyProperty.UnsetValue;

    /// <summary>
    /// バッチプロジェクトのダイアログボックスの ViewModel を作成します。
    /// </summary>
    /// <param name="batchProject">バッチプロジェクトのデータ。</param>
    /// <param name="testFiles">テストファイルのデータ。</param>
    public BatchProjectDialogBoxViewModel(BatchProjectViewModel batchProject, List<TargetFile>? testFiles = null) {
        // All three subscriptions below end in RequestUpdateTestResult. Operations and TestFiles
        // share this dialog's Messenger, so their dialog requests go through the same channel as
        // SendMessage here.
        BatchProject = batchProject;
        batchProject.CurrentOperationChanged += BatchProject_CurrentOperationChanged;
        batchProject.CurrentTestParameterChanged += BatchProject_CurrentTestParameterChanged;

        Operations = new OperationsViewModel(Messenger, batchProject);
        TestFiles = new TargetFilesViewModel(Messenger, testFiles);
        TestFiles.Items.CollectionChanged += TestFiles_CollectionChanged;

        InsertSpecifierCommand = new DelegateCommand(parameter => {
            // Only the pair's Value, the specifier text, is inserted; the Key is not used here.
            if (parameter is not KeyValuePair<string, string> newItem) {
                throw ExceptionExtensions.CreateArgumentExceptionForDebug($"{nameof(InsertSpecifierCommand)} のパラメーターが不正です (パラメーター: {parameter})。");
            }

            if (CurrentOperationTabIndex == ParametersTabIndex) {
                TemplateStringSelection = newItem.Value;
            } else {
                TemplateStringSelectionInTestTab = newItem.Value;
            }
        });

        SelectDirectoryPathParameterCommand = new DelegateCommand(parameter => {
            if (parameter is not ParameterViewModel pathParameter) {
                throw ExceptionExtensions.CreateArgumentExceptionForDebug($"{nameof(SelectDirectoryPathParameterCommand)} のパラメーターが不正です (パラメーター: {parameter})。");
            }

            // Without a response the parameter keeps its old value. A response must hold exactly
            // one path, which replaces Value.
            var result = SendMessage(new ShowOpenFolderDialogBoxMessage(false));
            if (result.HasReceivedResponse) {
                if (result.Response == null || result.Response.Length != 1) {
                    throw ExceptionExtensions.CreateArgumentExceptionForDebug($"OpenFolderDialog の結果が不正です。");
                }

                pathParameter.Value = result.Response[0];
            }
        });

        SelectFilePathParameterCommand = new DelegateCommand(parameter => {
            if (parameter is not ParameterViewModel pathParameter) {
                throw ExceptionExtensions.CreateArgumentExceptionForDebug($"{nameof(SelectFilePathParameterCommand)} のパラメーターが不正です (パラメーター: {parameter})。");
            }

            // The filter comes from the parameter's Data under FileFilterDataKey. A missing key or
            // a non-string value yields null, which is sent as an empty string.
            var filter = (pathParameter.Data.TryGetValue(IParameterDefinitionProvider.FileFilterDataKey, out var filterValue) ? filterValue as string : null);
            var result = SendMessage(new ShowOpenFileDialogBoxMessage(filter ?? string.Empty, false));
            if (result.HasReceivedResponse) {
                if (result.Response == null || result.Response.Length != 1) {
                    throw ExceptionExtensions.CreateArgumentExceptionForDebug($"OpenFileDialog の結果が不正です。");
                }

                pathParameter.Value = result.Response[0];
            }
        });
    }

    /// <summary>
    /// テストファイルに対するテスト結果を更新する。
    /// </summary>
    private void RequestUpdateTestResult() {
        // Also reached from the finally block of UpdateTestResultAsync, so a queued request is
        // dropped if the user has left the test tab or cleared the operation meanwhile.
        if (BatchProject.CurrentOperation == null || CurrentOperationTabIndex != TestTabIndex) {
            return;
        }

        // The run happens off the calling thread and the task is discarded, so the caller returns
        // at once.
        _ = Task.Run(UpdateTestResultAsync);
    }

    /// <summary>
    /// Milliseconds waited before testing. For example, three edits within this time: the first
    /// starts a run, and the second and third only set updateTestResultRequested. After the run
    /// ends, exactly one more run follows.
    /// </summary>
    private const int UpdateTestResultDelay = 500;

    /// <summary>
    /// テストファイルに対するテスト結果を更新する。
    /// </summary>
    private async Task UpdateTestResultAsync() {
        // Only one update runs at a time; a request that comes in while one is running is kept
        // and run again when it ends. Because the check comes before the delay, changes made
        // during the delay are still picked up by that run.
        if (Interlocked.CompareExchange(ref updatingTestResult, true, false)) {
            updateTestResultRequested = true;
            return;
        }

        try {
            await Task.Delay(UpdateTestResultDelay);

            // Read once into a local so every file is tested against the same operation. The guard
            // is repeated here because the tab or operation may have changed during the delay.
            var currentOperation = BatchProject.CurrentOperation;
            if (currentOperation == null || CurrentOperationTabIndex != TestTabIndex) {
                return;
            }

            // A copy of the list is tested, so files added or removed meanwhile shift no index; the
            // change requests another run.
            var testFiles = TestFiles.Items.ToArray();
            for (var index = 0; index < testFiles.Length; index++) {
                try {
                    // Each file gets its position in the copied array, passed twice to
                    // CommandContext. When Test throws an exception that is not ForDebug, that
                    // file keeps its previous TestResult and the loop goes on with the next file.
                    testFiles[index].TestResult = currentOperation.Command.Test(testFiles[index].Model.FileSystemInfo, currentOperation.Model.Parameters, new CommandContext(PasswordDecryptor.Default, index, index));
                } catch (Exception ex) when (!ex.ForDebug()) {
                }
            }
        } finally {
            // The flag is cleared before the pending request is replayed; otherwise the replayed
            // run would find the flag still set and only re-queue itself.
            _ = Interlocked.Exchange(ref updatingTestResult, false);
            if (updateTestResultRequested) {
                updateTestResultRequested = false;
                RequestUpdateTestResult();
            }
        }
    }

    /// <summary>
    /// 更新中かどうか。
    /// </summary>
    private bool updatingTestResult;

    /// <summary>
    /// 更新中に更新を要求されたかどうか。
    /// </summary>
    private bool updateTestResultRequested;

    /// <summary>
    /// <see cref="BatchProjectViewModel.CurrentOperationChanged"/> が発生時に実行する処理。
    /// </summary>
    /// <param name="sender">イベントの発生元のオブジェクト。</param>
    /// <param name="e">利用不可。</param>
    private void BatchProject_CurrentOperationChanged(object? sender, EventArgs e) {
        RequestUpdateTestResult();
    }

    /// <summary>
    /// <see cref="BatchProjectViewModel.CurrentTestParameterChanged"/> が発生時に実行する処理。
    /// </summary>
    /// <param name="sender">イベントの発生元のオブジェクト。</param>
    /// <param name="e">利用不可。</param>
    private void BatchProject_CurrentTestParameterChanged(object? sender, EventArgs e) {
        RequestUpdateTestResult();
    }

    /// <summary>
    /// <see cref="TargetFilesViewModel.Items"/> が発生時に実行する処理。
    /// </summary>
    /// <param name="sender">イベントの発生元のオブジェクト。</param>
    /// <param name="e">利用不可。</param>
    private void TestFiles_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
        // Any add, remove or reset of test files triggers a rerun. The run tests a copy of the
        // list, so a change during a run is handled by the queued follow-up run.
        RequestUpdateTestResult();
    }
}
