/*
 * An immutable pair of a filter type and a name pattern; the parameterless constructor sets no
 * type filter and an empty pattern, so every entry passes.
 */
namespace BatchFiles.Models;

internal readonly struct FileFilter
{
  public FileFilter()
  {
    this.FilterType = FileFilterType.None;
    this.FilterPattern = string.Empty;
  }

  public FileFilter(FileFilterType filterType, string filterPattern)
  {
    this.FilterType = filterType;
    this.FilterPattern = filterPattern;
  }

  public FileFilterType FilterType { get; }

  public string FilterPattern { get; }
}
