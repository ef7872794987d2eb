/*
 * Backs a dialog that lists task log entries, narrows them by a filter kind and a search string,
 * and exposes the result as FilteredLogItems. Setting LogItems filters at once on the calling
 * thread. Changing LogFilter or LogFilterString queues a run that is chained through filterTask.
 * Each run reads the filter kind and search string when it starts, not when it was queued. Each
 * button stores 0 or 1 in TaskLogDialogResult and then sets DialogResult to true.
 */
using BatchFiles.Models.Logging;
using BatchFiles.ViewModels.Messaging;
using MyLibrary;
using MyLibrary.Mvvm.Messaging;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace BatchFiles.ViewModels;

internal class TaskLogDialogBoxViewModel : DialogBoxViewModel
{
    private TaskLogFilter logFilter;
    private List<ITaskLogItem> logItems = [];
    /// <summary>
    /// Starts empty so the bound collection is never null before LogItems is assigned.
    /// </summary>
    private ReadOnlyCollection<ITaskLogItem> filteredLogItems = (new List<ITaskLogItem>()).AsReadOnly();
    private string logFilterString = string.Empty;
    /// <summary>
    /// Starts completed so the first queued run can begin at once.
    /// </summary>
    private Task filterTask = Task.CompletedTask;

    public TaskLogDialogBoxViewModel()
    {
        Button1Command = new MyLibrary.Mvvm.DelegateCommand(parameter =>
        {
            TaskLogDialogResult = 0;
            DialogResult = true;
        });
        Button2Command = new MyLibrary.Mvvm.DelegateCommand(parameter =>
        {
            TaskLogDialogResult = 1;
            DialogResult = true;
        });
    }

