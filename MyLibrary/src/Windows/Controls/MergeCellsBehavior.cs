namespace MyLibrary.Windows.Controls;

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>
/// DataGrid に結合されたセルを表示するための動作ビヘイビアです。
/// </summary>
/// <remarks><see href="https://learn.microsoft.com/windows/apps/design/controls/data-grid">Data grid overview - UWP applications | Microsoft Learn</see> を参考にしました。</remarks>
public class MergeCellsBehavior
{
    /// <summary>
    /// セルのアダプタの管理情報を保持するディクショナリです。
    /// </summary>
    private static Dictionary<DataGrid, List<(MergedCellAdorner Adorner, DataGridCell[] Cells)>> attachingTargets = [];

    /// <summary>
    /// 同じ値が繰り返し出てくるセルを結合するかを取得または設定する依存プロパティです。
    /// </summary>
    /// <remarks><see langword="True"/> で同じ値が繰り返し出てくるセルを結合、<see langword="False"/> でセルの結合を無効にします。デフォルト値は <see langword="False"/> です。</remarks>
    public static readonly DependencyProperty AutoMergeCellsProperty = DependencyProperty.RegisterAttached(
        "AutoMergeCells",
        typeof(bool),
        typeof(MergeCellsBehavior),
        new FrameworkPropertyMetadata(
            false,
            OnAutoMergeCellsChanged));

    /// <summary>
    /// 特定の列の同じ値が繰り返し出てくるセルを結合するかを取得または設定する依存プロパティです。
    /// </summary>
    /// <remarks><see langword="True"/> で同じ値が繰り返し出てくるセルを結合、<see langword="False"/> でセルの結合を無効にします。デフォルト値は <see langword="True"/> です。</remarks>
    public static readonly DependencyProperty AutoMergeColumnCellsProperty = DependencyProperty.RegisterAttached(
        "AutoMergeColumnCells",
        typeof(bool),
        typeof(MergeCellsBehavior),
        new FrameworkPropertyMetadata(true));

    /// <summary>
    /// 同じ値が繰り返し出てくるセルを結合するかを指定する <see cref="AutoMergeCellsProperty"/> の値を取得します。
    /// </summary>
    /// <param name="d">取得対象の依存プロパティオブジェクトです。</param>
    /// <returns><paramref name="d"/> に対応する <see cref="AutoMergeCellsProperty"/> の値です。</returns>
    public static bool GetAutoMergeCells(DependencyObject d)
    {
        return (bool)d.GetValue(AutoMergeCellsProperty);
    }

    /// <summary>
    /// 同じ値が繰り返し出てくるセルを結合するかを指定する <see cref="AutoMergeCellsProperty"/> の値を設定します。
    /// </summary>
    /// <param name="d">設定対象の依存プロパティオブジェクトです。</param>
    /// <param name="value"><see cref="AutoMergeCellsProperty"/> に設定する値です。</param>
    public static void SetAutoMergeCells(DependencyObject d, bool value)
    {
        d.SetValue(AutoMergeCellsProperty, value);
    }

    /// <summary>
    /// 特定の列の同じ値が繰り返し出てくるセルを結合するかを指定する <see cref="AutoMergeColumnCellsProperty"/> の値を取得します。
    /// </summary>
    /// <param name="d">取得対象の依存プロパティオブジェクトです。</param>
    /// <returns><paramref name="d"/> に対応する <see cref="AutoMergeColumnCellsProperty"/> の値です。</returns>
    public static bool GetAutoMergeColumnCells(DependencyObject d)
    {
        return (bool)d.GetValue(AutoMergeColumnCellsProperty);
    }

    /// <summary>
    /// 特定の列の同じ値が繰り返し出てくるセルを結合するかを指定する <see cref="AutoMergeColumnCellsProperty"/> の値を設定します。
    /// </summary>
    /// <param name="d">設定対象の依存プロパティオブジェクトです。</param>
    /// <param name="value"><see cref="AutoMergeColumnCellsProperty"/> に設定する値です。</param>
    public static void SetAutoMergeColumnCells(DependencyObject d, bool value)
    {
        d.SetValue(AutoMergeColumnCellsProperty, value);
    }

    /// <summary>
    /// <see cref="DataGrid"/> から <see cref="AdornerLayer"/> を取得します。
    /// </summary>
    /// <param name="dataGrid">アダプタを表示する <see cref="DataGrid"/> です。</param>
    /// <returns><see cref="AdornerLayer"/> または <see langword="null"/> です。</returns>
    private static AdornerLayer? GetAdornerLayer(DataGrid dataGrid)
    {
        return dataGrid.FindDescendant<ScrollContentPresenter>(true)?.AdornerLayer;
    }

