using BatchFiles.Models;
using BatchFiles.Models.OperationCommands;

namespace BatchFiles.Tests;

public sealed class EngineTests : IDisposable
{
    private readonly DirectoryInfo root = Directory.CreateTempSubdirectory("BatchFilesTests");

    public void Dispose() => this.root.Delete(true);

    private FileInfo CreateFile(string name, string content = "x")
    {
        var path = Path.Combine(this.root.FullName, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return new FileInfo(path);
    }

    private static Operation CreateOperation<TCommand>(params (string Key, object Value)[] parameters)
    {
        var operation = new Operation { Command = OperationCommandExtensions.GetCommand(typeof(TCommand))! };
        foreach (var (key, value) in parameters) operation.Parameters[key] = value;
        return operation;
    }

    private static async Task<BatchProjectTask> RunAsync(IList<FileSystemInfo> files, params Operation[] operations)
    {
        var project = new BatchProject();
        foreach (var operation in operations) project.Operations.Add(operation);
        var task = project.CreateTask(files);
        await task.StartAsync(CancellationToken.None);
        return task;
    }

    [Fact]
    public async Task ReplaceFileName_RenamesEachFile()
    {
        var files = new List<FileSystemInfo> { this.CreateFile("a_old.txt"), this.CreateFile("b_old.txt") };

        var task = await RunAsync(files, CreateOperation<ReplaceFileNameCommand>(("FindString", "old"), ("ReplaceString", "new")));

        Assert.Equal(BatchProjectTaskStatus.RanToCompletion, task.Status);
        Assert.Equal(["a_new.txt", "b_new.txt"], this.root.GetFiles().Select(f => f.Name).Order());
        Assert.Equal("a_new.txt", files[0].Name);
    }
}
