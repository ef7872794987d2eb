/*
 * Orders file system entries by the property and direction in Options, for use when sorting
 * sub-file lists. When the chosen property gives a tie, an ordinal name comparison decides, and a
 * descending direction negates the final result.
 */
using MyLibrary;
using System.ComponentModel;
using System.IO;

namespace BatchFiles.Models;

internal class FileComparer : IComparer<FileSystemInfo>
{
  public FileSortOptions Options { get; set; }

  public int Compare(FileSystemInfo? x, FileSystemInfo? y)
  {
    // Both arguments must be non-null.
    if (x == null || y == null)
      throw ExceptionExtensions.CreateArgumentExceptionForDebug($"x か y に null を指定しました (x: {x}、y: {y})。");
    int result;
    switch (this.Options.Property)
    {
      case TargetFileSortProperty.Name:
        result = string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        break;
      case TargetFileSortProperty.Type:
        // Compares the labels from GetType, so for example a .log file's label sorts before a .txt
        // file's label.
        result = string.Compare(GetType(x), GetType(y), StringComparison.Ordinal);
        if (result == 0)
          result = string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        break;
      case TargetFileSortProperty.Location:
        // Any entry that is not a DirectoryInfo is treated as a FileInfo. Parents are compared by
        // full path with the culture-sensitive default comparison, and a missing parent gives
        // null, which sorts first.
        DirectoryInfo? xParent = x is DirectoryInfo xDirectory ? xDirectory.Parent : ((FileInfo) x).Directory;
        DirectoryInfo? yParent = y is DirectoryInfo yDirectory ? yDirectory.Parent : ((FileInfo) y).Directory;
        result = string.Compare(xParent?.FullName, yParent?.FullName);
        if (result == 0)
          result = string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        break;
      case TargetFileSortProperty.Size:
        // Directories count as size 0, and on equal sizes a directory comes before a file. For
        // example, a directory and an empty file both have size 0, so the directory sorts first in
        // ascending order.
        long xLength = x is DirectoryInfo ? 0L : ((FileInfo) x).Length;
        long yLength = y is DirectoryInfo ? 0L : ((FileInfo) y).Length;
        if (xLength < yLength)
          result = -1;
        else if (xLength == yLength)
          result = 0;
        else
          result = 1;
        if (result == 0)
        {
          (Type X, Type Y) types = (x.GetType(), y.GetType());
          if (types == (typeof(DirectoryInfo), typeof(FileInfo)))
            result = -1;
          else if (types == (typeof(DirectoryInfo), typeof(DirectoryInfo)) || types == (typeof(FileInfo), typeof(FileInfo)))
            result = 0;
          else
            result = 1;
        }
        if (result == 0)
          result = string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        break;
      case TargetFileSortProperty.CreationTime:
        result = DateTime.Compare(x.CreationTime, y.CreationTime);
        if (result == 0)
          result = string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        break;
      case TargetFileSortProperty.LastWriteTime:
        result = DateTime.Compare(x.LastWriteTime, y.LastWriteTime);
        if (result == 0)
          result = string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        break;
      default:
        throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"サポートしていないプロパティで判断しようとしました (プロパティ: {this.Options.Property})。");
    }
    // The negation also reverses the name tie-breaks.
    return this.Options.Direction == ListSortDirection.Ascending ? result : -result;
  }

  /// <summary>
  /// Returns the label used by the Type sort. Folders get one fixed text. Files get their extension
  /// followed by a suffix, or a plain file label when they have no extension.
  /// </summary>
  internal static string GetType(FileSystemInfo file)
  {
    if (file is DirectoryInfo)
      return "フォルダー";
    return ((FileInfo) file).Extension != string.Empty ? $"{((FileInfo) file).Extension} ファイル" : "ファイル";
  }
}
