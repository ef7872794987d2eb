namespace MyLibrary.Mvvm;

/// <summary>
/// 選択された状態かどうかを表すプロパティを持つオブジェクトが実装するインターフェイスです。
/// </summary>
public interface ISelectable
{
    /// <summary>
    /// 選択された状態かどうかを取得または設定します。
    /// </summary>
    bool IsSelected { get; set; }

    /// <summary>
    /// <see cref="IsSelected"/> プロパティの値が変化したときに発生するイベントです。
    /// </summary>
    event EventHandler? IsSelectedChanged;
}
