/*
 * Wraps one Operation model as a command box in the operations list, exposing its command, its
 * selection state, its order and its parameter lists. The parameter view models are rebuilt from
 * the model's Parameters when the command changes and when settings are copied in. Parameters
 * flagged as test parameters also go into a second list, and a change to their Value raises
 * TestParameterChanged. Both public collections are read-only wrappers created once over private
 * observable collections, so bindings keep the same instances while the contents are cleared and
 * refilled.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using BatchFiles.Models;
using BatchFiles.OperationCommands;
using MyLibrary.Mvvm;

namespace BatchFiles.ViewModels
{
	/// <summary>
	/// ファイル操作のコマンドボックス用のビューモデルを表します。
	/// </summary>
	class OperationViewModel : ViewModel, ISelectable
	{

		#region コンストラクター

		/// <summary>
		/// <see cref="OperationViewModel"/> クラスの新しいインスタンスを生成します。
		/// </summary>
		public OperationViewModel() : this(new Operation()) {
		}

		/// <summary>
		/// <see cref="OperationViewModel"/> クラスの新しいインスタンスを生成します。
		/// </summary>
		/// <param name="model"><see cref="Operation"/></param>
		public OperationViewModel(Operation model)
		{
			// Must be assigned before updateParameters runs, because that method reads
			// Model.Parameters.
			Model = model;

			// 表示用パラメーター一覧のビューモデルを更新
			this.readOnlyParameters = new ReadOnlyObservableCollection<ParameterViewModel>(this.parameters);
			// The wrappers are created once and never replaced; updateParameters only refills the
			// underlying collections, so Parameters and TestParameters return the same instances
			// for the object's whole lifetime.
			this.readOnlyTestParameters = new ReadOnlyObservableCollection<ParameterViewModel>(this.testParameters);
			updateParameters();
		}

		#endregion

		#region 非公開フィールド

		/// <summary>
		/// <see cref="IsSelected"/>
		/// </summary>
		private bool isSelected;

		/// <summary>
		/// <see cref="Order"/>
		/// </summary>
		private int order;

		/// <summary>
		/// <see cref="Parameters"/>
		/// </summary>
		private ReadOnlyObservableCollection<ParameterViewModel> readOnlyParameters;

		/// <summary>
		/// <see cref="TestParameters"/>
		/// </summary>
		private ReadOnlyObservableCollection<ParameterViewModel> readOnlyTestParameters;

		/// <summary>
		/// <seealso cref="Parameters"/>
		/// </summary>
		private ObservableCollection<ParameterViewModel> parameters = [];

		/// <summary>
		/// <seealso cref="TestParameters"/>
		/// </summary>
		private ObservableCollection<ParameterViewModel> testParameters = [];

		#endregion

		#region 公開プロパティ

		/// <summary>
		/// Init-only: the same Operation is changed in place by the Command setter and by CopyFrom
		/// rather than being swapped out.
		/// </summary>
		internal Operation Model { get; init; }

		/// <summary>
		/// コマンドボックスが選択中であるかどうかを示す値を取得または設定します。
		/// </summary>
		public bool IsSelected {
			get => this.isSelected;
			// There is no equality check, so assigning the current value still raises both the
			// property notification and IsSelectedChanged.
			set {
				this.isSelected = value;
				NotifyPropertyChanged(nameof(IsSelected));
				RaiseIsSelectedChanged();
			}
		}

		/// <summary>
		/// コマンドボックスの順序を取得します。
		/// </summary>
		public int Order {
			get => this.order;
			internal set {
				this.order = value;
				NotifyPropertyChanged(nameof(Order));
			}
		}
		
		/// <summary>
		/// 現在設定しているファイル操作を取得または設定します。
		/// </summary>
		public IOperationCommand Command {
			get => this.Model.Command;
			set {
				// Only a different command triggers the rebuild and notifications; reassigning the
				// same command leaves the existing parameter view models and subscriptions
				// untouched.
				if (value != this.Model.Command) {
					this.Model.Command = value;

					// 表示用パラメーター一覧のビューモデルを更新
					updateParameters();

					// プロパティ変更通知
					NotifyPropertyChanged(nameof(Command));
					// Raised although the wrapper instances are unchanged, because their contents
					// were just cleared and refilled.
					NotifyPropertyChanged(nameof(Parameters));
					NotifyPropertyChanged(nameof(TestParameters));
					// Raised even when the new command has no test parameters, since the set of
					// test parameters itself may have changed.
					RaiseTestParameterChanged();
				}
			}
		}

		/// <summary>
		/// 現在設定しているファイル操作で用いる表示用パラメーター一覧を取得します。
		/// </summary>
		public ReadOnlyObservableCollection<ParameterViewModel> Parameters => this.readOnlyParameters;

		/// <summary>
		/// テスト実行可能な表示用パラメーター一覧を取得します。
		/// </summary>
		public ReadOnlyObservableCollection<ParameterViewModel> TestParameters => this.readOnlyTestParameters;

		#endregion

		#region 非公開メソッド

		/// <summary>
		/// <see cref="Parameters"/> を更新します。
		/// </summary>
		private void updateParameters()
		{
			// 表示用一覧を更新
			foreach (var tp in this.testParameters) {
				// Unsubscribe before clearing; otherwise discarded view models would keep raising
				// TestParameterChanged when their Value changes, and each rebuild would add
				// further live handlers.
				tp.PropertyChanged -= TestParameter_PropertyChanged;
			}
			this.parameters.Clear();
			this.testParameters.Clear();
			foreach (var p in this.Model.Parameters) {
				// Each entry is wrapped by its key; the same instance goes into Parameters always
				// and into TestParameters only when IsTestParameter is true.
				var parameter = new ParameterViewModel(this.Model.Parameters, p.Key, this.Model);
				this.parameters.Add(parameter);
				if (parameter.IsTestParameter) {
					this.testParameters.Add(parameter);

					// テスト値が変更されたとき、テスト値を更新がされたことを伝えるイベントを発生させる
					parameter.PropertyChanged += TestParameter_PropertyChanged;
				}
			}
		}

		#endregion

		#region 公開メソッド

		/// <summary>
		/// 現在のインスタンスの複製を作成します。
		/// </summary>
		/// <returns>複製</returns>
		public OperationViewModel DeepCopy() => new(this.Model.DeepCopy());

		/// <summary>
		/// 現在のインスタンスを指定したファイル操作からコピーします。
		/// </summary>
		/// <param name="source">コピー元のファイル操作</param>
		public void CopyFrom(OperationViewModel source)
		{
			// ファイル操作の設定をコピー
			this.Model.CopyFrom(source.Model);

			// 表示用一覧を更新
			updateParameters();

			// プロパティ変更通知
			NotifyPropertyChanged(nameof(Command));
			// These notifications mirror the Command setter, because CopyFrom can replace the
			// command and its parameters in one step.
			NotifyPropertyChanged(nameof(Parameters));
			NotifyPropertyChanged(nameof(TestParameters));
			RaiseTestParameterChanged();
		}

		#endregion

		#region イベント

		private void TestParameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only Value changes count; other property changes on a test parameter do not raise
			// TestParameterChanged.
			if (e.PropertyName == "Value") {
				RaiseTestParameterChanged();
			}
		}

		/// <summary>
		/// <see cref="IsSelectedChanged"/> イベントを発生させます。
		/// </summary>
		private void RaiseIsSelectedChanged()
		{
			this.IsSelectedChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// ファイル操作一覧内でコマンドボックスが選択されたとき、または選択解除されたときに発生します。
		/// </summary>
		public event EventHandler? IsSelectedChanged;

		/// <summary>
		/// <see cref="TestParameterChanged"/> イベントを発生させます。
		/// </summary>
		private void RaiseTestParameterChanged()
		{
			this.TestParameterChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// このファイル操作のテスト実行可能なパラメーターのいずれかが変更されたときに発生します。
		/// </summary>
		public event EventHandler? TestParameterChanged;

		#endregion

	}

}
