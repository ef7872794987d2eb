/*
 * Records one command run against one target path: the message, the command name, the path, begin
 * and end times, an optional result with reason and exception, and section/name/value data rows.
 * OperationLogItemWriter wraps one item and presents it through ICommandLogItemWriter. It maps
 * Success, Fail and Skip onto the item's WriteResult and forwards WriteData. Commands such as
 * ReplaceFileNameCommand report through a log writer on their context.
 */
using System.Collections.ObjectModel;
using BatchFiles.OperationCommands;

namespace BatchFiles.Models.Logging;

class OperationLogItem : ITaskLogItem
{
    /// <summary>
    /// Rows stay in insertion order, and Data is a read-only view over this same list, so rows
    /// added later still show through it.
    /// </summary>
    private List<Tuple<string, string, string>> data = new();

    public OperationLogItem(string message, string commandName, string targetFilePath)
    {
        this.Message = message;
        this.CommandName = commandName;
        this.TargetFilePath = targetFilePath;
        this.WriteBeginTime();
    }

    public string Message { get; }
    public string CommandName { get; }
    public string TargetFilePath { get; }
    public ReadOnlyCollection<Tuple<string, string, string>> Data => this.data.AsReadOnly();

    /// <summary>
    /// Stays null until WriteResult is called, so null means no outcome has been recorded yet.
    /// </summary>
    public OperationResult? Result { get; private set; }
    public string? ResultReason { get; private set; }
    public Exception? Exception { get; private set; }
    
    public DateTime BeginTime { get; private set; }
    /// <summary>
    /// Keeps its default value until WriteEndTime is called, whereas the constructor stamps
    /// BeginTime.
    /// </summary>
    public DateTime EndTime { get; private set; }

    public OperationLogItemWriter GetWriter() => new(this);

    public void WriteData(string section, string name, string value)
    {
        this.data.Add(Tuple.Create(section, name, value));
    }

    /// <summary>
    /// Replaces the result, reason and exception together, so a call with only a result clears any
    /// earlier reason and exception.
    /// </summary>
    public void WriteResult(OperationResult result, string? reason = null, Exception? ex = null)
    {
        this.Result = result;
        this.ResultReason = reason;
        this.Exception = ex;
    }

    public void WriteBeginTime() => this.BeginTime = DateTime.Now;
    public void WriteEndTime() => this.EndTime = DateTime.Now;
}

class OperationLogItemWriter : ICommandLogItemWriter
{
    private OperationLogItem commandLogItem;
    
    public OperationLogItemWriter(OperationLogItem commandLogItem)
    {
        this.commandLogItem = commandLogItem;
    }
    
    public void Success() => this.WriteResult(OperationResult.Success);
    /// <summary>
    /// Uses the exception's message when no reason is given; if both are null the reason stays
    /// null.
    /// </summary>
    public void Fail(string? reason, Exception? ex) => this.WriteResult(OperationResult.Failed, reason ?? ex?.Message, ex);
    public void Skip(string? reason) => this.WriteResult(OperationResult.Skipped, reason);
    
    private void WriteResult(OperationResult result, string? reason = null, Exception? ex = null)
    {
        this.commandLogItem.WriteResult(result, reason, ex);
    }
    
    public void WriteData(string section, string name, string value) => this.commandLogItem.WriteData(section, name, value);
}
