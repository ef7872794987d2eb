/*
 * Runs a list of operations over a list of file system entries on a worker thread and records each
 * step as a log item. Operations run in order, and each one visits every entry in the list. The
 * operation's target decides what is processed: the entry itself after a type filter and a
 * wildcard name filter, or the children or grandchildren of a directory entry, listed and
 * optionally sorted. The current operation, entry and sub-file positions and the sub-file list are
 * kept in fields, so after a failure ResumeNextAsync can continue just past the item that failed.
 * StartAsync must come first, and ResumeNextAsync is accepted only after a failure has set the
 * status to Canceled.
 */
using BatchFiles.Models.Logging;
using BatchFiles.ViewModels;
using MyLibrary;
using System.Text.RegularExpressions;

namespace BatchFiles.Models;

internal class BatchProjectTask
{
	/// <summary>
	/// The status is WaitingToRun until Start and Running while Run works. It then becomes
	/// RanToCompletion, CanceledByUser when the token fires, or Canceled for any other exception.
	/// </summary>
	private BatchProjectTaskStatus status;
	private IList<Operation> operations;
	/// <summary>
	/// These position fields are set as the loops advance and keep the last position after a stop.
	/// ResumeNext reads them to find where to continue.
	/// </summary>
	private int? currentOperationIndex;
	private Operation? currentOperation;
	/// <summary>
	/// An entry is replaced in place when a File-target command returns a new entry, so later
	/// operations see that entry.
	/// </summary>
	private IList<FileSystemInfo> files;
	private int? currentFileIndex;
	/// <summary>
	/// Counts the items executed within the current operation and is reset to 0 when an operation
	/// finishes. It is not reset on resume, so the numbering continues across the failure.
	/// </summary>
	private int processedFileCount;
	private FileSystemInfo? currentFile;
	/// <summary>
	/// Non-null only while a ChildFiles or GrandchildFiles target is being processed. ResumeNext
	/// checks for null to choose between continuing inside the same listing and moving to the next
	/// entry.
	/// </summary>
	private List<FileSystemInfo>? subFiles;
	private int? currentSubFileIndex;
	private FileSystemInfo? currentSubFile;
	private List<ITaskLogItem> logItems = new List<ITaskLogItem>();

	public BatchProjectTask(IList<Operation> operations, IList<FileSystemInfo> files)
	{
		this.status = BatchProjectTaskStatus.WaitingToRun;
		this.operations = operations;
		this.files = files;
	}

	public List<ITaskLogItem> LogItems => this.logItems;

	public BatchProjectTaskStatus Status => this.status;

	public int? CurrentOperationIndex => this.currentOperationIndex;

	public Operation? CurrentOperation => this.currentOperation;

	public int? CurrentFileIndex => this.currentFileIndex;

	public FileSystemInfo? CurrentFile => this.currentFile;

	public int? CurrentSubFileIndex => this.currentSubFileIndex;

	public FileSystemInfo? CurrentSubFile => this.currentSubFile;

