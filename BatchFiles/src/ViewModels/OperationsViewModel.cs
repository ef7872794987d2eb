/*
 * Provides the commands that edit the ordered list of file operations in the current batch
 * project, plus the commands that load and save favorite operations. Commands change the model
 * collection and then select items through the project's view-model collection, which must already
 * hold a view model for each model right after it is inserted. Cut and copy store a DataObject
 * that holds a DragDropEffects value and a List<Operation> in AppSettings.Default.Clipboard. Paste
 * reads both of these, clones entries for copy, reuses them for cut, and clears the clipboard
 * after a cut. Most execute bodies throw when they are invoked in a state that their can-execute
 * check rejects.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BatchFiles.Models;
using BatchFiles.ViewModels.Messaging;
using MyLibrary;
using MyLibrary.Mvvm;
using MyLibrary.Mvvm.Messaging;
using MyLibrary.Windows.Controls;

namespace BatchFiles.ViewModels
{

	/// <summary>
	/// ファイル操作一覧用のビューモデルを表します。
	/// </summary>
	class OperationsViewModel
	{

		#region コンストラクター

		/// <summary>
		/// <see cref="OperationsViewModel"/> クラスの新しいインスタンスを生成します。
		/// </summary>
		/// <param name="messenger"><see cref="Messenger"/></param>
		/// <param name="batchProject"><see cref="BatchProjectViewModel"/></param>
		public OperationsViewModel(Messenger messenger, BatchProjectViewModel batchProject)
		{
			this.messenger = messenger;
			this.batchProject = batchProject;

			// Wraps the app-wide favorite collection, creating one FavoriteOperationNodeViewModel
			// per node.
			Favorites = ReadOnlyViewModelCollection<FavoriteOperationNodeViewModel, FavoriteOperationNode>.FromModelCollection(AppSettings.Default.FavoriteOperations, model => {
				return new FavoriteOperationNodeViewModel(model);
			});

			#region ListView 内のアイテム制御用コマンド

			// The parameter must be a ListViewItemDropInfo. OldIndex is the dragged item; NewIndex
			// is the gap to insert before, as the Move branch's adjustment shows.
			DropCommand = new DelegateCommand(parameter => {
				if (!(parameter is ListViewItemDropInfo info)) {
					throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"{nameof(DropCommand)} のパラメーターが不正です (パラメーター: {parameter})。");
				}
				switch (info.Effects) {

					// コピー
					//   ドラッグアンドドロップによる操作の事前コピー
					case DragDropEffects.Copy:

						// 移動前に保存した操作をコピーして追加
						var item = this.ModelItems[info.OldIndex].DeepCopy();
						// The source is read at OldIndex before the insert, so the index is still
						// valid when the copy is taken.
						this.ModelItems.Insert(info.NewIndex, item);

						// 追加した操作のコマンドボックスを選択状態にする
						var viewModel = this.Items.GetViewModel(item);
						if (viewModel == null) {
							throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("追加したファイル操作の ViewModel を取得できません。");
						}
						// Clearing the selection first leaves the new copy as the only selected
						// item.
						this.Items.DeselectAllItems();
						viewModel.IsSelected = true;
						break;

					// 移動
					//   ドラッグアンドドロップによる操作
					case DragDropEffects.Move:

						// NewIndex names a gap, so the gaps just above and just below the item
						// (OldIndex and OldIndex + 1) leave it in place and are rejected. Moving
						// down needs one subtracted because removal shifts later items up. For
						// example, item 1 dropped at gap 4 becomes Move(1, 3), while item 3
						// dropped at gap 1 stays Move(3, 1).
						if (info.NewIndex == info.OldIndex || info.NewIndex == info.OldIndex + 1) {
							throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"ファイル操作のインデックスが変わりません (移動前: {info.OldIndex}、移動後: {info.NewIndex})。");
						}

						// 操作の移動
						this.ModelItems.Move(info.OldIndex, info.NewIndex > info.OldIndex ? info.NewIndex - 1 : info.NewIndex);
						break;

					default:
						throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"{nameof(DropCommand)} のパラメーターが不正です (効果: {info.Effects})。");
				}
			}, null);

			// Appends a blank Operation at the end and makes it the only selected item.
			AddCommand = new DelegateCommand(parameter => {
				this.Items.DeselectAllItems();
				var item = new Operation();
				this.ModelItems.Add(item);
				setSelectedItem(item);
			}, null);

			CutCommand = new DelegateCommand(parameter => {
				var selectedItems = this.Items.SelectedItems;
				// Indices are captured before removal because they are needed afterwards to pick
				// the next selection.
				var selectedIndices = this.Items.SelectedIndices;
				if (selectedItems.Count == 0) {
					throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でファイル操作をクリップボードに登録しようとしました。");
				}
				var copy = new System.Collections.Generic.List<Operation>();
				foreach (var item in selectedItems) {
					copy.Add(item.Model);
					this.ModelItems.Remove(item.Model);
				}

				// クリップボードに登録
				var dataObject = new DataObject();
				// The Move effect marks the list as cut, so paste inserts these same instances and
				// then clears the clipboard.
				dataObject.SetData(DragDropEffects.Move);
				dataObject.SetData(copy);
				AppSettings.Default.Clipboard = dataObject;

				if (this.Items.Count > 0) {
					// Selects the item that followed the removed block, or the last remaining
					// item. For example, removing 2 and 3 from six items gives min(3, 3 + 1 - 2) =
					// 2, and removing 4 and 5 gives min(3, 4) = 3.
					var index = Math.Min(this.Items.Count - 1, selectedIndices.Max() + 1 - selectedIndices.Count);
					this.Items[index].IsSelected = true;
				}
			}, parameter => {
				// Can-execute requires a project and at least one selected item; the execute body
				// checks the selection again and throws if it is empty.
				return this.batchProject != null && this.Items.SelectedItems.Count > 0;
			});

			CopyCommand = new DelegateCommand(parameter => {
				var selectedItems = this.Items.SelectedItems;
				if (selectedItems.Count == 0) {
					throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でファイル操作の複製をクリップボードに登録しようとしました。");
				}

				// 複製
				var copy = selectedItems.Select(item => item.Model.DeepCopy()).ToList();

				// クリップボードに登録
				var dataObject = new DataObject();
				// The Copy effect makes paste insert DeepCopy results instead of the stored
				// entries and keeps the clipboard afterwards, so the same content can be pasted
				// repeatedly.
				dataObject.SetData(DragDropEffects.Copy);
				dataObject.SetData(copy);
				AppSettings.Default.Clipboard = dataObject;
			}, parameter => {
				return this.batchProject != null && this.Items.SelectedItems.Count > 0;
			});

			PasteCommand = new DelegateCommand(parameter => {
				// Both the effect and the operation list must be present with the expected types;
				// anything else falls through to the exception below.
				if (AppSettings.Default.Clipboard is IDataObject dataObject && dataObject.GetData(typeof(DragDropEffects)) is DragDropEffects effects && dataObject.GetData(typeof(System.Collections.Generic.List<Operation>)) is System.Collections.Generic.List<Operation> copy) {
					var selectedIndices = this.Items.SelectedIndices;
					this.Items.DeselectAllItems();
					// Pasted items go before the first selected item, or at the end when nothing
					// is selected. For example, with 2 and 5 selected, three items land at 2, 3
					// and 4.
					var index = selectedIndices.Count == 0 ? this.Items.Count : selectedIndices.Min();
					for (var i = 0; i < copy.Count; ++i) {
						// Cut entries are inserted as they are, because they were removed from the
						// list when they were cut.
						var item = effects == DragDropEffects.Copy ? copy[i].DeepCopy() : copy[i];
						this.ModelItems.Insert(index + i, item);
						// The selection was cleared above, so only the pasted items end up
						// selected.
						setSelectedItem(item);
					}

					// 貼り付け後、クリップボードを解除 (切り取りの場合のみ)
					if (effects == DragDropEffects.Move) {
						// Cleared so that the same cut instances cannot be inserted a second time.
						AppSettings.Default.Clipboard = null;
					}
				}
				else {
					throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でクリップボードに登録したファイル操作を追加しようとしました。");
				}
			}, parameter => {
				var dataObject = AppSettings.Default.Clipboard;
				// Checks that both data formats are present without reading them; the execute body
				// does the typed read.
				return this.batchProject != null && dataObject != null && dataObject.GetDataPresent(typeof(DragDropEffects)) && dataObject.GetDataPresent(typeof(System.Collections.Generic.List<Operation>));
			});

			DuplicateCommand = new DelegateCommand(parameter => {
				var selectedItems = this.Items.SelectedItems;
				var selectedIndices = this.Items.SelectedIndices;
				if (selectedItems.Count == 0) {
					throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でファイル操作の複製を追加しようとしました。");
				}
				this.Items.DeselectAllItems();
				// Copies are inserted as one block right after the last selected item, in
				// SelectedItems order. For example, with 1 and 3 selected, the copies land at 4
				// and 5.
				var index = selectedIndices.Max() + 1;
				for (var i = 0; i < selectedItems.Count; ++i) {
					var item = selectedItems[i].Model.DeepCopy();
					this.ModelItems.Insert(index + i, item);
					setSelectedItem(item);
				}
			}, parameter => {
				return this.batchProject != null && this.Items.SelectedItems.Count > 0;
			});

			DeleteCommand = new DelegateCommand(parameter => {
				var selectedItems = this.Items.SelectedItems;
				var selectedIndices = this.Items.SelectedIndices;
				if (selectedItems.Count == 0) {
					throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でファイル操作を削除しようとしました。");
				}
				// Removal is by model reference; the project's view-model collection is expected
				// to follow these changes.
				foreach (var item in selectedItems) {
					this.ModelItems.Remove(item.Model);
				}
				if (this.Items.Count > 0) {
					// Uses the same next-selection rule as CutCommand.
					var index = Math.Min(this.Items.Count - 1, selectedIndices.Max() + 1 - selectedIndices.Count);
					this.Items[index].IsSelected = true;
				}
			}, parameter => {
				return this.batchProject != null && this.Items.SelectedItems.Count > 0;
			});

			MoveUpCommand = new DelegateCommand(parameter => {
				var selectedIndices = this.Items.SelectedIndices;
				// A selection that includes the first item cannot move up, which matches the
				// can-execute check.
				if (selectedIndices.Count == 0 || selectedIndices.Contains(0)) {
					throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でファイル操作を上に移動しようとしました。");
				}
				// Processing in ascending order packs the items downwards from one above the
				// topmost. For example, a selection at 2 and 4 gives Move(2, 1) and then Move(4,
				// 2), ending at 1 and 2.
				var newIndex = selectedIndices.Min() - 1;
				var offset = 0;
				foreach (var index in selectedIndices.Order()) {
					this.ModelItems.Move(index, newIndex + offset);
					offset++;
				}
			}, parameter => {
				if (this.batchProject != null) {
					var selectedIndices = this.Items.SelectedIndices;
					if (selectedIndices != null && selectedIndices.Count > 0) {
						return !selectedIndices.Contains(0);
					}
				}
				return false;
			});

			MoveDownCommand = new DelegateCommand(parameter => {
				var selectedIndices = this.Items.SelectedIndices;
				// A selection that includes the last item cannot move down, which matches the
				// can-execute check.
				if (selectedIndices.Count == 0 || selectedIndices.Contains(this.Items.Count - 1)) {
					throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でファイル操作を下に移動しようとしました。");
				}
				// Processing in descending order packs the items upwards from one below the
				// bottommost, because each Move fills newIndex + offset. A selection at 1 and 3 ends
				// up at 3 and 4.
				var newIndex = selectedIndices.Max() + 1;
				var offset = 0;
				foreach (var index in selectedIndices.OrderDescending()) {
					this.ModelItems.Move(index, newIndex + offset);
					offset--;
				}
			}, parameter => {
				if (this.batchProject != null) {
					var selectedIndices = this.Items.SelectedIndices;
					if (selectedIndices != null && selectedIndices.Count > 0) {
						return !selectedIndices.Contains(this.Items.Count - 1);
					}
				}
				return false;
			});

			#endregion

			#region よく使う処理制御用コマンド

			LoadFavoriteCommand = new DelegateCommand(parameter => {
				// The parameter must be a favorite node whose Operation is an OperationViewModel,
				// and an operation must be selected.
				if (CurrentItem is null || !(parameter is FavoriteOperationNodeViewModel node && node.Operation is OperationViewModel item)) {
					throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でよく使うファイル操作を読み込もうとしました。");
				}

				// 現在選択中の操作のプロパティを、よく使う操作の設定で書き換える
				CurrentItem.CopyFrom(item);
			}, null);

			// The dialog is pre-filled with the current command's Name; when no response arrives,
			// nothing is saved.
			SaveFavoriteAsCommand = new DelegateCommand(parameter => {
				if (CurrentItem is null) {
					throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正な状態でよく使うファイル操作を新規作成しようとしました。");
				}

				// よく使う処理の名前入力ダイアログボックスの表示
				var message = this.messenger.Send(new ShowInputDialogBoxMessage(
					"よく使うファイル操作の名前を入力してください",
					"よく使うファイル操作の名前を入力してください。",
					"名前",
					CurrentItem.Command.Name
					));

				// 選択された場合、よく使う処理一覧にファイル操作を保存する
				if (message.HasReceivedResponse) {
					// A response that is not a string throws rather than being saved.
					if (!(message.Response is string name)) {
						throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("入力ダイアログボックスの結果が不正です (結果: " + message.Response + ")。");
					}
					// Stores a DeepCopy of the current model as a new Node entry appended to the
					// top level of the favorites.
					AppSettings.Default.FavoriteOperations.Add(new FavoriteOperationNode(FavoriteOperationNodeType.Node, name, CurrentItem.Model.DeepCopy()));
				}
			}, null);

			SaveFavoriteCommand = new DelegateCommand(parameter => {
				// Works in the opposite direction to LoadFavoriteCommand: the favorite's operation
				// is overwritten from the current item.
				if (CurrentItem is null || !(parameter is FavoriteOperationNodeViewModel node && node.Operation is OperationViewModel item)) {
					throw ExceptionExtensions.CreateArgumentExceptionForDebug("不正な状態でよく使うファイル操作を保存しようとしました。");
				}
				// CopyFrom rebuilds the favorite's parameter lists and raises its notifications.
				item.CopyFrom(CurrentItem);
			}, null);

			#endregion
		}

		#endregion

		#region 非公開フィールド

		/// <summary>
		/// <see cref="Messenger"/>
		/// </summary>
		private Messenger messenger;

		/// <summary>
		/// <see cref="BatchProjectViewModel"/>
		/// </summary>
		private BatchProjectViewModel batchProject;

		#endregion

		#region 非公開プロパティ

		/// <summary>
		/// ファイル操作一覧を取得します。
		/// </summary>
		private System.Collections.ObjectModel.ObservableCollection<Operation> ModelItems => this.batchProject.Model.Operations;

		/// <summary>
		/// ファイル操作一覧を取得します。
		/// </summary>
		private SelectableViewModelCollection<OperationViewModel, Operation> Items => this.batchProject.Operations;

		/// <summary>
		/// 現在選択中のファイル操作を取得します。
		/// </summary>
		private OperationViewModel CurrentItem => this.batchProject.CurrentOperation;

		#endregion

		#region 公開プロパティ

		#region よく使う処理制御用

		/// <summary>
		/// よく使うファイル操作のフォルダーを取得します。
		/// </summary>
		public ReadOnlyViewModelCollection<FavoriteOperationNodeViewModel, FavoriteOperationNode> Favorites { get; private set; }

		#endregion

		#region ファイル操作処理制御用

		#region ListView 内のアイテム制御用

		/// <summary>
		/// ファイル操作を一覧内に移動または挿入するコマンドを取得します。
		/// </summary>
		public ICommand DropCommand { get; private set; }

		/// <summary>
		/// ファイル操作を一覧内に追加するコマンドを取得します。
		/// </summary>
		public ICommand AddCommand { get; private set; }

		/// <summary>
		/// ファイル操作を切り取ってクリップボードに登録後、一覧から削除するコマンドを取得します。
		/// </summary>
		public ICommand CutCommand { get; private set; }

		/// <summary>
		/// ファイル操作を複製してクリップボードに登録するコマンドを取得します。
		/// </summary>
		public ICommand CopyCommand { get; private set; }

		/// <summary>
		/// クリップボードに登録したファイル操作を一覧内に追加するコマンドを取得します。
		/// </summary>
		public ICommand PasteCommand { get; private set; }

		/// <summary>
		/// 選択中のファイル操作を複製して一覧内に追加するコマンドを取得します。
		/// </summary>
		public ICommand DuplicateCommand { get; private set; }

		/// <summary>
		/// 選択中のファイル操作を削除するコマンドを取得します。
		/// </summary>
		public ICommand DeleteCommand { get; private set; }
		
		/// <summary>
		/// 選択中のファイル操作を一つ上に移動するコマンドを取得します。
		/// </summary>
		public ICommand MoveUpCommand { get; private set; }

		/// <summary>
		/// 選択中のファイル操作を一つ下に移動するコマンドを取得します。
		/// </summary>
		public ICommand MoveDownCommand { get; private set; }

		#endregion

		#region よく使う処理制御用

		/// <summary>
		/// 現在選択中のファイル操作のプロパティを、よく使う操作として保存してあるプロパティで上書きするコマンドを取得します。
		/// </summary>
		public ICommand LoadFavoriteCommand { get; private set; }

		/// <summary>
		/// 現在選択中のファイル操作を、新たなよく使う操作として保存するコマンドを取得します。
		/// </summary>
		public ICommand SaveFavoriteAsCommand { get; private set; }

		/// <summary>
		/// 現在選択中のファイル操作のプロパティを、よく使う操作のプロパティに上書きするコマンドを取得します。
		/// </summary>
		public ICommand SaveFavoriteCommand { get; private set; }

		#endregion

		#endregion

		#endregion

		#region その他の非公開メソッド

		/// <summary>
		/// 対象のファイル操作を選択状態にします。
		/// </summary>
		/// <param name="model">モデル</param>
		private void setSelectedItem(Operation model)
		{
			// Adds the item to the selection without clearing any others; callers clear the
			// selection first when the item must be the only one selected.
			var viewModel = this.Items.GetViewModel(model);
			// A null result means the view-model collection has no entry for a model that was just
			// inserted.
			if (viewModel == null) {
				throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("追加したファイル操作の ViewModel を取得できません。");
			}
			viewModel.IsSelected = true;
		}

		#endregion

	}
}
