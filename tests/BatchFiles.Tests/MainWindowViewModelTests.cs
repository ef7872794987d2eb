/*
 * Drives the main window's view models without any UI. Handlers registered on a Messenger answer
 * the dialog messages with fixed replies, and the tests check list order, selection and which
 * commands can run after each command. Projects stay sorted by BatchProjectComparer through new,
 * duplicate, edit and delete. Target files are added once per path and can be sorted by column,
 * reordered by hand and removed.
 */
using System.ComponentModel;
using BatchFiles.Models;
using BatchFiles.ViewModels;
using BatchFiles.ViewModels.Messaging;
using MyLibrary;
using MyLibrary.Mvvm.Messaging;

namespace BatchFiles.Tests;

public sealed class MainWindowViewModelTests : IDisposable
{
    private readonly DirectoryInfo root = Directory.CreateTempSubdirectory("BatchFilesTests");
    /// <summary>
    /// Handlers are registered with the test as recipient, and this one instance is passed to every
    /// view model a test builds.
    /// </summary>
    private readonly Messenger messenger = new();

    public void Dispose() => this.root.Delete(true);

    private static string[] Names<T>(IEnumerable<T> items, Func<T, string> name) => items.Select(name).ToArray();

    [Fact]
    public void Projects_CreateDuplicateAndDelete_KeepTheListSortedAndSelected()
    {
        var projects = new SortedObservableCollection<BatchProject> { Comparer = new BatchProjectComparer() };
        projects.Add(new BatchProject { Name = "b" });
        var viewModel = new BatchProjectsViewModel(this.messenger, projects);
        // The empty queue at the end checks that exactly three dialog requests were made.
        var answers = new Queue<string?>(["a", null, "c"]);
        this.messenger.Register<object, ShowBatchProjectDialogBoxMessage>(this, (_, message) =>
        {
            // Answers as the dialog does on OK with the edited name; null stands for Cancel.
            if (answers.Dequeue() is string name)
            {
                message.BatchProject.Name = name;
                message.Reply(message.BatchProject);
            }
        });

        // The new project a sorts ahead of b, becomes the only selected item and starts with one
        // no-op operation.
        viewModel.NewCommand.Execute(null);
        Assert.Equal(["a", "b"], Names(viewModel.Items, item => item.Name));
        Assert.Equal("a", Assert.Single(viewModel.Items.SelectedItems).Name);
        Assert.IsType<BatchFiles.Models.OperationCommands.NoOperationCommand>(Assert.Single(projects[0].Operations).Command);

        viewModel.Items[1].IsSelected = true;
        viewModel.Items[0].IsSelected = false;
        // The copy takes the source name plus the suffix and is selected in place of the source.
        viewModel.DuplicateCommand.Execute(null);
        Assert.Equal(["a", "b", "b - コピー"], Names(viewModel.Items, item => item.Name));
        Assert.Equal("b - コピー", Assert.Single(viewModel.Items.SelectedItems).Name);

        // Editing renames the selected copy to c, and the list sorts itself again.
        viewModel.EditCommand.Execute(null);
        Assert.Equal(["a", "b", "c"], Names(viewModel.Items, item => item.Name));
        Assert.Equal("c", Assert.Single(viewModel.Items.SelectedItems).Name);

        viewModel.Items[0].IsSelected = true;
        // With a and c selected, each gets its own copy, and only the copies stay selected.
        viewModel.DuplicateCommand.Execute(null);
        Assert.Equal(["a", "a - コピー", "b", "c", "c - コピー"], Names(viewModel.Items, item => item.Name));
        Assert.Equal(["a - コピー", "c - コピー"], Names(viewModel.Items.SelectedItems, item => item.Name));

        // Deleting the two copies leaves c selected.
        viewModel.DeleteCommand.Execute(null);
        Assert.Equal(["a", "b", "c"], Names(viewModel.Items, item => item.Name));
        Assert.Equal("c", Assert.Single(viewModel.Items.SelectedItems).Name);
        Assert.Empty(answers);

        // Projects handed over together with the comparer are sorted at once.
        Assert.Equal(["a", "b"], Names(new SortedObservableCollection<BatchProject>(new List<BatchProject> { new() { Name = "b" }, new() { Name = "a" } }, new BatchProjectComparer()), project => project.Name!));
    }

    private TargetFilesViewModel CreateTargetFiles(params string[] names)
    {
        // Each file's content is as long as its name, so sizes follow name length: a.txt is 5
        // bytes, bb.txt 6 and ccc.txt 7.
        foreach (var name in names) File.WriteAllText(Path.Combine(this.root.FullName, name), new string('x', name.Length));
        var viewModel = new TargetFilesViewModel(this.messenger);
        // The open-file dialog answers with the full paths of the given names, which
        // OpenFilesCommand then adds.
        this.messenger.Register<object, ShowOpenFileDialogBoxMessage>(this, (_, message) => message.Reply(names.Select(name => Path.Combine(this.root.FullName, name)).ToArray()));
        viewModel.OpenFilesCommand.Execute(null);
        return viewModel;
    }

