/*
 * Keeps the list of files and folders registered as operation targets, along with the commands
 * that edit it. ModelItems is the source of truth: Items is a selectable view-model collection
 * derived from it, and every command changes ModelItems and lets Items follow. The sort setting
 * lives in SortOptions, whose setter swaps the comparer on ModelItems and rebuilds ColumnInfos;
 * drag moves and up/down moves clear it first. Paths from drag and drop or from the open dialogs
 * pass through RegisterFiles, which skips paths with no TargetFile and ones already registered.
 * ShowRegisteringFiles then adds the rest and selects them.
 */
using BatchFiles.Models;
using BatchFiles.ViewModels.Messaging;
using MyLibrary;
using MyLibrary.Mvvm;
using MyLibrary.Mvvm.Messaging;
using MyLibrary.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace BatchFiles.ViewModels
{
    /// <summary>
    /// 対象ファイルのビューモデルです。
    /// </summary>
    internal class TargetFilesViewModel : ViewModel
    {
        /// <summary>
        /// <see cref="MyLibrary.Mvvm.Messaging.Messenger"/> を取得します。
        /// </summary>
        private Messenger messenger;

        /// <summary>
        /// 並べ替えの既定の列情報のディクショナリーを取得します。
        /// </summary>
        private static readonly ReadOnlyDictionary<TargetFileSortProperty, ColumnInfo> DefaultColumnInfos
            = new Dictionary<TargetFileSortProperty, ColumnInfo>()
            {
                [TargetFileSortProperty.Name] = new ColumnInfo(TargetFileSortProperty.Name, null),
                [TargetFileSortProperty.Type] = new ColumnInfo(TargetFileSortProperty.Type, null),
                [TargetFileSortProperty.Location] = new ColumnInfo(TargetFileSortProperty.Location, null),
                [TargetFileSortProperty.Size] = new ColumnInfo(TargetFileSortProperty.Size, null),
                [TargetFileSortProperty.CreationTime] = new ColumnInfo(TargetFileSortProperty.CreationTime, null),
                [TargetFileSortProperty.LastWriteTime] = new ColumnInfo(TargetFileSortProperty.LastWriteTime, null),
                [TargetFileSortProperty.TestResult] = new ColumnInfo(TargetFileSortProperty.TestResult, null),
            }.AsReadOnly();

        /// <summary>
        /// 表示を管理する列情報のディクショナリーを取得します。
        /// </summary>
        public Dictionary<TargetFileSortProperty, ColumnInfo> ColumnInfos { get; private set; } = new(DefaultColumnInfos);

        /// <summary>
        /// モデルの対象ファイルのコレクションを取得します。
        /// </summary>
        internal SortedObservableCollection<TargetFile> ModelItems { get; }

        /// <summary>
        /// 対象のファイルのコレクションを取得します。
        /// </summary>
        public SelectableViewModelCollection<TargetFileViewModel, TargetFile> Items { get; }

        /// <summary>
        /// 対象ファイルの並べ替えの設定を取得または設定します。
        /// </summary>
        private FileSortOptions? sortOptions;
        /// <summary>
        /// 対象ファイルの並べ替えの設定を取得または設定します。
        /// </summary>
        private FileSortOptions? SortOptions
        {
            // Changed only through the setter, which keeps the comparer and the column directions
            // consistent with this value.
            get => this.sortOptions;
            set
            {
                this.sortOptions = value;
                // null は並べ替えを解除し、現在の順序のままにする
                this.ModelItems.Comparer = value.HasValue ? new TargetFileComparer { Options = value.Value } : null;
                // Starts each time from the defaults, where every column has a null direction, so
                // the previously sorted column loses its direction.
                var columnInfos = new Dictionary<TargetFileSortProperty, ColumnInfo>(DefaultColumnInfos);
                if (value.HasValue)
                {
                    // Only the sorted column gets a direction. With null (manual order) all
                    // columns keep null.
                    columnInfos[value.Value.Property] = new(value.Value.Property, value.Value.Direction);
                }
                // A new dictionary instance is assigned rather than the old one edited, and then
                // ColumnInfos is announced.
                this.ColumnInfos = columnInfos;
                this.NotifyPropertyChanged(nameof(ColumnInfos));
            }
        }
        #region コマンドの連動
        /// <summary>
        /// ファイルの並べ替えのコマンドを取得します。
        /// </summary>
        public ICommand SortCommand { get; }

        /// <summary>
        /// ドラッグアンドドロップのコマンドを取得します。
        /// </summary>
        public ICommand DropCommand { get; }

        /// <summary>
        /// ファイルのドロップのコマンドを取得します。
        /// </summary>
        public ICommand DropFilesCommand { get; }

        /// <summary>
        /// フォルダーの参照を開くコマンドを取得します。
        /// </summary>
        public ICommand OpenDirectoriesCommand { get; }

        /// <summary>
        /// ファイルの参照を開くコマンドを取得します。
        /// </summary>
        public ICommand OpenFilesCommand { get; }

        /// <summary>
        /// ファイルの登録を解除するコマンドを取得します。
        /// </summary>
        public ICommand DeleteCommand { get; }

        /// <summary>
        /// すべてのファイルの登録を解除するコマンドを取得します。
        /// </summary>
        public ICommand ClearCommand { get; }

        /// <summary>
        /// ファイルを上に移動するコマンドを取得します。
        /// </summary>
        public ICommand MoveUpCommand { get; }

        /// <summary>
        /// ファイルを下に移動するコマンドを取得します。
        /// </summary>
        public ICommand MoveDownCommand { get; }
        #endregion

        /// <summary>
        /// <see cref="TargetFilesViewModel"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="testFiles">テストファイルのリスト。</param>
        public TargetFilesViewModel(Messenger messenger, List<TargetFile> testFiles = null)
        {
            this.messenger = messenger;
            // Test files, when given, seed the collection; otherwise it starts empty.
            this.ModelItems = testFiles is null ? new() : new(testFiles);
            // The factory builds one TargetFileViewModel per model. Selection state is read from
            // Items, not ModelItems.
            this.Items = SelectableViewModelCollection<TargetFileViewModel, TargetFile>.FromModelCollection(this.ModelItems, model => new TargetFileViewModel(model));

            // Choosing the current sort column toggles its direction, and any other column starts
            // ascending. For example, with Name ascending, Name gives Name descending, Name again
            // gives ascending, and Size gives Size ascending.
            this.SortCommand = new DelegateCommand
            (
                parameter =>
                {
                    // パラメーターがファイルの並べ替えの設定でない場合
                    if (parameter is not TargetFileSortProperty sortType)
                    {
                        throw ExceptionExtensions.CreateArgumentExceptionForDebug($"{nameof(SortCommand)} のパラメーターが不正です (パラメーター: {parameter})。");
                    }
                    // それ以外の場合

                    var selectedViewModels = Items.SelectedItems;

                    // ファイルの並べ替えの設定が更新される場合

                    // 並べ替えの設定を更新する
                    this.SortOptions = new(sortType, sortType == SortOptions?.Property ? SortOptions.HasValue && SortOptions.Value.Direction == ListSortDirection.Descending ? ListSortDirection.Ascending : ListSortDirection.Descending : ListSortDirection.Ascending);

                    // 変更前に選択されていたファイルを選択し直す
                    foreach (var selectedViewModel in selectedViewModels)
                    {
                        // 再作成されたファイルの ViewModel を取得する
                        var newSelectedViewModel = Items.GetViewModel(selectedViewModel.Model);
                        // The selection was captured before the comparer changed. Each captured
                        // item is mapped back by its model to the view model now in Items and
                        // selected again; a model with no view model throws.
                        if (newSelectedViewModel is null)
                        {
                            throw ExceptionExtensions.CreateArgumentExceptionForDebug("並べ替え後に再作成した ViewModel を取得できません。");
                        }
                        // それ以外の場合

                        newSelectedViewModel.IsSelected = true;
                    }
                }
            );
            // OldIndex is the dragged row and NewIndex is the gap it is dropped into, counted
            // before the row is removed. When moving down, the target is reduced by one because
            // removing the row shifts later rows up. For example, old 1 and new 4 moves to 3,
            // landing before the row that was at 4, while old 4 and new 1 moves to 1. The sort is
            // cleared first so the comparer does not decide the position.
            this.DropCommand = new DelegateCommand
            (
                parameter =>
                {
                    // パラメーターが不正な場合
                    if (parameter is not ListViewItemDropInfo dragDropInfo)
                    {
                        throw ExceptionExtensions.CreateArgumentExceptionForDebug($"{nameof(DropCommand)} のパラメーターが不正です (パラメーター: {parameter})。");
                    }
                    // ファイルのインデックスが不正な場合
                    if (dragDropInfo.NewIndex == dragDropInfo.OldIndex || dragDropInfo.NewIndex == dragDropInfo.OldIndex + 1)
                    {
                        // Gaps OldIndex and OldIndex + 1 both leave the row where it already is,
                        // so they are rejected.
                        throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"ファイルのインデックスが変わっていません (移動前: {dragDropInfo.OldIndex}、移動後: {dragDropInfo.NewIndex})。");
                    }
                    // それ以外の場合

                    // 並べ替えを解除する
                    this.SortOptions = null;

                    // ファイルを移動する
                    this.ModelItems.Move(dragDropInfo.OldIndex, dragDropInfo.NewIndex > dragDropInfo.OldIndex ? dragDropInfo.NewIndex - 1 : dragDropInfo.NewIndex);
                }
            );
            // Dropped paths may be files or folders, so no kind hint is passed. When nothing new
            // remains, the current selection is left alone. Otherwise all rows are deselected
            // first, so only the added rows end up selected.
            this.DropFilesCommand = new DelegateCommand
            (
                parameter =>
                {
                    // パラメーターが不正な場合
                    if (parameter is not string[] itemPaths)
                    {
                        throw ExceptionExtensions.CreateArgumentExceptionForDebug($"{nameof(DropFilesCommand)} のパラメーターが不正です (パラメーター: {parameter})。");
                    }
                    // それ以外の場合

                    // ファイルを登録する
                    var targetFiles = RegisterFiles(itemPaths);
                    // 登録するファイルが存在しない場合
                    if (targetFiles == null)
                    {
                        // 何もしない
                        return;
                    }
                    // それ以外の場合

                    this.Items.DeselectAllItems();
                    //ファイルを登録して一覧に表示する
                    ShowRegisteringFiles(targetFiles);
                }
            );
            // When the send returns without a response, the list is left untouched; a response
            // that arrived but is null throws. The paths come from a folder dialog, so they are
            // registered with knownAsDirectory set.
            this.OpenDirectoriesCommand = new DelegateCommand
            (
                parameter =>
                {
                    // フォルダーの参照を開く
                    var messageResponse = messenger.Send<ShowOpenFolderDialogBoxMessage>(new(multiSelect: true));
                    // フォルダーの参照を開くダイアログボックスから結果が返ってきた場合
                    if (messageResponse.HasReceivedResponse)
                    {
                        // フォルダーの参照を開くダイアログボックスから結果が返ってきていない場合
                        if (messageResponse.Response == null)
                        {
                            throw ExceptionExtensions.CreateArgumentExceptionForDebug("OpenFolderDialog の結果が不正です。");
                        }
                        // それ以外の場合

                        // ファイルを登録する
                        var targetFiles = RegisterFiles(messageResponse.Response, knownAsDirectory: true);
                        // 登録するファイルが存在しない場合
                        if (targetFiles == null)
                        {
                            // 何もしない
                            return;
                        }
                        // それ以外の場合

                        this.Items.DeselectAllItems();
                        //フォルダを登録して一覧に表示する
                        ShowRegisteringFiles(targetFiles);
                    }
                }
            );
            // Same flow as OpenDirectoriesCommand, using the file dialog and passing knownAsFile
            // instead.
            this.OpenFilesCommand = new DelegateCommand
            (
                parameter =>
                {
                    // ファイルを開く
                    var messageResponse = messenger.Send<ShowOpenFileDialogBoxMessage>(new(string.Empty, multiSelect: true));
                    // ファイルとフォルダーを開くダイアログボックスから結果が返ってきた場合
                    if (messageResponse.HasReceivedResponse)
                    {
                        // ファイルとフォルダーを開くダイアログボックスから結果が返ってきていない場合
                        if (messageResponse.Response == null)
                        {
                            throw ExceptionExtensions.CreateArgumentExceptionForDebug("OpenFileDialog の結果が不正です。");
                        }
                        // それ以外の場合

                        // ファイルを登録する
                        var targetFiles = RegisterFiles(messageResponse.Response, knownAsFile: true);
                        // 登録するファイルが存在しない場合
                        if (targetFiles == null)
                        {
                            // 何もしない
                            return;
                        }
                        // それ以外の場合

                        this.Items.DeselectAllItems();
                        //ファイルを登録して一覧に表示する
                        ShowRegisteringFiles(targetFiles);
                    }
                }
            );
            // Can execute only while something is selected. Selected items and indices are read
            // before any removal, because removing models changes Items.
            this.DeleteCommand = new DelegateCommand
            (
                parameter =>
                {
                    // 選択したファイルのビューモデルのリストを取得する
                    var selectedViewModels = Items.SelectedItems;
                    var selectedIndexes = Items.SelectedIndices;
                    // ファイルが選択されていない場合
                    if (selectedViewModels.Count == 0)
                    {
                        throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正な状態でファイルを登録解除しようとしました。");
                    }
                    // それ以外の場合

                    // 選択したファイルのビューモデルのファイルの登録を解除する
                    foreach (var selectedViewModel in selectedViewModels)
                    {
                        // Removes by model; Items follows ModelItems.
                        this.ModelItems.Remove(selectedViewModel.Model);
                    }
                    // 登録を解除した結果、ファイルが残っている場合
                    if (this.ModelItems.Count > 0)
                    {
                        // ファイルを移動する場合

                        // 選択解除が行えるように、登録を解除したファイルの位置を基準に次にインデックスが0より大きいファイルを選択する
                        var newSelectedIndex = Math.Min(Items.Count - 1, selectedIndexes.Max() + 1 - selectedIndexes.Count);
                        // Selects the row now just after the removed block, clamped to the last
                        // row, using indices from before removal and Items.Count from after. With
                        // six rows and {1, 2} removed: min(3, 2 + 1 − 2) = 1, the row that was at
                        // 3. With {4, 5} removed: min(3, 4) = 3, the new last row. Nothing is
                        // selected when the list ends up empty.
                        Items[newSelectedIndex].IsSelected = true;
                    }
                },
                _ => Items.SelectedItems.Count > 0
            );
            // Can execute only while the list is non-empty; the body repeats the check and throws
            // on an empty list.
            this.ClearCommand = new DelegateCommand
            (
                parameter =>
                {
                    // 対象のファイルのコレクションが空の場合
                    if (ModelItems.Count == 0)
                    {
                        throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正な状態ですべてのファイルを登録解除しようとしました。");
                    }
                    // それ以外の場合

                    // すべての登録を解除する
                    this.ModelItems.Clear();
                },
                _ => ModelItems.Count > 0
            );
            // Gathers every selected row into one block that starts just above the topmost
            // selected row, keeping their relative order.
            this.MoveUpCommand = new DelegateCommand
            (
                parameter =>
                {
                    // ファイルが選択されていない場合、または選択されているファイルの最初がインデックスが 0 のファイルである場合
                    var selectedIndexes = this.Items.SelectedIndices;
                    if (selectedIndexes.Count == 0 || selectedIndexes.Contains(0))
                    {
                        ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でファイルを上に移動しようとしました。");
                    }
                    // それ以外の場合

                    // 並べ替えを解除する
                    this.SortOptions = null;

                    // 選択されている最もインデックスが小さいファイルを、そのファイルの直前のファイルまたはフォルダーの直前に移動する
                    var newIndex = selectedIndexes.Min() - 1;
                    int offset = 0;
                    // Ascending order keeps later source indices valid, because each move takes a
                    // row at or after its old index and inserts it earlier, shifting only rows in
                    // between. For rows a–f with c, d, f selected (2, 3, 5), newIndex is 1 and the
                    // result is a c d f b e.
                    foreach (var selectedIndex in selectedIndexes.Order())
                    {
                        ModelItems.Move(selectedIndex, newIndex + offset);
                        offset++;
                    }
                },
                _ =>
                {
                    // Executable only with a selection that does not include the first row.
                    var selectedIndexes = this.Items.SelectedIndices;
                    return selectedIndexes.Count > 0 && !selectedIndexes.Contains(0);
                }
            );
            // Mirror of MoveUpCommand: the selected rows form one block ending just below the
            // bottommost selected row.
            this.MoveDownCommand = new DelegateCommand
            (
                parameter =>
                {
                    // ファイルが選択されていない場合、または選択されているファイルの最後がインデックスが (対象ファイルの数 - 1) のファイルである場合
                    var selectedIndexes = this.Items.SelectedIndices;
                    if (selectedIndexes.Count == 0 || selectedIndexes.Contains(this.Items.Count - 1))
                    {
                        ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でファイルを下に移動しようとしました。");
                    }
                    // それ以外の場合

                    // 並べ替えを解除する
                    this.SortOptions = null;

                    // 選択されている最も番号が大きいファイルを、そのファイルの直後のファイルまたはフォルダーの直後に移動する
                    var newIndex = selectedIndexes.Max() + 1;
                    int offset = 0;
                    // Descending order with a falling offset keeps earlier source indices valid.
                    // For rows a–f with b, c, e selected (1, 2, 4), newIndex is 5 and the result
                    // is a d f b c e.
                    foreach (var selectedIndex in selectedIndexes.OrderDescending())
                    {
                        ModelItems.Move(selectedIndex, newIndex + offset);
                        offset--;
                    }
                },
                _ =>
                {
                    // Executable only with a selection that does not include the last row.
                    var selectedIndexes = this.Items.SelectedIndices;
                    return selectedIndexes.Count > 0 && !selectedIndexes.Contains(this.Items.Count - 1);
                }
            );

            //内部で使用するメソッドを以下に配置する。

            #region 対象ファイルのビューモデルのリストを編集する
            //フォルダを登録して一覧に表示する
            void ShowRegisteringFiles(List<TargetFile> targetFiles)
            {
                // Each file is added to ModelItems, and its view model, created by Items from that
                // model, is selected. The callers deselect all rows first, so only the new rows
                // stay selected.
                foreach (var targetFile in targetFiles)
                {
                    this.ModelItems.Add(targetFile);
                    // 登録したファイルの ViewModel を取得する
                    var selectedViewModel = Items.GetViewModel(targetFile);
                    if (selectedViewModel is null)
                    {
                        throw ExceptionExtensions.CreateArgumentExceptionForDebug("登録したファイルの ViewModel を取得できません。");
                    }
                    // それ以外の場合

                    selectedViewModel.IsSelected = true;
                }
            }
            #endregion

            #region モデル操作
            // 操作の対象としてファイルまたはフォルダーを登録する
            List<TargetFile> RegisterFiles(string[] filePaths, bool knownAsDirectory = false, bool knownAsFile = false)
            {
                // Skips paths for which CreateWhenExists returns null, and lets TargetFile.Find
                // screen out entries already in ModelItems. Only the remaining entries are
                // collected.
                List<TargetFile> targetFilesList = new();

                // パスが指す項目を対象ファイルのコレクションの項目を作成する
                foreach (var filePath in filePaths)
                {
                    // パスからファイルを作成して登録する
                    var targetFile = TargetFile.CreateWhenExists(filePath, knownAsDirectory, knownAsFile);
                    // 不正なファイルパスの場合
                    if (targetFile == null)
                    {
                        // 何もしない
                        continue;
                    }
                    // それ以外の場合

                    // 対象ファイルのコレクションに同じファイルが存在しない場合
                    if (!TargetFile.Find(this.ModelItems, targetFile))
                    {
                        targetFilesList.Add(targetFile);
                    }
                }

                // ファイルパスが 1 つ以上登録するファイルとなった場合
                if (targetFilesList.Count != 0)
                {
                    // A non-empty list is returned as is; an empty one becomes null below, which
                    // each caller treats as nothing to do.
                    return targetFilesList;
                }
                // それ以外の場合

                return null;
            }
            #endregion
        }
    }
}
