using System;
using System.Windows.Input;

namespace MyLibrary.Mvvm
{
	/// <summary>
	/// ViewModel側に記述するコマンド
	/// </summary>
	public class DelegateCommand : ICommand
	{
		/// <summary>
		/// 実行内容
		/// </summary>
		private readonly Action<object> executeDelegate;

		/// <summary>
		/// 実行可否状態
		/// </summary>
		private readonly Predicate<object> canExecuteDelegate;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="execute">実行内容</param>
		/// <param name="canExecute">実行可否状態</param>
		public DelegateCommand(Action<object> execute, Predicate<object> canExecute = null)
		{
			this.executeDelegate = execute;
			this.canExecuteDelegate = canExecute;
		}

		/// <summary>
		/// 実行内容
		/// </summary>
		/// <param name="parameter">引数</param>
		public void Execute(object parameter = null)
		{
			this.executeDelegate(parameter);
		}

		/// <summary>
		/// 実行可否状態
		/// </summary>
		/// <param name="parameter">引数</param>
		/// <returns>可否状態</returns>
		public bool CanExecute(object parameter = null)
		{
			// A missing predicate means the command can always execute.
			return canExecuteDelegate == null || canExecuteDelegate(parameter);
		}

		/// <summary>
		/// 実行可否状態の変更通知
		/// </summary>
		public void RaiseCanExecuteChanged()
		{
			// Raises the event for every command that listens to CommandManager, not only this
			// one.
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// 実行可否状態が変化したときに発行されるイベント
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			// Handlers are passed to CommandManager, which keeps them as weak references, so
			// callers must keep their own reference to the handler.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
	}
}
