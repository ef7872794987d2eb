/*
 * Carries the per-file state handed to a command: a password decryptor, the file's overall index
 * and its index within its directory, plus an optional log writer.
 */
namespace BatchFiles.OperationCommands;

public class CommandContext
{
    private ICommandLogItemWriter logWriter;

    /// <summary>
    /// Leaves the log writer null, so any later read of LogWriter throws.
    /// </summary>
    public CommandContext(IPasswordDecryptor passwordDecryptor, int currentFileIndex, int currentFileIndexInDirectory)
    {
        this.PasswordDecryptor = passwordDecryptor;
        this.CurrentFileIndex = currentFileIndex;
        this.CurrentFileIndexInDirectory = currentFileIndexInDirectory;
    }

    public CommandContext(ICommandLogItemWriter logWriter, IPasswordDecryptor passwordDecryptor, int currentFileIndex, int currentFileIndexInDirectory)
    {
        this.logWriter = logWriter;
        this.PasswordDecryptor = passwordDecryptor;
        this.CurrentFileIndex = currentFileIndex;
        this.CurrentFileIndexInDirectory = currentFileIndexInDirectory;
    }

    public ICommandLogItemWriter LogWriter
    {
        // Throws an InvalidOperationException tagged ForDebug when the context was built without a
        // writer, rather than returning null.
        get => this.logWriter ?? throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"{nameof(this.LogWriter)} は設定されていません。");
    }

    public IPasswordDecryptor PasswordDecryptor { get; }

    public int CurrentFileIndex { get; }

    public int CurrentFileIndexInDirectory { get; }
}
