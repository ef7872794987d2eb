/*
 * Mirrors an observable model collection as a read-only list of view models kept index-aligned
 * with it, so the view model at index i belongs to the model at index i. FromModelCollection
 * converts each model once and hands both lists to the constructor. The constructor hooks
 * PropertyChanged on every view model and then subscribes to the model collection. Each model
 * change is replayed on the view-model list at the same indices, and the model event args are then
 * re-raised through this class's own CollectionChanged. Item PropertyChanged notifications pass
 * through the virtual OnItemPropertyChanged and come out as ItemPropertyChanged.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MyLibrary.Mvvm;

/// <summary>
/// モデルのコレクションに対するビューモデルを要素とする読み取り専用コレクションを表すクラスです。
/// </summary>
/// <typeparam name="TViewModel">要素の型。</typeparam>
/// <typeparam name="TModel">ソースのコレクションの要素の型。</typeparam>
public class ReadOnlyViewModelCollection<TViewModel, TModel> : ReadOnlyObservableCollection<TViewModel>
    where TViewModel : ViewModel
    where TModel : class
{
    private ObservableCollection<TModel> modelCollection;
    private ObservableCollection<TViewModel> viewModelCollection;
    private Func<TModel, TViewModel> convertToViewModel;
    /// <summary>
    /// Holds the view models currently subscribed to. Membership in this list decides whether
    /// Attach or Detach touches the event, so an item is not hooked twice.
    /// </summary>
    private List<TViewModel> attachingItems = new();


    internal ReadOnlyViewModelCollection(ObservableCollection<TViewModel> viewModelCollection, ObservableCollection<TModel> modelCollection,
        Func<TModel, TViewModel> convertToViewModel)
        : base(viewModelCollection)
    {
        this.viewModelCollection = viewModelCollection;
        this.modelCollection = modelCollection;
        this.convertToViewModel = convertToViewModel;
        // Hooks the already converted items before listening to the source, so later changes start
        // from a fully attached list.
        AttachAllItems();
        modelCollection.CollectionChanged += ModelCollection_CollectionChanged;
    }


    /// <summary>
    /// モデルのコレクションに対するビューモデルを要素とする読み取り専用コレクションのインスタンスを作成します。
    /// </summary>
    /// <param name="modelCollection">ソースのモデルのコレクション。</param>
    /// <param name="convertToViewModel">モデルからビューモデルを作成するデリゲート。</param>
    public static ReadOnlyViewModelCollection<TViewModel, TModel> FromModelCollection(ObservableCollection<TModel> modelCollection,
        Func<TModel, TViewModel> convertToViewModel)
    {
        // Converts in source order, so index i of the new list matches index i of the models.
        var viewModelCollection = new ObservableCollection<TViewModel>();
        foreach (var model in modelCollection)
        {
            viewModelCollection.Add(convertToViewModel.Invoke(model));
        }

        return new ReadOnlyViewModelCollection<TViewModel, TModel>(viewModelCollection, modelCollection, convertToViewModel);
    }


    /// <summary>
    /// <see cref="INotifyPropertyChanged.PropertyChanged"/> イベントをフックします。
    /// </summary>
    /// <param name="item">要素。</param>
    private void AttachItem(TViewModel item)
    {
        if (!attachingItems.Contains(item))
        {
            attachingItems.Add(item);
            item.PropertyChanged += Item_PropertyChanged;
        }
    }

    /// <summary>
    /// すべての要素の <see cref="INotifyPropertyChanged.PropertyChanged"/> イベントをフックします。
    /// </summary>
    private void AttachAllItems()
    {
        foreach (var item in viewModelCollection)
        {
            AttachItem(item);
        }
    }

    /// <summary>
    /// <see cref="INotifyPropertyChanged.PropertyChanged"/> イベントのフックを解除します。
    /// </summary>
    /// <param name="item">要素。</param>
    private void DetachItem(TViewModel item)
    {
        if (attachingItems.Contains(item))
        {
            item.PropertyChanged -= Item_PropertyChanged;
            attachingItems.Remove(item);
        }
    }

    /// <summary>
    /// すべての要素の <see cref="INotifyPropertyChanged.PropertyChanged"/> イベントのフックを解除します。
    /// </summary>
    private void DetachAllItems()
    {
        // Unsubscribes every item first and clears the list once afterwards, so the list is not
        // modified while it is being enumerated.
        foreach (var item in attachingItems)
        {
            item.PropertyChanged -= Item_PropertyChanged;
        }

        attachingItems.Clear();
    }


    /// <summary>
    /// ソースのコレクションで <see cref="INotifyCollectionChanged.CollectionChanged"/> イベントが発生したときのイベントハンドラです。
    /// </summary>
    /// <param name="sender">イベントの発生源。</param>
    /// <param name="e">イベントのデータ。</param>
    private void ModelCollection_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // ObservableCollection reports one item per Add, so only the first new item is
                // converted.
                if (e.NewItems?[0] is not TModel newModel)
                {
                    throw ExceptionExtensions.CreateArgumentExceptionForDebug("ソースのコレクションに追加した要素を取得できません。");
                }

                TViewModel addingViewModel = convertToViewModel.Invoke(newModel);
                // The item is hooked before insertion, so handlers that react to the insert
                // already get its property notifications forwarded.
                AttachItem(addingViewModel);
                // Inserting at the model's index keeps the lists aligned. For example, a model
                // added at index 2 yields a view model at index 2.
                viewModelCollection.Insert(e.NewStartingIndex, addingViewModel);
                break;
            case NotifyCollectionChangedAction.Move:
                // A move reorders the existing view models without converting anything, so their
                // state, such as selection, is kept.
                viewModelCollection.Move(e.OldStartingIndex, e.NewStartingIndex);
                break;
            case NotifyCollectionChangedAction.Remove:
                // The view model is looked up by index before removal, because the event args
                // carry the model, not the view model.
                DetachItem(viewModelCollection[e.OldStartingIndex]);
                viewModelCollection.RemoveAt(e.OldStartingIndex);
                break;
            case NotifyCollectionChangedAction.Replace:
                if (e.NewItems?[0] is not TModel replacingModel)
                {
                    throw ExceptionExtensions.CreateArgumentExceptionForDebug("ソースのコレクションに置き換えた要素を取得できません。");
                }

                // For Replace, NewStartingIndex is the replaced position, so the old view model
                // there is unhooked before it is overwritten.
                DetachItem(viewModelCollection[e.NewStartingIndex]);
                TViewModel replacingViewModel = convertToViewModel.Invoke(replacingModel);
                AttachItem(replacingViewModel);
                viewModelCollection[e.NewStartingIndex] = replacingViewModel;
                break;
            case NotifyCollectionChangedAction.Reset:
                // A reset reports no item details, so every view model is dropped and the list is
                // rebuilt from the current models.
                DetachAllItems();
                viewModelCollection.Clear();
                foreach (TModel model in modelCollection)
                {
                    TViewModel viewModel = convertToViewModel.Invoke(model);
                    AttachItem(viewModel);
                    viewModelCollection.Add(viewModel);
                }

                break;
        }

        // The forwarded args are the model collection's, so their NewItems and OldItems hold
        // TModel objects, while their indices still fit this list.
        RaiseCollectionChanged(e);
    }


    /// <summary>
    /// 要素の <see cref="INotifyPropertyChanged.PropertyChanged"/> イベントが発生したときのイベントハンドラです。
    /// </summary>
    /// <param name="sender">イベントの発生源。</param>
    /// <param name="e">イベントのデータ。</param>
    private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is TViewModel item)
        {
            OnItemPropertyChanged(item, e);
        }
    }


    /// <summary>
    /// <see cref="CollectionChanged"/> イベントを発生させます。
    /// </summary>
    /// <param name="e">イベントのデータ。</param>
    private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        CollectionChanged?.Invoke(this, e);
    }


    /// <summary>
    /// <see cref="ItemPropertyChanged"/> イベントを発生させます。
    /// </summary>
    /// <param name="item">要素。</param>
    /// <param name="e">イベントのデータ。</param>
    protected virtual void OnItemPropertyChanged(TViewModel item, PropertyChangedEventArgs e)
    {
        RaiseItemPropertyChanged(item, e);
    }

    /// <summary>
    /// <see cref="ItemPropertyChanged"/> イベントを発生させます。
    /// </summary>
    /// <param name="item">要素</param>
    /// <param name="e">イベントのデータ。</param>
    private void RaiseItemPropertyChanged(TViewModel item, PropertyChangedEventArgs e)
    {
        // The view model itself is passed as the sender, not this collection.
        ItemPropertyChanged?.Invoke(item, e);
    }


    /// <summary>
    /// モデルから対応するビューモデルを取得します。
    /// </summary>
    /// <param name="model">モデル。</param>
    /// <returns>モデルに対応するビューモデル。対応するものがない場合は null。</returns>
    public TViewModel? GetViewModel(TModel model)
    {
        // Finds the model with a linear Equals scan and relies on the alignment to pick the view
        // model at the same index. A model present twice maps to its first position.
        int index = modelCollection.IndexOf(model);
        if (index != -1)
        {
            return Items[index];
        }

        return null;
    }


    /// <summary>
    /// <see cref="INotifyCollectionChanged.CollectionChanged"/> イベントのイベント ハンドラーです。
    /// </summary>
    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    /// <summary>
    /// フックしたビューモデルの <see cref="INotifyPropertyChanged.PropertyChanged"/> イベントのイベント ハンドラーです。
    /// </summary>
    public event PropertyChangedEventHandler? ItemPropertyChanged;
}
