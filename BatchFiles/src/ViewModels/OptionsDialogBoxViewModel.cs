/*
 * Backs an options dialog that edits the two-level "favorite operations" tree in AppSettings:
 * top-level nodes and folders, where folders hold only non-folder nodes. Every command changes the
 * model collections (appSettings.FavoriteOperations or a folder's Model.Nodes) rather than the
 * view models. The SelectableViewModelCollection built from those model collections is expected to
 * reflect each change, so the code then looks up the matching view model with SelectIfFound and
 * selects it. GetInfoFromSelectedItems supplies the single selected node and its parent to most
 * commands and their can-execute checks. Cut and copy put a node and an effect into
 * appSettings.Clipboard, and paste reads them back.
 */
using BatchFiles.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using MyLibrary;
using MyLibrary.Mvvm;
using MyLibrary.Windows;
using MyLibrary.Windows.Controls;

namespace BatchFiles.ViewModels;

// ダイアログボックスの表示元 : AppSettings

/// <summary>オプション、ダイアログボックスのビューモデル</summary>
internal class OptionsDialogBoxViewModel : DialogBoxViewModel
{
	/// <summary>
	/// Settings whose FavoriteOperations collection and Clipboard property this view model reads
	/// and changes directly.
	/// </summary>
	private AppSettings appSettings;


