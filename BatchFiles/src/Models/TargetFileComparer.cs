/*
 * Orders TargetFile items for the chosen sort option. Sorting by test result is handled here;
 * every other property is delegated to a wrapped FileComparer, which also stores the options.
 */
using System;
using System.Collections.Generic;

namespace BatchFiles.Models;

using MyLibrary;

/// <summary>
/// 対象のファイルの順序を比較するクラスを表します。
/// </summary>
internal class TargetFileComparer : IComparer<TargetFile>
{
    private FileComparer FileComparer { get; } = new FileComparer();

    /// <summary>
    /// 並べ替えオプションを取得、または設定します。
    /// </summary>
    public FileSortOptions Options
    {
        get
        {
            return this.FileComparer.Options;
        }
        set
        {
            this.FileComparer.Options = value;
        }
    }

    /// <summary>
    /// 対象のファイルの順序を比較し、その相対値を示す符号付き整数を返します。
    /// </summary>
    /// <param name="x">比較する 1 つ目のオブジェクト。</param>
    /// <param name="y">比較する 2 つ目のオブジェクト。</param>
    /// <returns>
    /// 互いに等しい場合は 0、x が y より小さい場合は負の整数、x が y より大きい場合は正の整数。
    /// </returns>
    /// <exception cref="ArgumentException">x か y に Null が指定されました。</exception>
    public int Compare(TargetFile x, TargetFile y)
    {
        if (x is null || y is null)
        {
            throw ExceptionExtensions.CreateArgumentExceptionForDebug($"{nameof(x)} または {nameof(y)} に null を指定しました ({nameof(x)}: {x}、{nameof(y)}: {y})。");
        }

        int result;

        // Test results are compared ordinally, with the file name as tiebreaker. A null TestResult
        // sorts before any text. Descending order negates the result, so the name tiebreaker is
        // reversed as well.
        if (this.Options.Property == TargetFileSortProperty.TestResult)
        {
            result = string.Compare(x.TestResult, y.TestResult, StringComparison.Ordinal);

            // テスト結果が同じ場合は名前で比較します。
            if (result is 0)
            {
                result = string.Compare(x.FileSystemInfo.Name, y.FileSystemInfo.Name, StringComparison.Ordinal);
            }
        }
        else
        {
            // Other properties return FileComparer's result unchanged, so the direction flip below
            // applies only to test-result sorting.
            return this.FileComparer.Compare(x.FileSystemInfo, y.FileSystemInfo);
        }

        if (this.Options.Direction is System.ComponentModel.ListSortDirection.Descending)
        {
            return -result;
        }

        return result;
    }
}
