/*
 * Main window view model. It links the project list to the target-file list, opens the options and
 * about dialogs, and runs the selected project over the current target files. A run creates a task
 * and a cancellation source. When a failure occurs it asks whether to stop or resume, and at the
 * end it shows the log. While a run is active, BatchProjectRunning keeps a progress dialog open
 * whose cancel button triggers CancelBatchProjectCommand. Window geometry and ShowLog read and
 * write AppSettings.Default directly.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using BatchFiles.Models;
using BatchFiles.ViewModels.Messaging;
using MyLibrary;
using MyLibrary.Mvvm;

namespace BatchFiles.ViewModels;

internal class MainWindowViewModel : WindowViewModel {
    private BatchProjectTask? task;
    private CancellationTokenSource? taskCancellationTokenSource;
    private bool batchProjectRunning;

    public MainWindowViewModel(SortedObservableCollection<BatchProject> batchProjects) {
        this.BatchProjects = new BatchProjectsViewModel(this.Messenger, batchProjects);
        // The target-file view model is created before the project list is linked to it, so
        // BatchProjects can reach the current files.
        this.TargetFiles = new TargetFilesViewModel(this.Messenger, null);
        this.BatchProjects.TargetFilesViewModel = this.TargetFiles;

        this.OptionsCommand = new DelegateCommand(_ => {
            // The dialog edits a deep copy, so the settings change only when a response comes
            // back, and then the response is copied into the defaults.
            var message = this.SendMessage(new ShowOptionsDialogBoxMessage(AppSettings.Default.DeepCopy()));
            if (message.HasReceivedResponse) {
                // A response that is marked as received but is null is treated as a programming
                // error.
                if (message.Response is null) {
                    throw ExceptionExtensions.CreateArgumentExceptionForDebug("オプションダイアログボックスの結果が不正です。");
                }
                AppSettings.Default.CopyFrom(message.Response);
            }
        });
        this.AboutCommand = new DelegateCommand(_ => {
            this.SendMessage(new ShowAboutDialogBoxMessage());
        });
        this.ExecuteBatchProjectCommand = new DelegateCommand(async parameter => {
            var selectedItems = this.BatchProjects.Items.SelectedItems;
            // This repeats the CanExecute condition in case the command is invoked directly.
            if (this.BatchProjectRunning || selectedItems.Count != 1) {
                throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でプロジェクトを実行しようとしました。");
            }
            try {
                // Setting this to true sends the message that shows the progress dialog.
                this.BatchProjectRunning = true;
                // ToList builds the file list once here, so later changes to TargetFiles do not
                // change the list handed to the task.
                this.task = selectedItems[0].Model.CreateTask(this.TargetFiles.ModelItems.Select(item => item.FileSystemInfo).ToList());
                this.taskCancellationTokenSource = new CancellationTokenSource();
                // The first pass starts the task. After a failure the user chose to continue past,
                // the next pass calls ResumeNextAsync, which requires status Canceled; any other
                // status throws. A pass that completes without throwing leaves the loop.
                while (true) {
                    try {
                        switch (this.task.Status) {
                            case BatchProjectTaskStatus.WaitingToRun:
                                await this.task.StartAsync(this.taskCancellationTokenSource.Token);
                                break;
                            case BatchProjectTaskStatus.Canceled:
                                await this.task.ResumeNextAsync(this.taskCancellationTokenSource.Token);
                                break;
                            default:
                                throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"タスクの状態が異常です (状態: {this.task.Status})。");
                        }
                        break;
                    } catch (Exception ex) when (!ex.ForDebug()) {
                        const string FailureMessage = "問題が発生したため、一括処理を中断しました。\n一括処理を終了しますか？\n(ダイアログを閉じた場合は一括処理を終了します)";
                        var message = this.SendMessage(new ShowTaskLogDialogBoxMessage("一括処理を終了しますか？", FailureMessage, "ログ", this.task.LogItems, TaskLogFilter.RecentOperation, "終了する", "終了しないで次から再開する", null, 0));
                        // Closing the dialog, or picking the first button (response 0), ends the
                        // run; the finally block still runs. Any other response loops back to
                        // resume.
                        if (!message.HasReceivedResponse || message.Response == 0) {
                            return;
                        }
                    }
                }
            } finally {
                // This closes the progress dialog. A completed run shows the log only when ShowLog
                // is on, a run canceled by the user always shows it, and any other status shows
                // nothing.
                this.BatchProjectRunning = false;
                if (this.task is null) {
                    throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("タスクを作成していません。");
                }
                switch (this.task.Status) {
                    case BatchProjectTaskStatus.RanToCompletion:
                        if (this.ShowLog) {
                            this.SendMessage(ShowTaskLogDialogBoxMessage.CreateOkDialogBox("一括処理を完了しました", "一括処理を完了しました。", "ログ", this.task.LogItems, TaskLogFilter.All));
                        }
                        break;
                    case BatchProjectTaskStatus.CanceledByUser:
                        this.SendMessage(ShowTaskLogDialogBoxMessage.CreateOkDialogBox("一括処理を終了しました", "一括処理を終了しました。", "ログ", this.task.LogItems, TaskLogFilter.All));
                        break;
                }
                // Clearing the cancellation source makes CancelBatchProjectCommand unavailable
                // until the next run.
                this.task = null;
                this.taskCancellationTokenSource = null;
            }
        }, parameter => !this.BatchProjectRunning && this.BatchProjects.Items.SelectedItems.Count == 1);
        this.CancelBatchProjectCommand = new DelegateCommand(parameter => {
            // Cancellation can be requested only once per run, and only while a source exists.
            if (this.taskCancellationTokenSource is null || this.taskCancellationTokenSource.IsCancellationRequested) {
                throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でプロジェクトを中断しようとしました。");
            }
            this.taskCancellationTokenSource.Cancel();
        }, parameter => this.taskCancellationTokenSource is not null && !this.taskCancellationTokenSource.IsCancellationRequested);
    }

    public BatchProjectsViewModel BatchProjects { get; }

    public TargetFilesViewModel TargetFiles { get; }

    public ICommand OptionsCommand { get; }

    public ICommand AboutCommand { get; }

    public ICommand ExecuteBatchProjectCommand { get; }

    public ICommand CancelBatchProjectCommand { get; }

    public double WindowLeft {
        get => AppSettings.Default.MainWindowLeft;
        set {
            AppSettings.Default.MainWindowLeft = value;
            this.NotifyPropertyChanged(nameof(this.WindowLeft));
        }
    }

    public double WindowTop {
        get => AppSettings.Default.MainWindowTop;
        set {
            AppSettings.Default.MainWindowTop = value;
            this.NotifyPropertyChanged(nameof(this.WindowTop));
        }
    }

    public double WindowWidth {
        get => AppSettings.Default.MainWindowWidth;
        set {
            AppSettings.Default.MainWindowWidth = value;
            this.NotifyPropertyChanged(nameof(this.WindowWidth));
        }
    }

    public double WindowHeight {
        get => AppSettings.Default.MainWindowHeight;
        set {
            AppSettings.Default.MainWindowHeight = value;
            this.NotifyPropertyChanged(nameof(this.WindowHeight));
        }
    }

    public bool ShowLog {
        get => AppSettings.Default.ShowLog;
        set {
            AppSettings.Default.ShowLog = value;
            this.NotifyPropertyChanged(nameof(this.ShowLog));
        }
    }

    public bool BatchProjectRunning {
        get => this.batchProjectRunning;
        set {
            // Messages are sent only on an actual change, so the progress dialog is opened or
            // closed once per transition.
            if (value != this.batchProjectRunning) {
                this.batchProjectRunning = value;
                if (value) {
                    this.SendMessage(new ShowProgressDialogBoxMessage("一括処理を実行しています...", "一括処理を実行しています...", this.CancelBatchProjectCommand));
                } else {
                    this.SendMessage(new CloseProgressDialogBoxMessage());
                }
                this.NotifyPropertyChanged(nameof(this.BatchProjectRunning));
            }
        }
    }
}
