/*
 * Records a command's data entries by section and name, and its outcome: success, failure with an
 * exception, or skip.
 */
namespace BatchFiles.OperationCommands;

public interface ICommandLogItemWriter
{
    void WriteData(string section, string name, string value);

    void Success();

    /// <summary>
    /// 失敗を記録します。
    /// </summary>
    /// <param name="reason">失敗をしたときの理由。</param>
    /// <param name="ex">失敗の原因となった例外を返します。</param>
    void Fail(string reason, Exception ex);

    void Skip(string reason);
}