	/// <summary>
	/// Allowed only from WaitingToRun, so a second call or a call after a stop throws.
	/// </summary>
	private void Start(CancellationToken token)
	{
		if (this.status != BatchProjectTaskStatus.WaitingToRun)
			throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"異常な状態で開始しようとしました (状態: {this.status})。");
		this.status = BatchProjectTaskStatus.Running;
		this.logItems.Add(new MessageLogItem("一括処理を開始します。"));
		this.Run(token);
	}

	public async Task StartAsync(CancellationToken token)
	{
		// The run is synchronous on a thread-pool thread. The token is checked only after each
		// processed item, so a cancellation takes effect once the current command returns.
		await Task.Run(() => this.Start(token));
	}

	/// <summary>
	/// Picks up one item past the failure. With a File target that failed at operation 1, entry 3,
	/// the run resumes at operation 1, entry 4. With a child target that failed at sub-file 2 of
	/// entry 3, it resumes at entry 3, sub-file 3 of the same list, without listing the directory
	/// again. Only Canceled is accepted, not CanceledByUser.
	/// </summary>
	private void ResumeNext(CancellationToken token)
	{
		if (this.status != BatchProjectTaskStatus.Canceled)
			throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"異常な状態で再開しようとしました (状態: {this.status})。");
		if (!this.currentOperationIndex.HasValue || !this.currentFileIndex.HasValue)
			throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("現在の操作のインデックス、または現在のファイルのインデックスが取得できません。");
		int operationIndex = this.currentOperationIndex.Value;
		int fileIndex;
		List<FileSystemInfo>? subFiles;
		int startSubFileIndex;
		if (this.subFiles == null)
		{
			fileIndex = this.currentFileIndex.Value + 1;
			subFiles = null;
			startSubFileIndex = 0;
		}
		else
		{
			if (!this.currentSubFileIndex.HasValue)
				throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("現在の対象ファイルのインデックスが取得できません。");
			fileIndex = this.currentFileIndex.Value;
			subFiles = this.subFiles;
			startSubFileIndex = this.currentSubFileIndex.Value + 1;
		}
		this.status = BatchProjectTaskStatus.Running;
		this.logItems.Add(new MessageLogItem("一括処理を再開します。"));
		this.Run(operationIndex, fileIndex, subFiles, startSubFileIndex, token);
	}

	public async Task ResumeNextAsync(CancellationToken token)
	{
		await Task.Run(() => this.ResumeNext(token));
	}

	/// <summary>
	/// Starts at the first operation, first entry and first sub-file, with no prebuilt list.
	/// </summary>
	private void Run(CancellationToken token) => this.Run(0, 0, null, 0, token);

	/// <summary>
	/// The start offsets and the prebuilt list apply only to the first operation and first entry
	/// visited. They are cleared afterwards, so later entries and operations start from the
	/// beginning.
	/// </summary>
	private void Run(
	  int startOperationIndex,
	  int startFileIndex,
	  List<FileSystemInfo>? startSubFiles,
	  int startSubFileIndex,
	  CancellationToken token)
	{
		// A user cancellation ends the run quietly with CanceledByUser. Any other exception sets
		// Canceled, logs the stop and is rethrown to the awaiting caller, and the position fields
		// stay where the failure happened.
		try
		{
			for (int operationIndex = startOperationIndex; operationIndex < this.operations.Count; ++operationIndex)
			{
				this.currentOperationIndex = operationIndex;
				this.currentOperation = this.operations[operationIndex];
				// NoOperationCommand and UnknownCommand operations are skipped without visiting
				// entries or writing log items.
				if (!(this.currentOperation.Command is OperationCommands.NoOperationCommand) && !(this.currentOperation.Command is OperationCommands.UnknownCommand))
				{
					// Both parameters must hold values of the expected types. Any other value
					// becomes null through the as-casts, and the check below then throws.
					OperationTarget? target = this.currentOperation.Parameters[Operation.TargetParameterKey] as OperationTarget?;
					FileFilter? filter = this.currentOperation.Parameters[Operation.FilterParameterKey] as FileFilter?;
					if (!target.HasValue || !filter.HasValue)
						throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("対象パラメーター、またはフィルターパラメーターが見つかりません。");
					string? filterPatternAsRegex = null;
					// An empty pattern leaves the regex null, so every name passes.
					if (filter.Value.FilterPattern.Length > 0)
					{
						// Converts the ';'-separated wildcard patterns to an anchored regex: escape
						// everything, then restore * as .* and ? as a single character; for
						// example "a*.txt;b" becomes "^(?:a.*\.txt|b)$".
						filterPatternAsRegex = string.Format("^(?:{0})$", string.Join("|", filter.Value.FilterPattern.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(Regex.Escape)));
						filterPatternAsRegex = filterPatternAsRegex.Replace("\\*", ".*");
						filterPatternAsRegex = filterPatternAsRegex.Replace("\\?", ".");
					}
					for (int fileIndex = startFileIndex; fileIndex < this.files.Count; ++fileIndex)
					{
						try
						{
							this.currentFileIndex = fileIndex;
							this.currentFile = this.files[fileIndex];
							// Cleared before each item so a failure on a File target leaves
							// subFiles null, which ResumeNext reads as "resume at the next item".
							this.subFiles = null;
							this.currentSubFileIndex = null;
							this.currentSubFile = null;
							// A File target processes the listed entry itself. Other targets treat
							// the entry as a directory and process its contents.
							if (target.Value.Type == OperationTargetType.File)
							{
								bool isTarget;
								switch (filter.Value.FilterType)
								{
									case FileFilterType.None:
										isTarget = true;
										break;
									case FileFilterType.Directory:
										isTarget = this.currentFile is DirectoryInfo;
										break;
									case FileFilterType.EmptyDirectory:
										// Reads the directory's contents for each candidate entry.
										isTarget = this.currentFile is DirectoryInfo directory && directory.GetFileSystemInfos().Length == 0;
										break;
									case FileFilterType.File:
										isTarget = this.currentFile is FileInfo;
										break;
									default:
										throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"フィルターの種類が不正です (種類: {filter.Value.FilterType}) 。");
								}
								// The regex uses default options, so the match is case-sensitive:
								// "*.txt" does not match "A.TXT".
								if (isTarget && (filterPatternAsRegex == null || Regex.IsMatch(this.currentFile.Name, filterPatternAsRegex)))
								{
									OperationLogItem logItem = new OperationLogItem("ファイル操作を実行します。", this.currentOperation.Command.Name, this.currentFile.FullName);
									WriteParameterLogData(logItem, this.currentOperation);
									try
									{
										// Incremented before Execute, so the value passed as
										// processedFileCount - 1 is the zero-based position among
										// the items run in this operation; the first item gets 0.
										++this.processedFileCount;
										FileSystemInfo fileSystemInfo = this.currentOperation.Command.Execute(this.currentFile, this.currentOperation.Parameters, new BatchFiles.OperationCommands.CommandContext(logItem.GetWriter(), PasswordDecryptor.Default, this.processedFileCount - 1, this.processedFileCount - 1));
										// Success is written only if no result has been recorded
										// by the time Execute returns.
										if (!logItem.Result.HasValue)
											logItem.WriteResult(OperationResult.Success, null, null);
										// A non-null return replaces the entry in the list, so
										// later operations act on the returned entry instead of
										// the original.
										if (fileSystemInfo != null)
											this.files[fileIndex] = fileSystemInfo;
									}
									catch (Exception ex)
									{
										// The failure is recorded only when ForDebug() is false
										// and no result exists yet. The exception is rethrown
										// either way, which stops the whole run.
										if (!ex.ForDebug() && !logItem.Result.HasValue)
											logItem.WriteResult(OperationResult.Failed, ex.Message, ex);
										throw;
									}
									finally
									{
										// The log item gets its end time and is stored whether the
										// command succeeded or failed.
										logItem.WriteEndTime();
										this.logItems.Add(logItem);
									}
									// Checked after the log item is stored, so a cancellation
									// keeps the record of the item just run.
									token.ThrowIfCancellationRequested();
								}
							}
							else
							{
								// A non-null startSubFiles marks the entry being resumed. Its
								// earlier list is reused so the indexes stay aligned with the
								// sub-file that failed.
								if (startSubFiles != null)
								{
									this.subFiles = startSubFiles;
								}
								else
								{
									// The list is built apart and kept only once it is complete, so a
									// failure while listing leaves subFiles null and resumes at the next
									// item.
									List<FileSystemInfo> subFiles;
									switch (target.Value.Type)
									{
										case OperationTargetType.ChildFiles:
											subFiles = new List<FileSystemInfo>();
											// An entry that is not a directory yields an empty
											// list, so nothing runs for it.
											if (this.currentFile is DirectoryInfo)
											{
												subFiles.AddRange(ConvertToSubFiles((DirectoryInfo) this.currentFile, filter.Value.FilterType, filter.Value.FilterPattern));
											}
											break;
										case OperationTargetType.GrandchildFiles:
											subFiles = new List<FileSystemInfo>();
											if (this.currentFile is DirectoryInfo)
											{
												// Collects the matching entries of each immediate
												// subdirectory in the order GetDirectories returns
												// them. Entries lying directly in the directory are
												// not included.
												foreach (DirectoryInfo directory in ((DirectoryInfo) this.currentFile).GetDirectories())
													subFiles.AddRange(ConvertToSubFiles(directory, filter.Value.FilterType, filter.Value.FilterPattern));
											}
											break;
										default:
											throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"操作の対象が不正です (種類: {target.Value}) 。");
									}
									// Without a sort property, the order is whatever the file
									// system returned.
									if (target.Value.SortProperty != TargetFileSortProperty.None)
									{
										FileComparer comparer = new FileComparer();
										comparer.Options = new FileSortOptions(target.Value.SortProperty, target.Value.SortDirection);
										subFiles.Sort(comparer);
									}
									this.subFiles = subFiles;
								}
								for (int subFileIndex = startSubFileIndex; subFileIndex < this.subFiles.Count; ++subFileIndex)
								{
									this.currentSubFileIndex = subFileIndex;
									this.currentSubFile = this.subFiles[subFileIndex];
									OperationLogItem logItem = new OperationLogItem("ファイル操作を実行します。", this.currentOperation.Command.Name, this.currentSubFile.FullName);
									WriteParameterLogData(logItem, this.currentOperation);
									try
									{
										++this.processedFileCount;
										// Unlike the File case, the return value is ignored and
										// the second index is the position within this sub-file
										// list.
										this.currentOperation.Command.Execute(this.currentSubFile, this.currentOperation.Parameters, new BatchFiles.OperationCommands.CommandContext(logItem.GetWriter(), PasswordDecryptor.Default, this.processedFileCount - 1, subFileIndex));
										if (!logItem.Result.HasValue)
											logItem.WriteResult(OperationResult.Success, null, null);
									}
									catch (Exception ex)
									{
										if (!ex.ForDebug() && !logItem.Result.HasValue)
											logItem.WriteResult(OperationResult.Failed, ex.Message, ex);
										throw;
									}
									finally
									{
										logItem.WriteEndTime();
										this.logItems.Add(logItem);
									}
									token.ThrowIfCancellationRequested();
								}
							}
						}
						finally
						{
							// Runs even when the entry fails, so the resume offsets are used by
							// one entry at most.
							startSubFiles = null;
							startSubFileIndex = 0;
						}
					}
					// Later operations start at the first entry again.
					startFileIndex = 0;
					this.processedFileCount = 0;
				}
			}
			this.status = BatchProjectTaskStatus.RanToCompletion;
			this.logItems.Add(new MessageLogItem("一括処理を完了します。"));
		}
		catch (OperationCanceledException)
		{
			this.status = BatchProjectTaskStatus.CanceledByUser;
			this.logItems.Add(new MessageLogItem("ユーザーが中断したため、一括処理を終了します。"));
		}
		catch
		{
			this.status = BatchProjectTaskStatus.Canceled;
			this.logItems.Add(new MessageLogItem("問題が発生したため、一括処理を中断します。"));
			throw;
		}
	}

	/// <summary>
	/// Uses the file system's own wildcard matching, unlike the regex used for File targets; an
	/// empty pattern means no name filter.
	/// </summary>
	internal static IEnumerable<FileSystemInfo> ConvertToSubFiles(
	  DirectoryInfo directory,
	  FileFilterType filterType,
	  string filterPattern)
	{
		// Several patterns separated by ';' give the entries that match any of them, each once.
		if (filterPattern.Contains(';'))
			return filterPattern.Split(';', StringSplitOptions.RemoveEmptyEntries).SelectMany(pattern => ConvertToSubFiles(directory, filterType, pattern)).DistinctBy(file => file.FullName);
		// Each filter type maps to the matching DirectoryInfo query. EmptyDirectory then keeps
		// only the directories whose own listing is empty.
		switch (filterType)
		{
			case FileFilterType.None:
				return filterPattern.Length <= 0 ? directory.GetFileSystemInfos() : directory.GetFileSystemInfos(filterPattern);
			case FileFilterType.Directory:
				return filterPattern.Length <= 0 ? directory.GetDirectories() : directory.GetDirectories(filterPattern);
			case FileFilterType.EmptyDirectory:
				return filterPattern.Length <= 0 ? directory.GetDirectories().Where(c => c.GetFileSystemInfos().Length == 0) : directory.GetDirectories(filterPattern).Where(d => d.GetFileSystemInfos().Length == 0);
			case FileFilterType.File:
				return filterPattern.Length <= 0 ? directory.GetFiles() : directory.GetFiles(filterPattern);
			default:
				throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"フィルターの種類が不正です (種類: {filterType}) 。");
		}
	}

	/// <summary>
	/// Writes one data entry for each parameter except the target and the filter.
	/// ParameterViewModel supplies the display name, and for the Boolean, Enum and Password types
	/// it also supplies the text form. Other types use ToString, and a null value is logged as
	/// null.
	/// </summary>
	internal static void WriteParameterLogData(OperationLogItem logItem, Operation operation)
	{
		BatchFiles.OperationCommands.IParameterDefinitionProvider parameterDefinitionProvider = operation.Command.GetParameterDefinitionProvider();
		foreach (string key in operation.Parameters.Keys)
		{
			if (key != Operation.TargetParameterKey && key != Operation.FilterParameterKey)
			{
				ParameterViewModel parameterViewModel = new ParameterViewModel(operation.Parameters, key, parameterDefinitionProvider);
				string name = parameterViewModel.Name;
				string? value;
				switch (parameterViewModel.Type)
				{
					case BatchFiles.OperationCommands.ParameterType.Boolean:
						value = parameterViewModel.BoolValueAsString;
						break;
					case BatchFiles.OperationCommands.ParameterType.Enum:
						value = parameterViewModel.EnumValueAsString;
						break;
					case BatchFiles.OperationCommands.ParameterType.Password:
						value = parameterViewModel.PasswordValueAsString;
						break;
					default:
						value = operation.Parameters[key]?.ToString();
						break;
				}
				logItem.WriteData("パラメーター", name, value);
			}
		}
	}
}