    [Fact]
    public void TargetFiles_RegisterFilesAndFoldersOnce()
    {
        Directory.CreateDirectory(Path.Combine(this.root.FullName, "d"));
        var viewModel = this.CreateTargetFiles("a.txt", "b.txt");
        string[] folders = [Path.Combine(this.root.FullName, "d"), Path.Combine(this.root.FullName, "missing"), Path.Combine(this.root.FullName, "a.txt")];
        this.messenger.Register<object, ShowOpenFolderDialogBoxMessage>(this, (_, message) => message.Reply(folders));

        // The folder list holds d, a missing path and the already added a.txt. Only d is added,
        // and the second file open and the drop add nothing new.
        viewModel.OpenDirectoriesCommand.Execute(null);
        viewModel.OpenFilesCommand.Execute(null);
        viewModel.DropFilesCommand.Execute(new[] { Path.Combine(this.root.FullName, "b.txt"), Path.Combine(this.root.FullName, "d") });

        Assert.Equal(["a.txt", "b.txt", "d"], Names(viewModel.Items, item => item.Name));
        Assert.Equal("d", Assert.Single(viewModel.Items.SelectedItems).Name);
        Assert.IsType<DirectoryInfo>(viewModel.ModelItems[2].FileSystemInfo);
    }

    [Fact]
    public void TargetFiles_SortByAColumnThenReverse()
    {
        var viewModel = this.CreateTargetFiles("bb.txt", "a.txt", "ccc.txt");
        // Deselecting bb.txt leaves a.txt and ccc.txt selected, so the test can check that the
        // selection follows the items through sorting.
        viewModel.Items[0].IsSelected = false;

        viewModel.SortCommand.Execute(TargetFileSortProperty.Name);
        Assert.Equal(["a.txt", "bb.txt", "ccc.txt"], Names(viewModel.Items, item => item.Name));
        Assert.Equal(ListSortDirection.Ascending, viewModel.ColumnInfos[TargetFileSortProperty.Name].SortDirection);

        // Sorting by the same column again reverses the order.
        viewModel.SortCommand.Execute(TargetFileSortProperty.Name);
        Assert.Equal(["ccc.txt", "bb.txt", "a.txt"], Names(viewModel.Items, item => item.Name));
        Assert.Equal(ListSortDirection.Descending, viewModel.ColumnInfos[TargetFileSortProperty.Name].SortDirection);
        Assert.Equal(["a.txt", "ccc.txt"], Names(viewModel.Items.SelectedItems, item => item.Name).Order());

        // Sorting by another column clears the first column's direction; by size the order is 5, 6
        // and 7 bytes.
        viewModel.SortCommand.Execute(TargetFileSortProperty.Size);
        Assert.Equal(["a.txt", "bb.txt", "ccc.txt"], Names(viewModel.Items, item => item.Name));
        Assert.Null(viewModel.ColumnInfos[TargetFileSortProperty.Name].SortDirection);
        // The parameter must be a TargetFileSortProperty, so a string is rejected.
        Assert.Throws<ArgumentException>(() => viewModel.SortCommand.Execute("Name"));
    }

    [Fact]
    public void TargetFiles_MoveUpAndDown_ReleaseTheSort()
    {
        var viewModel = this.CreateTargetFiles("a.txt", "b.txt", "c.txt");
        viewModel.SortCommand.Execute(TargetFileSortProperty.Name);
        viewModel.Items.DeselectAllItems();
        viewModel.Items[2].IsSelected = true;
        // The last item can't move down.
        Assert.False(viewModel.MoveDownCommand.CanExecute(null));

        // Moving an item by hand clears the sort direction.
        viewModel.MoveUpCommand.Execute(null);
        Assert.Equal(["a.txt", "c.txt", "b.txt"], Names(viewModel.Items, item => item.Name));
        Assert.Null(viewModel.ColumnInfos[TargetFileSortProperty.Name].SortDirection);

        viewModel.Items.DeselectAllItems();
        viewModel.Items[0].IsSelected = true;
        viewModel.Items[1].IsSelected = true;
        Assert.False(viewModel.MoveUpCommand.CanExecute(null));
        // The selected block a, c moves down one place as a whole, so a, c, b becomes b, a, c.
        viewModel.MoveDownCommand.Execute(null);
        Assert.Equal(["b.txt", "a.txt", "c.txt"], Names(viewModel.Items, item => item.Name));
    }

    [Fact]
    public void TargetFiles_RemoveSelectsTheNextAndRemoveAllEmpties()
    {
        var viewModel = this.CreateTargetFiles("a.txt", "b.txt", "c.txt", "d.txt");
        viewModel.Items.DeselectAllItems();
        viewModel.Items[1].IsSelected = true;
        viewModel.Items[2].IsSelected = true;

        // After b.txt and c.txt are removed, d.txt, which followed them, is selected.
        viewModel.DeleteCommand.Execute(null);
        Assert.Equal(["a.txt", "d.txt"], Names(viewModel.Items, item => item.Name));
        Assert.Equal("d.txt", Assert.Single(viewModel.Items.SelectedItems).Name);

        // Clearing empties the list, which disables both Clear and Delete.
        viewModel.ClearCommand.Execute(null);
        Assert.Empty(viewModel.Items);
        Assert.False(viewModel.ClearCommand.CanExecute(null));
        Assert.False(viewModel.DeleteCommand.CanExecute(null));
    }
}
