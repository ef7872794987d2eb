/*
 * Extends the view-model mirror with selection tracking over items that implement ISelectable.
 * SelectedItems and SelectedIndices are computed lazily from each item's IsSelected and cached
 * until something invalidates them. Structural changes arrive through OnCollectionChanged and
 * IsSelected changes through OnItemPropertyChanged. Both clear the affected caches and raise
 * SelectedItemsChanged when the selection may differ, so the next read rebuilds the lists.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace MyLibrary.Mvvm;

/// <summary>
/// モデルのコレクションに対するビューモデルを要素とする読み取り専用コレクションを表すクラスです。
/// </summary>
/// <typeparam name="TViewModel">要素の型。</typeparam>
/// <typeparam name="TModel">ソースのコレクションの要素の型。</typeparam>
public class SelectableViewModelCollection<
    TViewModel,
    TModel> : ReadOnlyViewModelCollection<TViewModel, TModel>
    where TViewModel : ViewModel, ISelectable
    where TModel : class
{
    /// <summary>
    /// Null means stale. Each list is rebuilt on the next read of its property and kept until a
    /// change clears it.
    /// </summary>
    private IList<TViewModel>? selectedItems;
    private IList<int>? selectedIndices;


    private SelectableViewModelCollection(ObservableCollection<TViewModel> viewModelCollection,
        ObservableCollection<TModel> modelCollection,
        Func<TModel, TViewModel> convertToViewModel)
        : base(viewModelCollection, modelCollection, convertToViewModel)
    {
    }


    /// <summary>
    /// 選択した要素のコレクションを取得します。
    /// </summary>
    public IList<TViewModel> SelectedItems
    {
        get
        {
            if (selectedItems is null)
            {
                // Keeps collection order and wraps the snapshot read-only, so callers cannot edit
                // the cache.
                selectedItems = Items.Where(item => item.IsSelected).ToList().AsReadOnly();
            }

            return selectedItems;
        }
    }

    /// <summary>
    /// 選択した要素のインデックスのコレクションを取得します。
    /// </summary>
    public IList<int> SelectedIndices
    {
        get
        {
            if (selectedIndices is null)
            {
                // Example: with items [A selected, B not, C selected] the result is [0, 2]. After
                // moving C to the front it becomes [0, 1].
                var list = new List<int>();
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].IsSelected)
                    {
                        list.Add(i);
                    }
                }

                selectedIndices = list.AsReadOnly();
            }

            return selectedIndices;
        }
    }


    /// <summary>
    /// モデルのコレクションに対するビューモデルを要素とする読み取り専用コレクションのインスタンスを作成します。
    /// </summary>
    /// <param name="modelCollection">ソースのモデルのコレクション。</param>
    /// <param name="convertToViewModel">モデルからビューモデルを作成するデリゲート。</param>
    public static new SelectableViewModelCollection<TViewModel, TModel> FromModelCollection(ObservableCollection<TModel> modelCollection,
        Func<TModel, TViewModel> convertToViewModel)
    {
        var viewModelCollection = new ObservableCollection<TViewModel>();
        foreach (var model in modelCollection)
        {
            // The constructor is private, so this factory is the way to create an instance. Models
            // are converted in source order to keep the index alignment.
            viewModelCollection.Add(convertToViewModel.Invoke(model));
        }

        return new SelectableViewModelCollection<TViewModel, TModel>(viewModelCollection, modelCollection, convertToViewModel);
    }


    /// <summary>
    /// すべての要素の選択を解除します。
    /// </summary>
    public void DeselectAllItems()
    {
        foreach (var item in Items)
        {
            // Each item that raises PropertyChanged for IsSelected triggers its own
            // SelectedItemsChanged through OnItemPropertyChanged, so clearing n selected items can
            // raise n events.
            item.IsSelected = false;
        }
    }


    /// <summary>
    /// <see cref="NotifyCollectionChangedEventArgs"/> イベント メッセージを抑制するデータを指定して、<see cref="ObservableCollection{TViewModel}.CollectionChanged"/> イベントを発生させます。
    /// </summary>
    /// <param name="args">イベントのデータ。</param>
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
    {
        // Any structural change can shift positions, so the cached indices are dropped for every
        // action. selectedItems is dropped only when a selected item is involved.
        selectedIndices = null;
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // The wrapped list has already changed when this runs, so Items at the new index
                // is the inserted view model.
                if (Items[args.NewStartingIndex].IsSelected)
                {
                    selectedItems = null;
                    RaiseSelectedItemsChanged();
                }

                break;
            case NotifyCollectionChangedAction.Remove:
                // These args come from the view-model list, so OldItems holds the removed view
                // model rather than a model.
                if ((args.OldItems?[0] as TViewModel) is not TViewModel oldItem)
                {
                    throw ExceptionExtensions.CreateArgumentExceptionForDebug("ソースのコレクションで削除した要素を取得できません。");
                }

                if (oldItem.IsSelected)
                {
                    selectedItems = null;
                    RaiseSelectedItemsChanged();
                }

                break;
            case NotifyCollectionChangedAction.Replace:
                TViewModel? replacedItem = args.OldItems?[0] as TViewModel;
                if (replacedItem is null)
                {
                    throw ExceptionExtensions.CreateArgumentExceptionForDebug("ソースのコレクションで置き換えた要素を取得できません。");
                }

                // The selection changes if either side is selected. Swapping a selected item for
                // an unselected one removes it, and the reverse adds one.
                if (replacedItem.IsSelected || Items[args.NewStartingIndex].IsSelected)
                {
                    selectedItems = null;
                    RaiseSelectedItemsChanged();
                }

                break;
            case NotifyCollectionChangedAction.Move:
                // A selected item that moves changes the order of the selection.
                if (Items[args.NewStartingIndex].IsSelected)
                {
                    selectedItems = null;
                    RaiseSelectedItemsChanged();
                }

                break;
            case NotifyCollectionChangedAction.Reset:
                // A reset gives no item details, so the selection is always treated as changed.
                selectedItems = null;
                RaiseSelectedItemsChanged();
                break;
        }

        // SelectedItemsChanged fires before the base notifications, with Items already updated.
        base.OnCollectionChanged(args);
    }

    /// <summary>
    /// 要素の <see cref="INotifyPropertyChanged.PropertyChanged"/> イベントが発生したときのイベントハンドラです。
    /// </summary>
    /// <param name="item">要素。</param>
    /// <param name="e">イベントのデータ。</param>
    protected override void OnItemPropertyChanged(TViewModel item, PropertyChangedEventArgs e)
    {
        // Only a notification naming IsSelected counts; a null or empty property name does not
        // clear the caches.
        if (e.PropertyName == nameof(ISelectable.IsSelected))
        {
            selectedItems = null;
            selectedIndices = null;
            RaiseSelectedItemsChanged();
        }

        base.OnItemPropertyChanged(item, e);
    }


    /// <summary>
    /// <see cref="SelectedItemsChanged"/> イベントを発生させます。
    /// </summary>
    private void RaiseSelectedItemsChanged()
    {
        SelectedItemsChanged?.Invoke(this, EventArgs.Empty);
    }


    /// <summary>
    /// 選択した要素が変化したときのイベントです。
    /// </summary>
    public event EventHandler? SelectedItemsChanged;
}