    public string Title { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;

    public string LogName { get; set; } = string.Empty;

    public int? TaskLogDialogResult { get; set; }

    public List<ITaskLogItem> LogItems
    {
        get => logItems;
        // Filters synchronously with no equality check, and raises a change notice only for
        // FilteredLogItems, not for LogItems.
        set
        {
            logItems = value;
            Filter();
        }
    }

    public ReadOnlyCollection<ITaskLogItem> FilteredLogItems
    {
        get => filteredLogItems;
        private set
        {
            filteredLogItems = value;
            // The notice is raised on whatever thread Filter runs on, which is a pool thread when
            // Filter is called through FilterAsync.
            NotifyPropertyChanged();
        }
    }

    public TaskLogFilter LogFilter
    {
        get => logFilter;
        set
        {
            if (value != logFilter)
            {
                logFilter = value;
                // Filtering runs on a pool thread and is not awaited; runs follow one another, so
                // the newest filter finishes last and its result is the one shown.
                _ = FilterAsync();
                NotifyPropertyChanged();
            }
        }
    }

    public string LogFilterString
    {
        get => logFilterString;
        set
        {
            if (value != logFilterString)
            {
                logFilterString = value;
                _ = FilterAsync();
                NotifyPropertyChanged();
            }
        }
    }

    public ICommand Button1Command { get; }

    public string? Button1Text { get; set; }

    /// <summary>
    /// Computed from Button1Text with no change notice, so later changes to the text do not update
    /// it.
    /// </summary>
    public Visibility Button1Visibility => string.IsNullOrEmpty(Button1Text) ? Visibility.Collapsed : Visibility.Visible;

    public ICommand Button2Command { get; }

    public string? Button2Text { get; set; }

    public Visibility Button2Visibility => string.IsNullOrEmpty(Button2Text) ? Visibility.Collapsed : Visibility.Visible;

    public int? DefaultButtonIndex { get; set; }

    /// <summary>
    /// A DefaultButtonIndex of null or any value other than 0 or 1 makes neither button the
    /// default.
    /// </summary>
    public bool Button1IsDefault => DefaultButtonIndex == 0;

    public bool Button2IsDefault => DefaultButtonIndex == 1;

    public int? CancelButtonIndex { get; set; }

    public bool Button1IsCancel => CancelButtonIndex == 0;

    public bool Button2IsCancel => CancelButtonIndex == 1;

    private async Task FilterAsync()
    {
        // Filter runs off the UI thread, so it must only read fields and set FilteredLogItems.
        // Each run starts after the one before it ends.
        await (filterTask = filterTask.ContinueWith(_ =>
        {
            Filter();
        }, TaskScheduler.Default));
    }

    private void Filter()
    {
        bool filterStringIsEmpty = string.IsNullOrEmpty(LogFilterString);

        bool? result = null;
        Predicate<ITaskLogItem>? doFilter = null;

        switch (LogFilter)
        {
            case TaskLogFilter.All:
                if (filterStringIsEmpty)
                {
                    result = true;
                }
                else
                {
                    doFilter = item => IsMatchLogFilterStringBase(item);
                }
                break;
            case TaskLogFilter.RecentOperation:
                {
                    // Only the last OperationLogItem can survive and message items are dropped.
                    // The search string is tested once against that item, so either that same
                    // object is kept or nothing is.
                    var recentItem = LogItems.LastOrDefault(item => item is OperationLogItem);
                    if (recentItem == null)
                    {
                        result = false;
                    }
                    else
                    {
                        if (filterStringIsEmpty || IsMatchLogFilterStringOperationLogItem((OperationLogItem)recentItem))
                        {
                            doFilter = item => item == recentItem;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                break;
            case TaskLogFilter.SuccessOnly:
                // These filters keep only operation items with the given result, and message items
                // never pass.
                doFilter = CreateFilterOperationResult(OperationResult.Success, filterStringIsEmpty);
                break;
            case TaskLogFilter.FailedOnly:
                doFilter = CreateFilterOperationResult(OperationResult.Failed, filterStringIsEmpty);
                break;
            case TaskLogFilter.SkippedOnly:
                doFilter = CreateFilterOperationResult(OperationResult.Skipped, filterStringIsEmpty);
                break;
            default:
                throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"不明なフィルターの種類が見つかりました (フィルターの種類: {LogFilter})。");
        }

        if (result == true)
        {
            // AsReadOnly wraps the live LogItems list instead of copying it, so later changes to
            // that list show through; every other path builds a new list.
            FilteredLogItems = LogItems.AsReadOnly();
            return;
        }
        if (result == false)
        {
            FilteredLogItems = new List<ITaskLogItem>().AsReadOnly();
            return;
        }
        if (doFilter == null)
        {
            throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("フィルター実行デリゲートを作成していません。");
        }

        FilteredLogItems = LogItems.Where(item => doFilter(item)).ToList().AsReadOnly();
        return;

        // Its parameters shadow the outer result and filterStringIsEmpty, so the comparison uses
        // the OperationResult argument.
        Predicate<ITaskLogItem> CreateFilterOperationResult(OperationResult result, bool filterStringIsEmpty)
        {
            if (filterStringIsEmpty)
            {
                return item => item is OperationLogItem oItem && oItem.Result == result;
            }
            else
            {
                return item => item is OperationLogItem oItem && oItem.Result == result && IsMatchLogFilterStringOperationLogItem(oItem);
            }
        }
    }

    private bool IsMatchLogFilterStringBase(object item)
    {
        // A message item with a null message never matches, and any item that is not a
        // MessageLogItem must be an OperationLogItem or the cast throws.
        if (item is MessageLogItem mItem)
        {
            return mItem.Message?.Contains(LogFilterString) ?? false;
        }
        return IsMatchLogFilterStringOperationLogItem((OperationLogItem)item);
    }

    private bool IsMatchLogFilterStringOperationLogItem(OperationLogItem item)
    {
        string? result = item.Result?.ToString();
        // Contains is ordinal and case-sensitive, so error does not match Error; the result is
        // matched by its enum name, so Fail matches a Failed result.
        return
            item.Message.Contains(LogFilterString) ||
            item.CommandName.Contains(LogFilterString) ||
            item.TargetFilePath.Contains(LogFilterString) ||
            result?.Contains(LogFilterString) == true ||
            item.ResultReason?.Contains(LogFilterString) == true;
    }
}
