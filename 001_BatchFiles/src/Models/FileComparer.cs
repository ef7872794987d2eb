using MyLibrary;
using System.ComponentModel;
using System.IO;

namespace BatchFiles.Models;

internal class FileComparer : IComparer<FileSystemInfo>
{
  public FileSortOptions Options { get; set; }

  /// <summary>
  /// The result of every property is flipped for Descending, tie-breaks included, so names also
  /// reverse.
  /// </summary>
  public int Compare(FileSystemInfo? x, FileSystemInfo? y)
  {
    if (x == null || y == null)
      throw ExceptionExtensions.CreateArgumentExceptionForDebug($"x か y に null を指定しました (x: {x}、y: {y})。");
    int num1;
    switch (this.Options.Property)
    {
      case TargetFileSortProperty.Name:
        num1 = string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        break;
      case TargetFileSortProperty.Type:
        num1 = string.Compare(FileComparer.GetType(x), FileComparer.GetType(y), StringComparison.Ordinal);
        if (num1 == 0)
          num1 = string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        break;
      case TargetFileSortProperty.Location:
        // Any non-directory entry is cast to FileInfo; another FileSystemInfo subtype would throw.
        DirectoryInfo? directoryInfo1 = x is DirectoryInfo xDirectory ? xDirectory.Parent : ((FileInfo) x).Directory;
        DirectoryInfo? directoryInfo2 = y is DirectoryInfo yDirectory ? yDirectory.Parent : ((FileInfo) y).Directory;
        string? fullName1 = directoryInfo1?.FullName;
        string? fullName2 = directoryInfo2?.FullName;
        // Unlike the ordinal name tie-break, directory paths use culture-sensitive comparison.
        num1 = string.Compare(fullName1, fullName2);
        if (num1 == 0)
          num1 = string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        break;
      case TargetFileSortProperty.Size:
        // Directories count as size 0; on equal size folders sort before files and then by name.
        long num2 = x is DirectoryInfo ? 0L : ((FileInfo) x).Length;
        long num3 = y is DirectoryInfo ? 0L : ((FileInfo) y).Length;
        if (num2 < num3)
          num1 = -1;
        else if (num2 == num3)
          num1 = 0;
        else
          num1 = 1;
        if (num1 == 0)
        {
          (Type X, Type Y) types = (x.GetType(), y.GetType());
          if (types == (typeof (DirectoryInfo), typeof (FileInfo)))
            num1 = -1;
          else if (types == (typeof (DirectoryInfo), typeof (DirectoryInfo)) || types == (typeof (FileInfo), typeof (FileInfo)))
            num1 = 0;
          else
            num1 = 1;
        }
        if (num1 == 0)
          num1 = string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        break;
      case TargetFileSortProperty.CreationTime:
        num1 = DateTime.Compare(x.CreationTime, y.CreationTime);
        if (num1 == 0)
          num1 = string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        break;
      case TargetFileSortProperty.LastWriteTime:
        num1 = DateTime.Compare(x.LastWriteTime, y.LastWriteTime);
        if (num1 == 0)
          num1 = string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        break;
      default:
        throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"サポートしていないプロパティで判断しようとしました (プロパティ: {this.Options.Property})。");
    }
    int num4 = num1;
    return this.Options.Direction == ListSortDirection.Ascending ? num4 : -num4;
  }

  internal static string GetType(FileSystemInfo file)
  {
    if (file is DirectoryInfo)
      return "フォルダー";
    // Extension text is compared ordinally, so ".TXT" and ".txt" form different groups.
    return ((FileInfo) file).Extension != string.Empty ? $"{((FileInfo) file).Extension} ファイル" : "ファイル";
  }
}
