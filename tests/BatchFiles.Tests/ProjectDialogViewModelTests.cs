/*
 * Exercises the project dialog's view models. OperationsViewModel adds, duplicates, deletes, moves
 * and saves favourite operations, and OperationViewModel rebuilds parameters when the command
 * changes. The parameter view models read and write target and filter values. Operations are told
 * apart by their FindString, and Order counts from 1. The favourite commands read and write
 * AppSettings.Default.
 */
using System.ComponentModel;
using BatchFiles.Models;
using BatchFiles.Models.OperationCommands;
using BatchFiles.OperationCommands;
using BatchFiles.ViewModels;
using BatchFiles.ViewModels.Messaging;
using MyLibrary.Mvvm.Messaging;

namespace BatchFiles.Tests;

public class ProjectDialogViewModelTests
{
    // The favourites of the project dialog come from the settings that App.OnStartup sets.
    static ProjectDialogViewModelTests() => AppSettings.SetDefaultInstance(new AppSettings(true));

    private readonly Messenger messenger = new();

    /// <summary>
    /// Wraps one ReplaceFileName operation per find string, in the given order, in a project view
    /// model.
    /// </summary>
    private static BatchProjectViewModel CreateProject(params string[] findStrings)
    {
        var project = new BatchProject();
        foreach (var findString in findStrings) project.Operations.Add(EngineTests.CreateOperation<ReplaceFileNameCommand>(("FindString", findString)));
        return new BatchProjectViewModel(project);
    }

    private static string[] FindStrings(BatchProjectViewModel project) => project.Operations.Select(operation => (string)operation.Model.Parameters["FindString"]).ToArray();

    /// <summary>
    /// Replaces the whole selection with the items at the given indices.
    /// </summary>
    private static void Select(BatchProjectViewModel project, params int[] indices)
    {
        project.Operations.DeselectAllItems();
        foreach (var index in indices) project.Operations[index].IsSelected = true;
    }

    [Fact]
    public void Operations_AddDeleteDuplicateAndMove()
    {
        var project = CreateProject("a", "b", "c");
        var operations = new OperationsViewModel(this.messenger, project);

        Select(project, 0, 2);
        // Copies of a and c are appended and selected, so the last item is selected and MoveDown
        // is disabled.
        operations.DuplicateCommand.Execute(null);
        Assert.Equal(["a", "b", "c", "a", "c"], FindStrings(project));
        Assert.Equal([4, 5], project.Operations.SelectedItems.Select(operation => operation.Order));
        Assert.False(operations.MoveDownCommand.CanExecute(null));

        // Each selected item moves up one place.
        operations.MoveUpCommand.Execute(null);
        Assert.Equal(["a", "b", "a", "c", "c"], FindStrings(project));

        Select(project, 0);
        operations.MoveDownCommand.Execute(null);
        Assert.Equal(["b", "a", "a", "c", "c"], FindStrings(project));

        Select(project, 1, 2);
        // After the two a items are deleted, the item now at Order 2 is selected.
        operations.DeleteCommand.Execute(null);
        Assert.Equal(["b", "c", "c"], FindStrings(project));
        Assert.Equal(2, Assert.Single(project.Operations.SelectedItems).Order);

        // The new no-op operation is appended and becomes the current operation.
        operations.AddCommand.Execute(null);
        Assert.IsType<NoOperationCommand>(project.CurrentOperation!.Command);
        Assert.Equal(4, project.CurrentOperation.Order);
    }

