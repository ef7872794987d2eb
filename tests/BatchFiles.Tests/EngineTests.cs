/*
 * Runs the batch engine end to end against real files in a temporary folder for each test. Each
 * test builds operations from a command type and named parameters, then wraps them in a
 * BatchProject task over a list of items. It runs the task and checks the disk, the FileSystemInfo
 * objects the engine changed, the task status and the results in the log. Further tests cover
 * placeholder expansion, target and filter selection, resuming, the Test preview, JSON round trips
 * and first-start settings. Test collections run serially, and other classes change process-wide
 * state such as the default settings and the plugin registry.
 */
using System.ComponentModel;
using System.IO.Compression;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using BatchFiles.Models;
using BatchFiles.Models.Logging;
using BatchFiles.Models.OperationCommands;
using BatchFiles.OperationCommands;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BatchFiles.Tests;

public sealed class EngineTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh temporary folder, and
    /// Dispose deletes it with all its contents.
    /// </summary>
    private readonly DirectoryInfo root = Directory.CreateTempSubdirectory("BatchFilesTests");

    public void Dispose() => this.root.Delete(true);

    private string PathOf(string name) => Path.Combine(this.root.FullName, name);

    /// <summary>
    /// Creates any missing parent folders first, so nested names such as d/inner.txt work; the
    /// returned FileInfo may later be renamed or moved by the engine.
    /// </summary>
    private FileInfo CreateFile(string name, string content = "x")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(this.PathOf(name))!);
        File.WriteAllText(this.PathOf(name), content);
        return new FileInfo(this.PathOf(name));
    }

    /// <summary>
    /// Sorts the entry names so that assertions don't depend on file-system order; the empty
    /// default lists the root itself.
    /// </summary>
    private string[] Names(string directory = "") => Directory.GetFileSystemEntries(this.PathOf(directory)).Select(Path.GetFileName).Order().ToArray()!;

    /// <summary>
    /// Shared with the other test classes: looks up the registered command instance for TCommand,
    /// then sets each parameter by key, so a later duplicate key overwrites an earlier one.
    /// </summary>
    internal static Operation CreateOperation<TCommand>(params (string Key, object Value)[] parameters)
    {
        var operation = new Operation { Command = OperationCommandExtensions.GetCommand(typeof(TCommand))! };
        foreach (var (key, value) in parameters) operation.Parameters[key] = value;
        return operation;
    }

    /// <summary>
    /// Only builds the task; nothing runs until StartAsync, so a test can catch the exception and
    /// then resume the same task.
    /// </summary>
    private static BatchProjectTask CreateTask(IList<FileSystemInfo> files, params Operation[] operations)
    {
        var project = new BatchProject();
        foreach (var operation in operations) project.Operations.Add(operation);
        return project.CreateTask(files);
    }

    private static async Task<BatchProjectTask> RunAsync(IList<FileSystemInfo> files, params Operation[] operations)
    {
        var task = CreateTask(files, operations);
        await task.StartAsync(CancellationToken.None);
        return task;
    }

    /// <summary>
    /// Returns the results of the operation log entries in log order and ignores log entries of
    /// other kinds.
    /// </summary>
    private static OperationResult?[] Results(BatchProjectTask task) => task.LogItems.OfType<OperationLogItem>().Select(item => item.Result).ToArray();

    [Fact]
    public async Task CreateFolderThenRename_NumbersEachOperationFromItsStart()
    {
        var files = new List<FileSystemInfo> { this.CreateFile("a_old.txt"), this.CreateFile("b_old.txt") };

        var task = await RunAsync(files,
            CreateOperation<CreateDirectoryCommand>(("DirectoryPath", "made")),
            CreateOperation<ReplaceFileNameCommand>(("FindString", "old"), ("ReplaceString", "{s:000;1;1}")));

        Assert.Equal(BatchProjectTaskStatus.RanToCompletion, task.Status);
        // The sequence {s:000;1;1} starts at 1 and steps by 1 over the renamed items, so a gets
        // 001 and b gets 002; the folder made by the first operation sits beside them.
        Assert.Equal(["a_001.txt", "b_002.txt", "made"], this.Names());
        // The engine updates the passed FileInfo in place, so it reports the new name.
        Assert.Equal("a_001.txt", files[0].Name);
        Assert.Equal([OperationResult.Success, OperationResult.Skipped, OperationResult.Success, OperationResult.Success], Results(task));
    }

    [Fact]
    public async Task RegexRename_KeepsDollarInPlaceholderValuesLiteral()
    {
        var files = new List<FileSystemInfo> { this.CreateFile("a$1.txt") };

        await RunAsync(files, CreateOperation<ReplaceFileNameByRegexCommand>(("FindString", @"^(.*)\.txt$"), ("ReplaceString", "$1-{FN}.md")));

        // Group 1 captures a$1, and {FN} expands to the name without its extension, also a$1. The
        // $ in that expanded value is copied as is rather than read as a group reference, which
        // gives a$1-a$1.md.
        Assert.Equal(["a$1-a$1.md"], this.Names());
    }

    [Fact]
    public async Task CopyAndMove_PutTheItemIntoTheFolderResolvedFromIt()
    {
        var files = new List<FileSystemInfo> { this.CreateFile("a.txt"), Directory.CreateDirectory(this.PathOf("d")) };
        this.CreateFile("d/inner.txt");

        var task = await RunAsync(files,
            CreateOperation<CopyFileCommand>(("DirectoryPath", "copies")),
            CreateOperation<MoveFileCommand>(("DirectoryPath", this.PathOf("moved"))));

        Assert.Equal(BatchProjectTaskStatus.RanToCompletion, task.Status);
        // The relative folder copies is resolved against each item's parent, here the root, and
        // copying the folder d brings its contents along.
        Assert.Equal(["a.txt", "d"], this.Names("copies"));
        Assert.Equal(["inner.txt"], this.Names("copies/d"));
        Assert.Equal(["a.txt", "d"], this.Names("moved"));
        // Moving the folder rewrites the DirectoryInfo in the list to its new location.
        Assert.Equal(this.PathOf("moved/d"), files[1].FullName);
    }

    [Fact]
    public async Task ExpandArchive_ExtractsZipFilesAndSkipsOthers()
    {
        this.CreateFile("content/x.txt", "zipped");
        ZipFile.CreateFromDirectory(this.PathOf("content"), this.PathOf("a.zip"));
        var files = new List<FileSystemInfo> { new FileInfo(this.PathOf("a.zip")), this.CreateFile("b.txt") };

        var task = await RunAsync(files, CreateOperation<ExpandArchiveCommand>(("DirectoryPath", "out")));

        Assert.Equal("zipped", File.ReadAllText(this.PathOf("out/x.txt")));
        // Only a.zip is extracted; b.txt is logged as Skipped and the run doesn't fail.
        Assert.Equal([OperationResult.Success, OperationResult.Skipped], Results(task));
    }

    [Fact]
    public async Task ExecuteApp_PassesExpandedArgumentsAndThePasswordButLogsItMasked()
    {
        var files = new List<FileSystemInfo> { this.CreateFile("a.txt") };

        var task = await RunAsync(files, CreateOperation<ExecuteAppCommand>(
            ("AppFilePath", "/bin/sh"), ("WorkDirectory", "."),
            ("Arguments", "-c \"echo {fn} {p} > {FN}.out\""),
            ("Password", CipherProvider.Default.Encrypt("secret"))));

        // {fn} gives a.txt, {FN} gives a, and {p} becomes the decrypted password when the app
        // runs, so the shell writes "a.txt secret" to a.out.
        Assert.Equal("a.txt secret\n", File.ReadAllText(this.PathOf("a.out")));
        var data = task.LogItems.OfType<OperationLogItem>().Single().Data;
        // The logged arguments have every other placeholder expanded but keep {p} as written, so
        // the password text never appears in the log.
        Assert.Contains(data, row => row.Item3 == "-c \"echo a.txt {p} > a.out\"");
        Assert.DoesNotContain(data, row => row.Item3?.Contains("secret") == true);

        // A non-zero exit code makes the run throw InvalidOperationException and records the
        // operation as Failed.
        var failing = CreateTask(files, CreateOperation<ExecuteAppCommand>(("AppFilePath", "/bin/sh"), ("Arguments", "-c \"exit 3\"")));
        await Assert.ThrowsAsync<InvalidOperationException>(() => failing.StartAsync(CancellationToken.None));
        Assert.Equal([OperationResult.Failed], Results(failing));
    }

    [Fact]
    public async Task NoOperation_IsPassedOver()
    {
        var files = new List<FileSystemInfo> { this.CreateFile("a.txt") };

        var task = await RunAsync(files, new Operation());

        Assert.Equal(BatchProjectTaskStatus.RanToCompletion, task.Status);
        // A bare Operation adds no operation log entry and changes nothing on disk, yet the task
        // still completes.
        Assert.Empty(Results(task));
        Assert.Equal(["a.txt"], this.Names());
    }

    [Fact]
    public void Placeholders_ExpandFromTheItemAndTheContext()
    {
        this.CreateFile("p/d/child.jpg");
        var file = this.CreateFile("p/photo.jpg");
        var context = new CommandContext(PasswordDecryptor.Default, 4, 2);
        var year = DateTime.Now.Year.ToString();

        // The counters match this trace: {s:000;1;1} with the context's first number 4 gives 1 + 4
        // × 1 = 5, shown as 005, and {s:000} gives the same; {S:0;1;3} with the second number 2
        // gives 1 + 2 × 3 = 7.
        Assert.Equal("photo.jpg|photo|.jpg|p|005005|7", OperationCommandExtensions.SetSpecialStrings(typeof(ReplaceFileNameCommand), "{fn}|{FN}|{fe}|{pn}|{s:000;1;1}{s:000}|{S:0;1;3}", file, context));
        // On a folder, {cn} names its first matching child and {CN} drops that child's extension,
        // while a pattern with no match gives an empty string; both date forms give the current
        // year for a folder just made.
        Assert.Equal("child.jpg|child||" + year + "|" + year, OperationCommandExtensions.SetSpecialStrings(typeof(ReplaceFileNameCommand), "{cn}|{CN:*.jpg}|{cn:*.png}|{fct:yyyy}|{n:yyyy}", new DirectoryInfo(this.PathOf("p/d")), context));
        // {cn} on a file expands to an empty string.
        Assert.Equal("", OperationCommandExtensions.SetSpecialStrings(typeof(ReplaceFileNameCommand), "{cn}", file, context));
    }

    [Fact]
    public async Task TargetAndFilter_PickSortedChildrenGrandchildrenAndMatchingItems()
    {
        var directory = Directory.CreateDirectory(this.PathOf("d"));
        foreach (var name in new[] { "d/a.txt", "d/b.txt", "d/c.log", "d/e.png", "g/g1/x.txt", "g/g2/y.txt", "f/a.txt", "f/b.log", "f/c.png" }) this.CreateFile(name);
        Directory.CreateDirectory(this.PathOf("d/sub"));
        Directory.CreateDirectory(this.PathOf("f/sub.txt"));
        // Every rename puts the running number {S:0;1;1} in front of the name, so the numbers show
        // the order in which matching items were processed.
        var rename = (OperationTarget target, FileFilter filter) => CreateOperation<ReplaceFileNameByRegexCommand>(("FindString", "^"), ("ReplaceString", "{S:0;1;1}_"), ("Target", target), ("Filter", filter));

        // The children of d are sorted by name in descending order and limited to files matching
        // either pattern, so c.log, b.txt and a.txt get 1_, 2_ and 3_; e.png and the folder sub
        // keep their names.
        await RunAsync([directory], rename(new(OperationTargetType.ChildFiles, TargetFileSortProperty.Name, ListSortDirection.Descending), new(FileFilterType.File, "*.txt;*.log")));
        // The grandchildren in g1 and g2 share one counter, so x.txt gets 1 and y.txt gets 2.
        await RunAsync([new DirectoryInfo(this.PathOf("g"))], rename(new(OperationTargetType.GrandchildFiles, TargetFileSortProperty.Name, ListSortDirection.Ascending), new()));
        var items = new List<FileSystemInfo>(new DirectoryInfo(this.PathOf("f")).GetFileSystemInfos().OrderBy(item => item.Name));
        // With the default target the listed items themselves are renamed; c.png fails the pattern
        // and sub.txt is a folder, so neither takes a number.
        await RunAsync(items, rename(new(), new(FileFilterType.File, "*.txt;*.log")));

        Assert.Equal(["1_c.log", "2_b.txt", "3_a.txt", "e.png", "sub"], this.Names("d"));
        Assert.Equal(["1_x.txt"], this.Names("g/g1"));
        Assert.Equal(["2_y.txt"], this.Names("g/g2"));
        Assert.Equal(["1_a.txt", "2_b.log", "c.png", "sub.txt"], this.Names("f"));
    }

    [Fact]
    public async Task FailedRun_ResumesWithTheNextItem()
    {
        var files = new List<FileSystemInfo> { this.CreateFile("a.txt"), this.CreateFile("b.txt") };
        this.CreateFile("out/a.txt", "old");
        var task = CreateTask(files, CreateOperation<CopyFileCommand>(("DirectoryPath", "out")));

        // out/a.txt already exists and Overwrite is unset, so the first copy throws; the task
        // stops as Canceled with its index still on the failed item.
        await Assert.ThrowsAnyAsync<IOException>(() => task.StartAsync(CancellationToken.None));
        Assert.Equal(BatchProjectTaskStatus.Canceled, task.Status);
        Assert.Equal(0, task.CurrentFileIndex);

        // Resuming moves past the failed item and copies b.txt, and the old out/a.txt is kept.
        await task.ResumeNextAsync(CancellationToken.None);

        Assert.Equal(BatchProjectTaskStatus.RanToCompletion, task.Status);
        Assert.Equal([OperationResult.Failed, OperationResult.Success], Results(task));
        Assert.Equal("old", File.ReadAllText(this.PathOf("out/a.txt")));
        Assert.True(File.Exists(this.PathOf("out/b.txt")));
        // A completed task can't be resumed again.
        await Assert.ThrowsAsync<InvalidOperationException>(() => task.ResumeNextAsync(CancellationToken.None));

        // A folder whose children cannot be listed fails as one item, so the run resumes at the next.
        this.CreateFile("d/c.txt");
        var children = new OperationTarget(OperationTargetType.ChildFiles, TargetFileSortProperty.None, ListSortDirection.Ascending);
        // The folder gone doesn't exist, so listing its children throws for that item alone; after
        // resuming, c.txt in d is renamed to e.txt.
        task = CreateTask([new DirectoryInfo(this.PathOf("gone")), new DirectoryInfo(this.PathOf("d"))], CreateOperation<ReplaceFileNameCommand>(("FindString", "c"), ("ReplaceString", "e"), ("Target", children)));
        await Assert.ThrowsAsync<DirectoryNotFoundException>(() => task.StartAsync(CancellationToken.None));
        await task.ResumeNextAsync(CancellationToken.None);
        Assert.Equal(["e.txt"], this.Names("d"));
    }

    [Fact]
    public async Task CanceledRun_StopsAfterTheCurrentItem()
    {
        var files = new List<FileSystemInfo> { this.CreateFile("a.txt"), this.CreateFile("b.txt") };

        var task = CreateTask(files, CreateOperation<ReplaceFileNameCommand>(("FindString", "."), ("ReplaceString", "_")));
        // With a token that is already canceled, the first item is still renamed before the run
        // stops, and a run canceled by the user can't be resumed.
        await task.StartAsync(new CancellationToken(true));

        Assert.Equal(BatchProjectTaskStatus.CanceledByUser, task.Status);
        Assert.Equal(["a_txt", "b.txt"], this.Names());
        await Assert.ThrowsAsync<InvalidOperationException>(() => task.ResumeNextAsync(CancellationToken.None));
    }

    [Fact]
    public void TestPreview_DescribesEachCommandWithoutTouchingTheDisk()
    {
        var file = this.CreateFile("a.txt");
        var context = new CommandContext(PasswordDecryptor.Default, 0, 0);
        // Runs the command's Test preview for a.txt with the given parameters and returns its
        // text, or null.
        string? Preview<TCommand>(params (string Key, object Value)[] parameters)
        {
            var operation = CreateOperation<TCommand>(parameters);
            return operation.Command.Test(file, operation.Parameters, context);
        }

        Assert.Equal("置き換える文字列: b\n新しいファイルの名前: b.txt", Preview<ReplaceFileNameCommand>(("FindString", "a"), ("ReplaceString", "b")));
        Assert.Equal("スキップ (検索する文字列が空です。)", Preview<ReplaceFileNameByRegexCommand>());
        Assert.Equal("失敗 (コピー先のフォルダーのパスが指定されていません。)", Preview<CopyFileCommand>());
        // Moving into the item's own folder leaves the path unchanged, so the preview ends with a
        // skip.
        Assert.EndsWith("スキップ (ファイルのパスが変わりません。)", Preview<MoveFileCommand>(("DirectoryPath", ".")));
        Assert.Equal("スキップ (ZIP 形式の圧縮ファイルではありません。)", Preview<ExpandArchiveCommand>(("DirectoryPath", "out")));
        // A relative folder path is shown resolved against the item's folder.
        Assert.Equal("フォルダーのパス: " + this.PathOf("new"), Preview<CreateDirectoryCommand>(("DirectoryPath", "new")));
        // The preview expands {fn} but shows {p} as written, and the working folder . resolves to
        // the root.
        Assert.Equal($"作業フォルダーのパス: {this.root.FullName}\nアプリケーションの引数: {{p}} a.txt", Preview<ExecuteAppCommand>(("WorkDirectory", "."), ("Arguments", "{p} {fn}")));
        // The delete and no-op commands give no preview text.
        Assert.Null(Preview<DeleteFileCommand>());
        Assert.Null(Preview<NoOperationCommand>());
        // Only a.txt remains, so none of the previews changed the disk.
        Assert.Equal(["a.txt"], this.Names());
    }

    internal static JsonSerializerOptions CreateSerializerOptions()
    {
        // The options that App.OnStartup builds.
        var options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.Create(UnicodeRanges.All) };
        // Enum values are written as camelCase names, and the true flag lets integer values be
        // read as well.
        options.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true));
        options.Converters.Add(new JsonStringObjectConverter());
        return options;
    }

    [Fact]
    public void Project_SurvivesTheJsonRoundTrip()
    {
        var project = new BatchProject { Name = "展開", Description = "説明" };
        project.Operations.Add(CreateOperation<ExpandArchiveCommand>(("DirectoryPath", "out"), ("Overwrite", true),
            ("Target", new OperationTarget(OperationTargetType.ChildFiles, TargetFileSortProperty.Size, ListSortDirection.Descending)),
            ("Filter", new FileFilter(FileFilterType.File, "*.zip"))));
        project.Operations.Add(new Operation());

        var json = JsonSerializer.Serialize(project, CreateSerializerOptions());
        var copy = JsonSerializer.Deserialize<BatchProject>(json, CreateSerializerOptions())!;

        Assert.Contains("\"展開\"", json);
        Assert.Equal("説明", copy.Description);
        Assert.IsType<ExpandArchiveCommand>(copy.Operations[0].Command);
        Assert.IsType<NoOperationCommand>(copy.Operations[1].Command);
        // The parameters compare equal after the round trip, including the typed OperationTarget
        // and FileFilter values.
        Assert.Equal(project.Operations[0].Parameters, copy.Operations[0].Parameters);
        // The copy has a Password parameter although the test set none, and it decrypts to an
        // empty string.
        Assert.Equal(string.Empty, CipherProvider.Default.Decrypt((string)copy.Operations[0].Parameters["Password"]));
        // An unregistered command key deserializes to UnknownCommand and doesn't throw.
        Assert.IsType<UnknownCommand>(JsonSerializer.Deserialize<Operation>("{\"CommandKey\":\"Missing.Command\",\"Parameters\":{}}", CreateSerializerOptions())!.Command);
    }

    [Fact]
    public void FirstStartSettings_HoldSamplesThatCopiesDoNotShare()
    {
        // true asks for the first-start settings with their sample favourites; the third node of
        // the second group is an app-launch sample with an empty password.
        var settings = new AppSettings(true);

        Assert.Equal(["サンプル", "7-Zip のサンプル (7-Zip のインストールが必要)"], settings.FavoriteOperations.Select(node => node.Name));
        var sample = settings.FavoriteOperations[1].Nodes[2].Operation!;
        Assert.IsType<ExecuteAppCommand>(sample.Command);
        Assert.Equal(string.Empty, CipherProvider.Default.Decrypt((string)sample.Parameters["Password"]));

        // DeepCopy shares no nodes or parameter dictionaries, so edits to the copy leave the
        // original's name and FindString unchanged.
        var copy = settings.DeepCopy();
        copy.FavoriteOperations[0].Nodes[0].Name = "changed";
        copy.FavoriteOperations[0].Nodes[0].Operation!.Parameters["FindString"] = "changed";
        Assert.Equal("名前の先頭に文字を挿入する", settings.FavoriteOperations[0].Nodes[0].Name);
        Assert.Equal("^", settings.FavoriteOperations[0].Nodes[0].Operation!.Parameters["FindString"]);

        // CopyFrom takes over the copy's values but keeps node objects of its own.
        settings.CopyFrom(copy);
        Assert.Equal("changed", settings.FavoriteOperations[0].Nodes[0].Name);
        Assert.NotSame(copy.FavoriteOperations[0], settings.FavoriteOperations[0]);
    }
}
