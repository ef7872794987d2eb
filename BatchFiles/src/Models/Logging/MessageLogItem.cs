/*
 * Log entry holding a message and the local time it was created; WriteTime can restamp that time
 * later.
 */
namespace BatchFiles.Models.Logging;

class MessageLogItem : ITaskLogItem
{
    public MessageLogItem(string message)
    {
        this.Message = message;
        this.WriteTime();
    }

    public string Message { get; }
    public DateTime Time { get; private set; }

    public void WriteTime() => this.Time = DateTime.Now;
}
