/*
 * Wraps the sorted collection of BatchProject models in a selectable collection of
 * BatchProjectViewModel and offers commands to create, duplicate, delete and edit projects. Each
 * command changes modelItems directly, then finds the matching view model with Items.GetViewModel
 * to set the selection, so Items must follow the model collection. Editing always works on a deep
 * copy sent through the messenger to the project dialog together with the current test files, and
 * is copied back only when a response arrives. Renaming a project re-sorts the models and restores
 * the selection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using BatchFiles.Models;
using BatchFiles.ViewModels.Messaging;
using MyLibrary;
using MyLibrary.Mvvm;
using MyLibrary.Mvvm.Messaging;

namespace BatchFiles.ViewModels;

/// <summary>
/// <see cref="BatchProject"/> のデータに対する ViewModel。
/// </summary>
internal class BatchProjectsViewModel : ViewModel {
    /// <summary>
    /// 新しい項目の名称。
    /// </summary>
    private const string NewItemName = "新しいプロジェクト";

    /// <summary>
    /// コピーした項目の名称のフォーマット。
    /// </summary>
    private const string CopiedItemNameFormat = "{0} - コピー";

    /// <summary>
    /// メッセージの送受信に使用するメッセンジャー。
    /// </summary>
    private Messenger messenger;

    /// <summary>
    /// バッチプロジェクトのコレクション。
    /// </summary>
    private SortedObservableCollection<BatchProject> modelItems;

    /// <summary>
    /// バッチプロジェクトの ViewModel を定義するための情報を生成します。
    /// </summary>
    /// <param name="messenger">メッセージの送受信に使用するメッセンジャー。</param>
    /// <param name="modelItems">バッチプロジェクトのコレクション。</param>
    public BatchProjectsViewModel(Messenger messenger, SortedObservableCollection<BatchProject> modelItems) {
        this.messenger = messenger;
        this.modelItems = modelItems;
        // Items is built from modelItems with one BatchProjectViewModel per model.
        // ItemPropertyChanged is subscribed so that renames can re-sort the list.
        Items = SelectableViewModelCollection<BatchProjectViewModel, BatchProject>.FromModelCollection(modelItems, batchProject => new BatchProjectViewModel(batchProject));
        Items.ItemPropertyChanged += Items_ItemPropertyChanged;

        // ItemsSelectionChanged 内で編集ダイアログを開いても、 ListBox の SelectedItem と
        // SelectedItems は変更されず、編集ダイアログ表示時点の選択状態のままなので、 コマンド側で選択状態を調べている。
        NewCommand = new DelegateCommand(parameter => {
            // A new project starts with one default operation. It is added before the dialog
            // opens, so it stays in the list even when the dialog returns no response.
            var newModelItem = new BatchProject { Name = NewItemName };
            newModelItem.Operations.Add(new());
            modelItems.Add(newModelItem);

            var newItem = Items.GetViewModel(newModelItem) ?? throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("作成したプロジェクトの ViewModel を取得できません。");

            Items.DeselectAllItems();
            newItem.IsSelected = true;

            showEditDialogBox(newItem);
        });

        DuplicateCommand = new DelegateCommand(parameter => {
            var selectedItems = Items.SelectedItems;

            // CanExecute requires at least one selected item, so an empty selection here throws.
            // One item: its copy is selected alone and opened for editing. Several items: every
            // copy is selected and no dialog opens.
            if (selectedItems.Count == 0) {
                throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でプロジェクトを複製しようとしました。");
            } else if (selectedItems.Count == 1) {
                var newModelItem = selectedItems[0].Model.DeepCopy();
                // For example, a project named "A" yields a copy named "A - コピー", which the sorted
                // collection places by that name.
                newModelItem.Name = string.Format(CopiedItemNameFormat, selectedItems[0].Name);
                modelItems.Add(newModelItem);

                var newItem = Items.GetViewModel(newModelItem) ?? throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("作成したプロジェクトの ViewModel を取得できません。");

                Items.DeselectAllItems();
                newItem.IsSelected = true;

                showEditDialogBox(newItem);
            } else {
                Items.DeselectAllItems();

                foreach (var item in selectedItems) {
                    var newModelItem = item.Model.DeepCopy();
                    newModelItem.Name = string.Format(CopiedItemNameFormat, item.Name);
                    modelItems.Add(newModelItem);

                    var newItem = Items.GetViewModel(newModelItem) ?? throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("作成したプロジェクトの ViewModel を取得できません。");
                    newItem.IsSelected = true;
                }
            }
        }, parameter => Items.SelectedItems.Count > 0);

        DeleteCommand = new DelegateCommand(parameter => {
            var selectedItems = Items.SelectedItems;
            // Indices are read before anything is removed. Example with 5 items and indices 1 and
            // 2 selected: 3 items remain and 2+1-2 = 1 selects the item that followed the removed
            // ones. With indices 3 and 4: 4+1-2 = 3 is clamped to Count-1 = 2, the new last item.
            // If every item is removed, nothing is selected.
            var selectedIndices = Items.SelectedIndices;

            if (selectedItems.Count == 0) {
                throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でプロジェクトを削除しようとしました。");
            } else {
                foreach (var item in selectedItems) {
                    modelItems.Remove(item.Model);
                }

                if (Items.Count > 0) {
                    var nextIndex = Math.Min(Items.Count - 1, selectedIndices.Max() + 1 - selectedIndices.Count);
                    Items[nextIndex].IsSelected = true;
                }
            }
        }, parameter => Items.SelectedItems.Count > 0);

        EditCommand = new DelegateCommand(parameter => {
            var selectedItems = Items.SelectedItems;

            // CanExecute already demands exactly one selected item; this check covers direct calls
            // to Execute.
            if (selectedItems.Count != 1) {
                throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でプロジェクトを編集しようとしました。");
            }

            showEditDialogBox(selectedItems[0]);
        }, parameter => Items.SelectedItems.Count == 1);

        // 編集ダイアログボックスを開く。
        // item: 編集する BatchProject のデータ。
        void showEditDialogBox(BatchProjectViewModel item) {
            // The dialog gets a deep copy, so edits reach the list item only through CopyFrom when
            // a response arrives. Test files are copied with ToList, and when TargetFilesViewModel
            // is null the dialog gets an empty list.
            var result = messenger.Send(new ShowBatchProjectDialogBoxMessage(new BatchProjectViewModel(item.Model.DeepCopy()), TargetFiles.ToList()));
            if (result.HasReceivedResponse) {
                if (result.Response == null) {
                    throw ExceptionExtensions.CreateArgumentExceptionForDebug("プロジェクトの編集ダイアログの結果が不正です。");
                }

                item.CopyFrom(result.Response);
            }
        }
    }

    /// <summary>
    /// バッチプロジェクトのデータ。
    /// </summary>
    public SelectableViewModelCollection<BatchProjectViewModel, BatchProject> Items { get; }

    /// <summary>
    /// テストファイルのデータ。
    /// </summary>
    public TargetFilesViewModel? TargetFilesViewModel { get; set; }

    /// <summary>
    /// テストファイルのコレクション。
    /// </summary>
    private ObservableCollection<TargetFile> TargetFiles => TargetFilesViewModel?.ModelItems ?? new SortedObservableCollection<TargetFile>();

    /// <summary>
    /// プロジェクトの新規作成のコマンド。
    /// </summary>
    public ICommand NewCommand { get; }

    /// <summary>
    /// プロジェクトの複製のコマンド。
    /// </summary>
    public ICommand DuplicateCommand { get; }

    /// <summary>
    /// プロジェクトの削除のコマンド。
    /// </summary>
    public ICommand DeleteCommand { get; }

    /// <summary>
    /// プロジェクトの編集のコマンド。
    /// </summary>
    public ICommand EditCommand { get; }

    /// <summary>
    /// <see cref="ViewModelCollection{TItem, TModel}.ItemPropertyChanged"/> 発生時に実行する処理。
    /// </summary>
    /// <param name="sender">イベントの発生元のオブジェクト。</param>
    /// <param name="e">プロパティの情報を持つイベントデータ。</param>
    private void Items_ItemPropertyChanged(object? sender, PropertyChangedEventArgs e) {
        // Only a Name change affects the sort order, so other properties skip the re-sort.
        if (e.PropertyName == nameof(BatchProject.Name)) {
            // The selection is captured before sorting. Afterwards each model is looked up again
            // through GetViewModel, so the same projects end up selected whatever view models the
            // sort leaves in Items.
            var selectedItems = Items.SelectedItems;

            modelItems.Sort();

            foreach (var item in selectedItems) {
                var newItem = Items.GetViewModel(item.Model) ?? throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("並び替え後に再作成した ViewModel を取得できません。");
                newItem.IsSelected = true;
            }
        }
    }
}
