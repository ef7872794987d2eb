/*
 * Holds a named list of operations that can be deep-copied or turned into a task over a list of
 * files, plus a comparer that orders projects by name.
 */
using MyLibrary.Mvvm;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json.Serialization;

namespace BatchFiles.Models;

internal class BatchProject
{
    public BatchProject()
    {
        Operations = new ObservableCollection<Operation>();
    }

    /// <summary>
    /// Lets the deserializer supply the list, since Operations has no setter.
    /// </summary>
    [JsonConstructor]
    public BatchProject(ObservableCollection<Operation> operations)
    {
        Operations = operations;
    }

    public string? Name { get; set; }

    public string? Description { get; set; }

    public ObservableCollection<Operation> Operations { get; }

    public BatchProjectTask CreateTask(IList<FileSystemInfo> files)
    {
        // Passes this project's own Operations collection.
        return new BatchProjectTask(Operations, files);
    }

    public BatchProject DeepCopy()
    {
        var copy = new BatchProject();
        copy.CopyFrom(this);
        return copy;
    }

    public void CopyFrom(BatchProject source)
    {
        Name = source.Name;
        Description = source.Description;

        Operations.Clear();
        foreach (var operation in source.Operations)
        {
            Operations.Add((Operation)operation.DeepCopy());
        }
    }
}

internal class BatchProjectComparer : IComparer<BatchProject>
{
    public int Compare(BatchProject? x, BatchProject? y)
    {
        // Null projects sort first; otherwise names compare ordinally with null treated as empty,
        // so B sorts before a.
        return
            x == null ? (y == null ? 0 : -1) :
            y == null ? 1 :
            string.Compare(x.Name ?? string.Empty, y.Name ?? string.Empty, StringComparison.Ordinal);
    }
}
