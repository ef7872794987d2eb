/*
 * Gives the display text for each FileFilterType value; any value outside the four handled members
 * yields null.
 */
using MyLibrary;

namespace BatchFiles.Models;

internal class FileFilterTypeConverter : EnumToStringConverter<FileFilterType>
{
  protected override string? ConvertToString(FileFilterType value)
  {
    switch (value)
    {
      case FileFilterType.None:
        return "なし";
      case FileFilterType.Directory:
        return "フォルダーのみ";
      case FileFilterType.EmptyDirectory:
        return "空のフォルダーのみ";
      case FileFilterType.File:
        return "ファイルのみ";
      default:
        return null;
    }
  }
}
