using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MyLibrary.Mvvm;

/// <summary>
/// <see cref="INotifyPropertyChanged"/> インターフェイスを実装する抽象基底クラスです。
/// </summary>
public abstract class ViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// <see cref="PropertyChanged"/> イベントを呼び出します。
    /// </summary>
    /// <param name="propertyName">プロパティの名前。</param>
    protected void NotifyPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // With CallerMemberName, calling this from a property setter supplies that property's name
        // automatically.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }


    /// <summary>
    /// プロパティの値が変化したときに発生するイベントです。
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;
}
