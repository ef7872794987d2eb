/*
 * A mutable pair of a sort property and a direction, compared by value. The == operator accepts
 * nullable operands: two nulls are equal, and a null never equals a value.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace BatchFiles.Models;

internal struct FileSortOptions
{
  public TargetFileSortProperty Property;
  public ListSortDirection Direction;

  public FileSortOptions(TargetFileSortProperty property, ListSortDirection direction)
  {
    this.Property = property;
    this.Direction = direction;
  }

  /// <summary>
  /// Any object that is not a FileSortOptions becomes null through the as-cast and compares
  /// unequal.
  /// </summary>
  public override bool Equals([NotNullWhen(true)] object? obj) => this.Equals(obj as FileSortOptions?);

  public bool Equals(FileSortOptions? obj)
  {
    if (!obj.HasValue)
      return false;
    return this.Property == obj.Value.Property && this.Direction == obj.Value.Direction;
  }

  public override int GetHashCode() => (this.Property, this.Direction).GetHashCode();

  public static bool operator ==(FileSortOptions? x, FileSortOptions? y) => x.HasValue ? x.Equals(y) : !y.HasValue;

  public static bool operator !=(FileSortOptions? x, FileSortOptions? y) => !(x == y);
}
