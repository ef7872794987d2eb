using System.Windows.Input;

namespace BatchFiles.ViewModels
{
    /// <summary>
    /// 進行状況を表示するダイアログボックスのビューモデルです。
    /// </summary>
    internal class ProgressDialogBoxViewModel : DialogBoxViewModel
    {
        /// <summary>
        /// 進行状況が表示するダイアログボックスのタイトルを取得または設定します。
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// 実行中の操作を取得または設定します。
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// 処理を中止するコマンドを取得または設定します。
        /// </summary>
        public ICommand CancelTaskCommand { get; set; }
    }
}