    /// <summary>
    /// <see cref="DataGrid"/> のアダプタをクリアします。
    /// </summary>
    /// <param name="dataGrid">アダプタをクリアする <see cref="DataGrid"/> です。</param>
    private static void ClearAdorners(DataGrid dataGrid)
    {
        // The layer may be null when the grid has no ScrollContentPresenter yet; the cell handlers
        // are still removed so no merged cell keeps reacting to the mouse.
        var layer = GetAdornerLayer(dataGrid);

        foreach ((var adorner, var cells) in attachingTargets[dataGrid])
        {
            if (layer is not null)
            {
                layer.Remove(adorner);
            }

            foreach (var cell in cells)
            {
                cell.MouseEnter -= DataGridCell_MouseEnter;
                cell.MouseLeave -= DataGridCell_MouseLeave;
            }
        }

        // The dictionary entry stays registered after clearing; only the adorner list is emptied,
        // so later UpdateAdorners calls can still add to it.
        attachingTargets[dataGrid].Clear();
    }

    /// <summary>
    /// <see cref="DataGrid"/> のアダプタを更新します。
    /// </summary>
    /// <param name="dataGrid">アダプタを更新する <see cref="DataGrid"/> です。</param>
    private static void UpdateAdorners(DataGrid dataGrid)
    {
        // Old overlays are cleared first so a rebuild never stacks a second overlay on cells that
        // are already merged.
        ClearAdorners(dataGrid);

        // Presenters are collected once, with one entry per item, so TryFindCell can index them by
        // row; rows without a generated container hold null.
        var presenters = GetCellsPresenters();

        var mergedCells = new List<DataGridCell[]>();

        for (int columnIndex = 0; columnIndex < dataGrid.Columns.Count; columnIndex++)
        {
            if (GetAutoMergeColumnCells(dataGrid.Columns[columnIndex]))
            {
                string? current = null;
                var runCells = new List<DataGridCell>();

                // A run is a vertical sequence of cells in one column with identical non-empty
                // text, e.g. rows 2, 3 and 4 all showing "A" give one three-cell merge.
                for (int rowIndex = 0; rowIndex < dataGrid.Items.Count; rowIndex++)
                {
                    // Cells that are not realized, not TextBlock-based or empty end the current
                    // run instead of throwing, so virtualized rows simply break merging.
                    var cell = TryFindCell(presenters, rowIndex, columnIndex);

                    // null の場合例外スローではなくスキップとしている

                    if (cell is not null && cell.Content is TextBlock textBlock && textBlock.Text.Length > 0)
                    {
                        if (textBlock.Text == current)
                        {
                            // 一連のセルの値が同一
                            runCells.Add(cell);
                        }
                        else
                        {
                            // 一連のセルの文字列が違う/一連のセルの始まり
                            if (current is not null && runCells.Count >= 2)
                            {
                                // 一連のセルが確定
                                mergedCells.Add([.. runCells]);
                            }

                            runCells.Clear();
                            current = textBlock.Text;
                            runCells.Add(cell);
                        }
                    }
                    else
                    {
                        // 一連のセルが途切れた
                        if (current is not null && runCells.Count >= 2)
                        {
                            mergedCells.Add([.. runCells]);
                        }

                        current = null;
                        runCells.Clear();
                    }
                }

                // The last run of a column is never closed inside the loop, so it is flushed here;
                // runs of a single cell are never merged.
                if (current is not null && runCells.Count >= 2)
                {
                    mergedCells.Add([.. runCells]);
                }
            }
        }

        // When no adorner layer is found, the computed runs are dropped and nothing is shown.
        var adornerLayer = GetAdornerLayer(dataGrid);
        if (adornerLayer is not null)
        {
            foreach (var cells in mergedCells)
            {
                AddAdorner(adornerLayer, dataGrid, cells);
            }
        }

        List<DataGridCellsPresenter?> GetCellsPresenters()
        {
            var result = new List<DataGridCellsPresenter?>();

            for (int rowIndex = 0; rowIndex < dataGrid.Items.Count; rowIndex++)
            {
                if (dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) is DataGridRow row)
                {
                    var presenter = row.FindDescendant<DataGridCellsPresenter>(true);
                    if (presenter is not null)
                    {
                        result.Add(presenter);
                        continue;
                    }
                }

                result.Add(null);
            }

            return result;
        }
    }

    /// <summary>
    /// 指定した位置の <see cref="DataGridCell"/> を取得します。
    /// </summary>
    /// <param name="cellsPresenters"><see cref="DataGridCell"/> を含有する <see cref="DataGridCellsPresenter"/> の一覧です。</param>
    /// <param name="rowIndex">セルの垂直方向インデックスです。</param>
    /// <param name="columnIndex">セルの水平方向インデックスです。</param>
    /// <returns>対象のセルまたは<see langword="null"/>です。</returns>
    internal static DataGridCell? TryFindCell(List<DataGridCellsPresenter?> cellsPresenters, int rowIndex, int columnIndex)
    {
        // rowIndex must be within the presenter list built for the same Items count, or this
        // indexer throws.
        var cellsPresenter = cellsPresenters[rowIndex];

        if(cellsPresenter is not null)
        {
            if (cellsPresenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) is DataGridCell cell)
            {
                return cell;
            }
        }

        return null;
    }

    /// <summary>
    /// <see cref="DataGridCell"/> に対応する <see cref="MergedCellAdorner"/> を取得します。
    /// </summary>
    /// <param name="cell">取得に使用する <see cref="DataGridCell"/> です。</param>
    /// <returns>対応する <see cref="MergedCellAdorner"/> または <see langword="null"/> です。</returns>
    private static MergedCellAdorner? GetAdornerByCell(DataGridCell cell)
    {
        // All grids are searched because the handlers are shared statics and only the cell is
        // known; the first matching adorner wins.
        foreach ((var _, var list) in attachingTargets)
        {
            foreach ((var adorner, var cells) in list)
            {
                if (cells.Contains(cell))
                {
                    return adorner;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// <see cref="DataGridCell"/> を結合して表示する <see cref="MergedCellAdorner"/> を追加します。
    /// </summary>
    /// <param name="adornerLayer"><see cref="MergedCellAdorner"/> を追加する <see cref="AdornerLayer"/> です。</param>
    /// <param name="dataGrid">アダプタを表示する <see cref="DataGrid"/> です。</param>
    /// <param name="cells">結合する <see cref="DataGridCell"/> の配列です。</param>
    private static void AddAdorner(AdornerLayer adornerLayer, DataGrid dataGrid, DataGridCell[] cells)
    {
        var firstCell = cells[0];
        var lastCell = cells[^1];

        // Both positions are measured in grid coordinates, so the height spans from the top of the
        // first cell to the bottom of the last, e.g. tops at 20 and 60 with a last height of 20
        // give 60.
        var firstCellLocation = firstCell.TransformToAncestor(dataGrid).Transform(new Point(0, 0));
        var lastCellLocation = lastCell.TransformToAncestor(dataGrid).Transform(new Point(0, 0));

        // The adorner is anchored on the first cell, so it inherits that cell's position and only
        // its size needs setting.
        MergedCellAdorner adorner = new(firstCell)
        {
            CellWidth = firstCell.ActualWidth,
            CellHeight = lastCellLocation.Y + lastCell.ActualHeight - firstCellLocation.Y,
        };

        adornerLayer.Add(adorner);

        foreach (var cell in cells)
        {
            // Hovering any cell of the run hides the overlay so the real cells underneath can be
            // seen and used.
            cell.MouseEnter += DataGridCell_MouseEnter;
            cell.MouseLeave += DataGridCell_MouseLeave;
        }

        // The entry exists because AddAdorner is only reached through UpdateAdorners for a
        // registered grid.
        attachingTargets[dataGrid]!.Add((adorner, cells));
    }

    /// <summary>
    /// <see cref="DataGrid"/> のセル結合設定の値が変更された時に実行される処理です。
    /// </summary>
    /// <param name="d"><see cref="DataGrid"/> オブジェクトです。</param>
    /// <param name="e"><see cref="AutoMergeCellsProperty"/> のイベント情報です。</param>
    private static void OnAutoMergeCellsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
        {
            return;
        }

        // Event handlers are attached only once per grid; setting True again only rebuilds the
        // overlays.
        if (e.NewValue is bool value
            && value)
        {
            if (!attachingTargets.ContainsKey(dataGrid))
            {
                attachingTargets[dataGrid] = [];

                dataGrid.Loaded += DataGrid_Loaded;
                dataGrid.Unloaded += DataGrid_Unloaded;
                dataGrid.ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
            }

            // A grid that is not loaded yet is handled later by DataGrid_Loaded.
            if (dataGrid.IsLoaded)
            {
                UpdateAdorners(dataGrid);
            }
        }
        else
        {
            if (attachingTargets.ContainsKey(dataGrid))
            {
                ClearAdorners(dataGrid);

                dataGrid.Loaded -= DataGrid_Loaded;
                dataGrid.Unloaded -= DataGrid_Unloaded;
                dataGrid.ItemContainerGenerator.ItemsChanged -= ItemContainerGenerator_ItemsChanged;

                attachingTargets.Remove(dataGrid);
            }
        }
    }

    /// <summary>
    /// <see cref="DataGrid"/> が読み込まれた時に実行される処理です。
    /// </summary>
    /// <param name="sender"><see cref="DataGrid"/> オブジェクトです。</param>
    /// <param name="e">RoutedEventArgs オブジェクトです。</param>
    private static void DataGrid_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not DataGrid dataGrid)
        {
            return;
        }

        // A grid unloaded while merging is tracked again, unless merging was switched off
        // meanwhile.
        if (!attachingTargets.ContainsKey(dataGrid))
        {
            if (!GetAutoMergeCells(dataGrid))
            {
                dataGrid.Loaded -= DataGrid_Loaded;
                return;
            }

            attachingTargets[dataGrid] = [];
            dataGrid.Unloaded += DataGrid_Unloaded;
            dataGrid.ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
        }

        UpdateAdorners(dataGrid);
    }

    /// <summary>
    /// <see cref="DataGrid"/> がアンロードされた時に実行される処理です。
    /// </summary>
    /// <param name="sender"><see cref="DataGrid"/> オブジェクトです。</param>
    /// <param name="e">RoutedEventArgs オブジェクトです。</param>
    private static void DataGrid_Unloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not DataGrid dataGrid)
        {
            return;
        }

        if (attachingTargets.ContainsKey(dataGrid))
        {
            // Unloading removes the adorners and drops the grid from tracking; the Loaded handler
            // stays, so merging resumes on a later reload.
            ClearAdorners(dataGrid);
            dataGrid.Unloaded -= DataGrid_Unloaded;
            dataGrid.ItemContainerGenerator.ItemsChanged -= ItemContainerGenerator_ItemsChanged;

            attachingTargets.Remove(dataGrid);
        }
    }

    /// <summary>
    /// <see cref="DataGrid"/> の要素数が変更された時に実行される処理です。
    /// </summary>
    /// <param name="sender"><see cref="ItemContainerGenerator"/> オブジェクトです。</param>
    /// <param name="e">ItemsChangedEventArgs オブジェクトです。</param>
    private static void ItemContainerGenerator_ItemsChanged(object? sender, ItemsChangedEventArgs e)
    {
        if (sender is not ItemContainerGenerator itemContainerGenerator)
        {
            return;
        }

        // ItemContainerGenerator events do not carry the grid, so the owner is found by matching
        // generators; the return assumes one grid per generator.
        foreach (var dataGrid in attachingTargets.Keys)
        {
            if (dataGrid.ItemContainerGenerator == itemContainerGenerator)
            {
                UpdateAdorners(dataGrid);
                return;
            }
        }
    }

    /// <summary>
    /// マウスカーソルが結合したセルに乗った場合に実行される処理です。
    /// </summary>
    /// <param name="sender"><see cref="DataGridCell"/> オブジェクトです。</param>
    /// <param name="e">MouseEventArgs オブジェクトです。</param>
    private static void DataGridCell_MouseEnter(object sender, MouseEventArgs e)
    {
        if (sender is not DataGridCell cell)
        {
            return;
        }

        var adorner = GetAdornerByCell(cell);

        if (adorner is not null)
        {
            adorner.Visibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// マウスカーソルが結合したセルから外れた場合に実行される処理です。
    /// </summary>
    /// <param name="sender"><see cref="DataGridCell"/> オブジェクトです。</param>
    /// <param name="e">MouseEventArgs オブジェクトです。</param>
    private static void DataGridCell_MouseLeave(object sender, MouseEventArgs e)
    {
        if (sender is not DataGridCell cell)
        {
            return;
        }

        var adorner = GetAdornerByCell(cell);

        if (adorner is not null)
        {
            adorner.Visibility = Visibility.Visible;
        }
    }
}
