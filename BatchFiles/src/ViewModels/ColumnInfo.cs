/*
 * Immutable pair of a target-file sort property and an optional ListSortDirection, which is null
 * when no direction is given.
 */
using System;
using System.ComponentModel;
using BatchFiles.Models;
using MyLibrary;

namespace BatchFiles.ViewModels;

internal readonly struct ColumnInfo {
    /// <summary>
    /// The parameterless constructor is an obsolete error and throws, so code must pass both values
    /// explicitly.
    /// </summary>
    [Obsolete(null, true)]
    public ColumnInfo() {
        throw ExceptionExtensions.CreateNotSupportedExceptionForDebug("ColumnInfo は既定のコンストラクターを使用しません。");
    }

    public ColumnInfo(TargetFileSortProperty property, ListSortDirection? sortDirection) {
        this.Property = property;
        this.SortDirection = sortDirection;
    }

    public TargetFileSortProperty Property { get; }

    public ListSortDirection? SortDirection { get; }
}