    [Fact]
    public void Favorites_SaveAsLoadAndSave()
    {
        var project = CreateProject("a", "b");
        var operations = new OperationsViewModel(this.messenger, project);
        // The input dialog answers with the suggested name plus " (a)".
        this.messenger.Register<object, ShowInputDialogBoxMessage>(this, (_, message) => message.Reply(message.DefaultInputValue + " (a)"));
        Select(project, 0);

        // The suggested name is the command's display name, and the new favourite is appended
        // last.
        operations.SaveFavoriteAsCommand.Execute(null);
        var favorite = operations.Favorites[^1];
        Assert.Equal("ファイルの名前を置き換える (a)", favorite.Name);

        Select(project, 1);
        // Loading replaces the selected operation b with a copy of the favourite a.
        operations.LoadFavoriteCommand.Execute(favorite);
        Assert.Equal(["a", "a"], FindStrings(project));

        project.CurrentOperation!.Parameters.Single(parameter => parameter.Key == "FindString").Value = "x";
        // Saving writes the current operation's FindString x into the favourite held by the
        // settings.
        operations.SaveFavoriteCommand.Execute(favorite);
        Assert.Equal("x", AppSettings.Default.FavoriteOperations[^1].Operation!.Parameters["FindString"]);
        Assert.Equal(["a", "x"], FindStrings(project));
        // Loading the first entry is refused with InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => operations.LoadFavoriteCommand.Execute(operations.Favorites[0]));
    }

    [Fact]
    public void ChangingTheCommand_RebuildsParametersWithItsDefaults()
    {
        var operation = new OperationViewModel(EngineTests.CreateOperation<ReplaceFileNameCommand>(("FindString", "a")));
        var changes = 0;
        operation.TestParameterChanged += (_, _) => changes++;

        // Switching to CopyFile rebuilds the parameter list: Target and Filter come first, then
        // the command's own parameters, with Overwrite set to false.
        operation.Command = OperationCommandExtensions.GetCommand(typeof(CopyFileCommand))!;

        Assert.Equal(["Target", "Filter", "DirectoryPath", "Overwrite"], operation.Parameters.Select(parameter => parameter.Key));
        Assert.Equal(["DirectoryPath"], operation.TestParameters.Select(parameter => parameter.Key));
        Assert.Equal([ParameterType.OperationDefined, ParameterType.OperationDefined, ParameterType.DirectoryPath, ParameterType.Boolean], operation.Parameters.Select(parameter => parameter.Type));
        Assert.Equal(false, operation.Model.Parameters["Overwrite"]);
        // The rebuild raises TestParameterChanged once, and editing a test parameter raises it
        // again.
        Assert.Equal(1, changes);

        operation.TestParameters[0].Value = "out";
        Assert.Equal(2, changes);
        // Assigning the same command keeps the values already set.
        operation.Command = operation.Command;
        Assert.Equal("out", operation.Model.Parameters["DirectoryPath"]);
    }

    [Fact]
    public void TargetAndFilterParameters_ReadAndWriteThroughTheirAccessors()
    {
        var operation = new OperationViewModel(EngineTests.CreateOperation<CopyFileCommand>());
        var target = operation.Parameters.Single(parameter => parameter.Key == "Target");
        var filter = operation.Parameters.Single(parameter => parameter.Key == "Filter");

        // Each accessor writes through to the OperationTarget or FileFilter value stored in the
        // model.
        target.TargetTypeValue = OperationTargetType.GrandchildFiles;
        target.TargetSortPropertyValue = TargetFileSortProperty.Size;
        target.TargetSortDirectionValue = ListSortDirection.Descending;
        filter.FilterTypeValue = FileFilterType.Directory;
        filter.FilterPatternValue = "*.jpg;*.png";

        var targetValue = (OperationTarget)operation.Model.Parameters["Target"];
        Assert.Equal((OperationTargetType.GrandchildFiles, TargetFileSortProperty.Size, ListSortDirection.Descending), (targetValue.Type, targetValue.SortProperty, targetValue.SortDirection));
        var filterValue = (FileFilter)operation.Model.Parameters["Filter"];
        Assert.Equal((FileFilterType.Directory, "*.jpg;*.png"), (filterValue.FilterType, filterValue.FilterPattern));
        // TestResult isn't offered as a sort key for a target.
        Assert.DoesNotContain(TargetFileSortProperty.TestResult, target.TargetSortPropertyAllValues);
        // The accessors for the other kind of parameter throw InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => filter.TargetTypeValue);
        Assert.Throws<InvalidOperationException>(() => operation.Parameters.Single(parameter => parameter.Key == "Overwrite").FilterPatternValue);
    }
}