	/// <summary>新しいインスタンスを初期化する</summary>
	public OptionsDialogBoxViewModel(AppSettings appSettings)
	{
		this.appSettings = appSettings;

		// ビューモデルコレクションを生成する
		this.favoriteOperations = SelectableViewModelCollection<FavoriteOperationNodeViewModel, FavoriteOperationNode>.FromModelCollection(
			appSettings.FavoriteOperations,
			model => new FavoriteOperationNodeViewModel(model));

		// 操作をコマンドに割り当てる
		this.DropFavoriteOperationCommand = new DelegateCommand(parameter =>
		{
			// The drop command parameter must be a TreeViewItemDropInfo; anything else throws.
			TreeViewItemDropInfo dropInfo = parameter is TreeViewItemDropInfo info
				? info : throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("ドラッグアンドドロップしたノードを取得できません。");

			// Copy effect: insert an independent deep copy at the drop position and leave the
			// source where it is.
			if (dropInfo.Effects == DragDropEffects.Copy)
			{
				// Resolves the source index path through the "Nodes" child collections to a
				// (parent, item) pair, and the destination path to its parent (null at top level).
				var srcInfo = dropInfo.OldIndexPath.GetItem(this.FavoriteOperations, "Nodes");
				FavoriteOperationNodeViewModel? dstParent = dropInfo.NewIndexPath.GetParent(this.FavoriteOperations, "Nodes");
				if (srcInfo is (_, FavoriteOperationNodeViewModel srcItem))
				{
					// The deep copy means later edits to the copy or the original do not affect
					// the other.
					FavoriteOperationNode dupItem = srcItem.Model.DeepCopy();
					if (dstParent is null)
					{
						// A null destination parent means the drop target is the top level, so the
						// copy goes into the settings' root collection at the last index of the
						// new path.
						appSettings.FavoriteOperations.Insert(dropInfo.NewIndexPath.LastIndex, dupItem);
						if (SelectIfFound(this.FavoriteOperations, dupItem) is not true) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("追加したノードの ViewModel を取得できません。");
					}
					else
					{
						// Otherwise the copy is inserted into the destination folder's model
						// children. The folder's view model collection is then searched for the
						// view model created for it.
						dstParent.Model.Nodes.Insert(dropInfo.NewIndexPath.LastIndex, dupItem);
						if (SelectIfFound(dstParent.Nodes, dupItem) is not true) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("追加したノードの ViewModel を取得できません。");
					}
				}
				else throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("ドラッグアンドドロップしたノードを取得できません。");
			}
			else if (dropInfo.Effects == DragDropEffects.Move)
			{
				var srcInfo = dropInfo.OldIndexPath.GetItem(this.FavoriteOperations, "Nodes");
				FavoriteOperationNodeViewModel? dstParent = dropInfo.NewIndexPath.GetParent(this.FavoriteOperations, "Nodes");
				// When source and destination share a parent and the destination is later,
				// removing the source first shifts the later items left by one. For example, old
				// index 1 and new index 4 in the same folder become RemoveAt(1) and then
				// Insert(3).
				int offset = dropInfo.NewIndexPath.IsSameParent(dropInfo.OldIndexPath) && dropInfo.NewIndexPath.LastIndex > dropInfo.OldIndexPath.LastIndex ? -1 : 0;
				// The move branch needs both the source parent and the item, because removal goes
				// through the parent's model collection.
				if (srcInfo is not (var srcParent, FavoriteOperationNodeViewModel srcItem)) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("ドラッグアンドドロップしたノードを取得できません。");

				// 新しい位置に追加してから古い位置を削除すると、挿入する位置が分からなくなることがある

				if (srcParent is null) appSettings.FavoriteOperations.RemoveAt(dropInfo.OldIndexPath.LastIndex);
				else srcParent.Model.Nodes.RemoveAt(dropInfo.OldIndexPath.LastIndex);

				// The same model instance is reinserted, not a copy, so its identity and child
				// nodes are kept.
				if (dstParent is null) appSettings.FavoriteOperations.Insert(dropInfo.NewIndexPath.LastIndex + offset, srcItem.Model);
				else dstParent.Model.Nodes.Insert(dropInfo.NewIndexPath.LastIndex + offset, srcItem.Model);

				// ビューモデルを検索して選択する
				if (dstParent is null)
				{
					// Selects the moved node. Failing to find its view model is treated as an
					// invalid state.
					if (SelectIfFound(this.FavoriteOperations, srcItem.Model) is not true) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("追加したノードの ViewModel を取得できません。");
				}
				else if (SelectIfFound(dstParent.Nodes, srcItem.Model) is not true) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("追加したノードの ViewModel を取得できません。");
			}
			else throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"ドラッグアンドドロップの効果が不正です (効果: {dropInfo.Effects})。");
		}, parameter =>
		{
			TreeViewItemDropInfo dropInfo = parameter is TreeViewItemDropInfo info
				? info : throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("ドラッグアンドドロップしたノードの情報を取得できません。");
			// Can-execute blocks dropping a top-level folder anywhere except the top level, so a
			// folder never ends up inside another folder. Only a source path of length 1 is
			// checked this way; every other drop is allowed.
			return !(
				dropInfo.OldIndexPath.Length == 1 && this.FavoriteOperations[dropInfo.OldIndexPath[0]].Type == FavoriteOperationNodeType.NodeFolder &&
				dropInfo.NewIndexPath.Length != 1);
		});
		// Adds a new folder at the end of the top level and selects it.
		this.NewFavoriteOperationFolderCommand = new DelegateCommand(parameter =>
		{
			// ダイアログボックスの表示元を更新する
			FavoriteOperationNode favoriteOperation = new(FavoriteOperationNodeType.NodeFolder, "新しいフォルダー");
			appSettings.FavoriteOperations.Add(favoriteOperation);
			if (SelectIfFound(this.FavoriteOperations, favoriteOperation) is not true) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("追加したフォルダーの ViewModel を取得できません。");
		});
		// Cut removes the selected node from its model collection, stores it on the clipboard with
		// the Move effect, and then moves the selection to a neighbor.
		this.CutFavoriteOperationCommand = new DelegateCommand(parameter =>
		{
			// ダイアログボックスの表示元から削除する
			if (GetInfoFromSelectedItems() is (var parent, FavoriteOperationNodeViewModel item))
			{
				// Top-level case: the index is read before removal so the selection can go to the
				// item that takes its place.
				if (parent is null)
				{
					// With 3 items and index 2 (the last one) removed, the count becomes 2 and
					// Math.Min(1, 2) selects index 1, the new last item.
					int index = this.FavoriteOperations.IndexOf(item);
					appSettings.FavoriteOperations.Remove(item.Model);
					AppendToClipboard(DragDropEffects.Move, item.Model);
					if (this.FavoriteOperations.Count > 0) this.FavoriteOperations[Math.Min(this.FavoriteOperations.Count - 1, index)].IsSelected = true;
				}
				else
				{
					// Child case: same index logic, inside the parent folder.
					int index = parent.Nodes.IndexOf(item);
					parent.Model.Nodes.Remove(item.Model);
					AppendToClipboard(DragDropEffects.Move, item.Model);
					// When the folder becomes empty, the selection falls back to the folder
					// itself.
					if (parent.Nodes.Count == 0) parent.IsSelected = true;
					else parent.Nodes[Math.Min(parent.Nodes.Count - 1, index)].IsSelected = true;
				}
			}
			else throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態で切り取りをしようとしました。");
		}, parameter => GetInfoFromSelectedItems() is (_, FavoriteOperationNodeViewModel));
		// Copy only stores a reference with the Copy effect. The deep copy is made at paste time,
		// so each paste inserts a distinct node.
		this.CopyFavoriteOperationCommand = new DelegateCommand(parameter =>
		{
			if (GetInfoFromSelectedItems() is not (_, FavoriteOperationNodeViewModel item)) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態でコピーをしようとしました。");
			AppendToClipboard(DragDropEffects.Copy, item.Model);
		}, parameter => GetInfoFromSelectedItems() is (_, FavoriteOperationNodeViewModel));
		this.PasteFavoriteOperationCommand = new DelegateCommand(parameter =>
		{
			// Both entries are read by type because AppendToClipboard stores each value under its
			// own type.
			object? data = appSettings.Clipboard?.GetData(typeof(DragDropEffects));
			FavoriteOperationNode? favoriteOperation = appSettings.Clipboard?.GetData(typeof(FavoriteOperationNode)) as FavoriteOperationNode;
			if (data is not DragDropEffects effect || favoriteOperation is null) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態で貼り付けをしようとしました。");
			// Copy pastes a fresh clone. A cut node is inserted as the same instance it had before
			// removal.
			if (effect == DragDropEffects.Copy) favoriteOperation = favoriteOperation.DeepCopy();

			// With a selected node, the paste location depends on whether that node is a folder
			// and where it sits.
			if (GetInfoFromSelectedItems() is (var parent, FavoriteOperationNodeViewModel item))
			{
				// 選択しているノードがある
				switch (item.Type)
				{
					// A selected folder receives the pasted node at the end of its children.
					// Pasting a folder here would nest folders, so it throws.
					case FavoriteOperationNodeType.NodeFolder:
						if (favoriteOperation.Type == FavoriteOperationNodeType.NodeFolder) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("フォルダーを許可しない位置に貼り付けをしようとしました。");
						// Expands the folder so the newly selected child is visible.
						item.IsExpanded = true;
						if (SelectOrInsertTo(favoriteOperation, item.Nodes, item.Model.Nodes, null) is not true)
							throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("追加したノードの ViewModel を取得できません。");
						break;
					// A selected non-folder node gets the pasted node right after it, in the same
					// collection.
					default:
						if (parent is null)
						{
							// At the top level any node type is allowed, including a folder.
							if (SelectOrInsertTo(favoriteOperation, this.FavoriteOperations, appSettings.FavoriteOperations, item) is not true)
								throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("追加したノードの ViewModel を取得できません。");
						}
						else
						{
							// Inside a folder, a pasted folder would nest, so it throws.
							if (favoriteOperation.Type == FavoriteOperationNodeType.NodeFolder) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("フォルダーを許可しない位置に貼り付けをしようとしました。");
							if (SelectOrInsertTo(favoriteOperation, parent.Nodes, parent.Model.Nodes, item) is not true)
								throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("追加したノードの ViewModel を取得できません。");
						}
						break;
				}
			}
			else
			{
				// 選択しているノードがない
				if (SelectOrInsertTo(favoriteOperation, this.FavoriteOperations, appSettings.FavoriteOperations, null) is not true)
					throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("追加したノードの ViewModel を取得できません。");
			}

			// A cut node can be pasted only once: the clipboard is cleared, and can-execute then
			// returns false.
			if (effect == DragDropEffects.Move)
			{
				// 切り取りしていたなら、クリップボードから削除する
				appSettings.Clipboard = null;
			}
		}, parameter =>
		{
			// クリップボードにデータがないなら実行しない
			if (appSettings.Clipboard is not IDataObject dataObject ||
				dataObject.GetData(typeof(FavoriteOperationNode)) is not FavoriteOperationNode favoriteOperation)
			{
				// Nothing pastable is on the clipboard.
				return false;
			}

			// フォルダーを貼り付けるなら、トップレベルのノードを選択しているか、何も選択していない時だけ実行する
			if (favoriteOperation.Type != FavoriteOperationNodeType.NodeFolder) return true;
			// A folder may be pasted only when a top-level non-folder node is selected or nothing
			// is selected. This mirrors the throws in the execute branch.
			if (GetInfoFromSelectedItems() is (var parent, FavoriteOperationNodeViewModel item)) return parent is null && item.Type == FavoriteOperationNodeType.Node;
			return true;
		});
		// Duplicate inserts a deep copy directly after the selected node in the same collection
		// and selects the copy.
		this.DuplicateFavoriteOperationCommand = new DelegateCommand(parameter =>
		{
			if (GetInfoFromSelectedItems() is (var parent, FavoriteOperationNodeViewModel item))
			{
				FavoriteOperationNode dupItem = item.Model.DeepCopy();
				if (parent is null)
				{
					// The index comes from the view model collection and is used on the model
					// collection. This assumes both hold the same order.
					appSettings.FavoriteOperations.Insert(this.FavoriteOperations.IndexOf(item) + 1, dupItem);
					if (SelectIfFound(this.FavoriteOperations, dupItem) is not true) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("追加したノードの ViewModel を取得できません。");
				}
				else
				{
					parent.Model.Nodes.Insert(parent.Nodes.IndexOf(item) + 1, dupItem);
					if (SelectIfFound(parent.Nodes, dupItem) is not true) throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("追加したノードの ViewModel を取得できません。");
				}
			}
			else throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態で複製しようとしました。");
		}, parameter => GetInfoFromSelectedItems() is (_, FavoriteOperationNodeViewModel));
		// Delete follows the same removal and reselection rules as cut, but leaves the clipboard
		// untouched.
		this.DeleteFavoriteOperationCommand = new DelegateCommand(parameter =>
		{
			if (GetInfoFromSelectedItems() is (var parent, FavoriteOperationNodeViewModel item))
			{
				if (parent is null)
				{
					int index = this.FavoriteOperations.IndexOf(item);
					appSettings.FavoriteOperations.Remove(item.Model);
					// Removing the only top-level node leaves nothing to select.
					if (this.FavoriteOperations.Count > 0) this.FavoriteOperations[Math.Min(this.FavoriteOperations.Count - 1, index)].IsSelected = true;
				}
				else
				{
					int index = parent.Nodes.IndexOf(item);
					parent.Model.Nodes.Remove(item.Model);
					// When a folder's last child is deleted, the folder itself becomes the
					// selection.
					if (parent.Nodes.Count == 0) parent.IsSelected = true;
					else parent.Nodes[Math.Min(parent.Nodes.Count - 1, index)].IsSelected = true;
				}
			}
			else throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態で削除しようとしました。");
		}, parameter => GetInfoFromSelectedItems() is (_, FavoriteOperationNodeViewModel));
		// Moves the selected node up one place within its own collection. The can-execute check
		// ensures it is not already first, so index - 1 is never negative.
		this.MoveFavoriteOperationUpCommand = new DelegateCommand(parameter =>
		{
			if (GetInfoFromSelectedItems() is (var parent, FavoriteOperationNodeViewModel item))
			{
				if (parent is null)
				{
					int index = this.FavoriteOperations.IndexOf(item);
					// ObservableCollection.Move keeps the same instance and raises a move
					// notification instead of a remove and add.
					appSettings.FavoriteOperations.Move(index, index - 1);
				}
				else
				{
					int index = parent.Nodes.IndexOf(item);
					parent.Model.Nodes.Move(index, index - 1);
				}
			}
			else throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態で上に移動しようとしました。");
		}, parameter =>
		{
			// Disabled when there is no single selection or the node is already first.
			if (GetInfoFromSelectedItems() is (var parent, FavoriteOperationNodeViewModel item))
			{
				if (parent is null) return this.FavoriteOperations.IndexOf(item) > 0;
				return parent.Nodes.IndexOf(item) > 0;
			}
			return false;
		});
		// Moves the selected node down one place. The can-execute check ensures it is not already
		// last.
		this.MoveFavoriteOperationDownCommand = new DelegateCommand(parameter =>
		{
			if (GetInfoFromSelectedItems() is (var parent, FavoriteOperationNodeViewModel item))
			{
				if (parent is null)
				{
					int index = this.FavoriteOperations.IndexOf(item);
					appSettings.FavoriteOperations.Move(index, index + 1);
				}
				else
				{
					int index = parent.Nodes.IndexOf(item);
					parent.Model.Nodes.Move(index, index + 1);
				}
			}
			else throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("不正な状態で下に移動しようとしました。");
		}, parameter =>
		{
			// Disabled when there is no single selection or the node is already last.
			if (GetInfoFromSelectedItems() is (var parent, FavoriteOperationNodeViewModel item))
			{
				if (parent is null) return this.FavoriteOperations.IndexOf(item) < (this.FavoriteOperations.Count - 1);
				return parent.Nodes.IndexOf(item) < (parent.Nodes.Count - 1);
			}
			return false;
		});
		// Delegates entirely to AppSettings. No selection is changed here.
		this.AddSampleToFavoriteOperationsCommand = new DelegateCommand(parameter =>
		{
			this.appSettings.AddSampleToFavoriteOperations();
		});
	}


	/// <summary>アプリケーションの設定を取得する</summary>
	internal AppSettings AppSettings => this.appSettings;


	#region データコレクション


	/// <summary>
	/// View model mirror of appSettings.FavoriteOperations, assigned once in the constructor.
	/// </summary>
	private SelectableViewModelCollection<FavoriteOperationNodeViewModel, FavoriteOperationNode> favoriteOperations;
	/// <summary>よく使う操作のコレクションを取得する</summary>
	public SelectableViewModelCollection<FavoriteOperationNodeViewModel, FavoriteOperationNode> FavoriteOperations => this.favoriteOperations;


	#endregion


	#region UI に関連する状態


	/// <summary>よく使う操作のコレクションで選択しているノードを取得または設定する</summary>
	public FavoriteOperationNodeViewModel? SelectedFavoriteOperation { get; set; }


	#endregion


	#region コマンド


	/// <summary>よく使う操作のコレクションで、ドラッグアンドドロップ操作を実行した時に発生するイベントのハンドラー</summary>
	public ICommand DropFavoriteOperationCommand { get; }

	#region よく使う操作


	/// <summary>よく使う操作、新しいフォルダーメニューのコマンド</summary>
	public ICommand NewFavoriteOperationFolderCommand { get; }

	/// <summary>よく使う操作、切り取りメニューのコマンド</summary>
	public ICommand CutFavoriteOperationCommand { get; }

	/// <summary>よく使う操作、コピーメニューのコマンド</summary>
	public ICommand CopyFavoriteOperationCommand { get; }

	/// <summary>よく使う操作、貼り付けメニューのコマンド</summary>
	public ICommand PasteFavoriteOperationCommand { get; }

	/// <summary>よく使う操作、複製メニューのコマンド</summary>
	public ICommand DuplicateFavoriteOperationCommand { get; }

	/// <summary>よく使う操作、削除メニューのコマンド</summary>
	public ICommand DeleteFavoriteOperationCommand { get; }

	/// <summary>よく使う操作、上に移動メニューのコマンド</summary>
	public ICommand MoveFavoriteOperationUpCommand { get; }

	/// <summary>よく使う操作、下に移動メニューのコマンド</summary>
	public ICommand MoveFavoriteOperationDownCommand { get; }

	/// <summary>よく使う操作に、サンプルを追加するコマンド</summary>
	public ICommand AddSampleToFavoriteOperationsCommand { get; }


	#endregion


	#endregion


	#region クリップボード


	/// <summary>よく使う操作のノードとドラッグアンドドロップの効果を、アプリケーションの設定が保持するクリップボードに格納する</summary>
	/// <param name="effect">切り取りなら移動効果、コピーならコピー効果</param>
	/// <param name="favoriteOperation">クリップボードに格納するデータ</param>
	private void AppendToClipboard(DragDropEffects effect, FavoriteOperationNode favoriteOperation)
	{
		// A new DataObject is built on every call, so the previous clipboard content is replaced
		// rather than merged.
		DataObject clipboard = new();
		// DataObject.SetData(object) stores the value under its own type as the format, which is
		// why paste and can-execute read it with typeof(DragDropEffects) and
		// typeof(FavoriteOperationNode).
		clipboard.SetData(effect);
		clipboard.SetData(favoriteOperation);
		// The clipboard is held in the settings object, not the system clipboard, so only this
		// application sees it.
		this.appSettings.Clipboard = clipboard;
	}


	#endregion


	#region 手続き


	/// <summary>選択しているビューモデルの位置情報を取得する</summary>
	/// <returns>
	/// <para>2 つのノードビューモデルから構成されるタプル。タプルの要素は、それぞれ、</para>
	/// <para>1. 選択しているノードビューモデルの親のノード (ノードビューモデルをトップレベルに格納しているならば <see langword="null"/>)</para>
	/// <para>2. 選択しているノードのビューモデル</para>
	/// <para>である。選択しているノードが 1 つに定まらない時は <see langword="null"/>。</para>
	/// </returns>
	/// <remarks>
	/// <para>トップレベルのノードと、トップレベルのフォルダーの直下のノードを検索する。</para>
	/// </remarks>
	private (FavoriteOperationNodeViewModel? parent, FavoriteOperationNodeViewModel? item)? GetInfoFromSelectedItems()
	{
		// よく使う操作のコレクションで選択しているノードを探す
		if (this.FavoriteOperations.SelectedItems is IList<FavoriteOperationNodeViewModel> topLevelSelectedItems && topLevelSelectedItems.Count == 1)
		{
			// Exactly one selected top-level node takes priority over any selection inside a
			// folder.
			return (null, topLevelSelectedItems[0]);
		}

		// よく使う操作のコレクションで選択しているノードがない、あるいは複数なので下位階層のノードで選択しているノードを探す
		foreach (FavoriteOperationNodeViewModel viewModel in this.FavoriteOperations)
		{
			// Only folders have children worth searching. The tree is searched to a depth of one
			// level below the top.
			if (viewModel.Type != FavoriteOperationNodeType.NodeFolder) continue;
			if (viewModel.Nodes.SelectedItems is IList<FavoriteOperationNodeViewModel> childSelectedItems && childSelectedItems.Count == 1)
			{
				// Returns the first folder, in collection order, that has exactly one selected
				// child. Later folders are not checked.
				return (viewModel, childSelectedItems[0]);
			}
		}

		// コレクションをすべて探しても、選択しているノードがない、あるいは複数
		return null;
	}


	/// <summary>見つかったモデルを保持するビューモデルを選択する</summary>
	/// <param name="viewModelItems">検索対象のビューモデルコレクション</param>
	/// <param name="modelItem">検索対象のモデル</param>
	/// <returns>
	/// <para><paramref name="modelItem"/> で指定した <see cref="FavoriteOperationNode"/> オブジェクトを保持する <see cref="FavoriteOperationNodeViewModel"/> オブジェクトを見つけて選択できた時は <see langword="true"/>。</para>
	/// <para><paramref name="modelItem"/> で指定した <see cref="FavoriteOperationNode"/> オブジェクトを保持する <see cref="FavoriteOperationNodeViewModel"/> オブジェクトが見つからなかった時は <see langword="false"/>。</para>
	/// </returns>
	private static bool SelectIfFound(SelectableViewModelCollection<FavoriteOperationNodeViewModel, FavoriteOperationNode> viewModelItems, FavoriteOperationNode modelItem)
	{
		// GetViewModel maps the model to the view model created for it, so this only succeeds once
		// the view model collection has caught up with the model change.
		if (viewModelItems.GetViewModel(modelItem) is FavoriteOperationNodeViewModel viewModel)
		{
			viewModel.IsSelected = true;
			return true;
		}

		// Callers treat false as an invalid state and throw.
		return false;
	}


	/// <summary>
	/// <para>ビューモデルから特定したスロットにモデルを挿入する。</para>
	/// <para>挿入後、挿入したビューモデルを選択する。</para>
	/// </summary>
	/// <param name="srcItem">挿入するモデル</param>
	/// <param name="viewModelItems">挿入するビューモデルのコレクション</param>
	/// <param name="modelItems">挿入するモデルのコレクション</param>
	/// <param name="selectedItem">このビューモデルの直後に挿入する (<see langword="null"/> なら末尾に追加する)</param>
	/// <returns>挿入したモデルのビューモデルを選択できた時は <see langword="true"/>。ビューモデルの検索に失敗した時は <see langword="false"/>。</returns>
	private static bool SelectOrInsertTo(FavoriteOperationNode srcItem, SelectableViewModelCollection<FavoriteOperationNodeViewModel, FavoriteOperationNode> viewModelItems, ObservableCollection<FavoriteOperationNode> modelItems, FavoriteOperationNodeViewModel? selectedItem)
	{
		// The index of the selected item in the view model collection is reused as a model index,
		// and insertion goes after it. For example, a selected item at 2 puts the new node at 3.
		if (selectedItem is null) modelItems.Add(srcItem);
		else modelItems.Insert(viewModelItems.IndexOf(selectedItem) + 1, srcItem);
		// Selection happens through the view model collection after the model insert, in the same
		// way as the other commands.
		return SelectIfFound(viewModelItems, srcItem);
	}


	#endregion
}
