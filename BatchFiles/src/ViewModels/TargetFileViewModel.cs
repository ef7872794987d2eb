/*
 * Wraps one TargetFile for display in the file list, turning its FileSystemInfo into display
 * strings and tracking whether the row is selected. Every value is read from the model at access
 * time rather than cached. TestResult writes back to the model, and IsSelected raises both a
 * property notification and the IsSelectedChanged event.
 */
using BatchFiles.Models;
using MyLibrary;
using MyLibrary.Mvvm;
using System;
using System.IO;

namespace BatchFiles.ViewModels
{
    /// <summary>
    /// 操作の対象のファイルのビューモデルです。
    /// </summary>
    internal class TargetFileViewModel : ViewModel, ISelectable
    {
        /// <summary>
        /// 操作の対象のファイルのモデルを取得または設定します。
        /// </summary>
        private TargetFile model;
        /// <summary>
        /// 操作の対象のファイルのモデルを取得します。
        /// </summary>
        internal TargetFile Model { get { return this.model; } }

        /// <summary>
        /// 項目の選択の状態を取得または設定します。
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// <see cref="TargetFileViewModel"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="model">操作の対象のファイルのモデル。</param>
        public TargetFileViewModel(TargetFile model)
        {
            this.model = model;
        }

        #region 操作の対象のファイルの情報
        /// <summary>
        /// <see cref="System.IO.FileSystemInfo"/> を取得します。
        /// </summary>
        private FileSystemInfo FileSystemInfo { get { return this.model.FileSystemInfo; } }

        /// <summary>
        /// ファイル名を取得します。
        /// </summary>
        public string Name { get { return this.FileSystemInfo.Name; } }

        /// <summary>
        /// ファイルのフルパスを取得します。
        /// </summary>
        public string FullName { get { return this.FileSystemInfo.FullName; } }

        /// <summary>
        /// フォルダー名を取得します。
        /// </summary>
        public string DirectoryName { get { return System.IO.Path.GetDirectoryName(this.FileSystemInfo.FullName); } }

        /// <summary>
        /// ファイルの種類を取得します。
        /// </summary>
        public string FileType
        {
            // Anything that is not a DirectoryInfo is cast to FileInfo. Extension includes the
            // dot, so "report.txt" gives ".txt ファイル". A name without an extension, or one whose
            // extension is blank, gives "ファイル".
            get
            {
                // フォルダーが選択されている場合
                if (this.FileSystemInfo is DirectoryInfo)
                {
                    return "フォルダー";
                }
                // それ以外の場合

                // ファイルはファイルの拡張子なし
                if (string.IsNullOrWhiteSpace(((FileInfo)this.FileSystemInfo).Extension))
                {
                    return "ファイル";
                }
                // それ以外の場合

                // ファイルはファイルの拡張子あり
                return ((FileInfo)this.FileSystemInfo).Extension + " " + "ファイル";
            }
        }

        /// <summary>
        /// ファイルのサイズを取得します。
        /// </summary>
        public string Length
        {
            // Folders have no length and return null; for files the byte count is formatted
            // through FileSizeFormatProvider.CurrentInfo.
            get
            {
                // ファイルのサイズが取得できない場合
                if (this.FileSystemInfo is not FileInfo fileInfo)
                {
                    return null;
                }
                // それ以外の場合

                return string.Format(FileSizeFormatProvider.CurrentInfo, "{0}", fileInfo.Length);
            }
        }

        /// <summary>
        /// ファイルの作成日時を取得します。
        /// </summary>
        public string CreationTime { get { return this.FileSystemInfo.CreationTime.ToString(); } }

        /// <summary>
        /// ファイルの最終更新日時を取得します。
        /// </summary>
        public string LastWriteTime { get { return this.FileSystemInfo.LastWriteTime.ToString(); } }

        #region テスト
        /// <summary>
        /// ファイルのテストの結果を取得または変更します。
        /// </summary>
        public string TestResult { get { return this.model.TestResult; } set { this.model.TestResult = value; NotifyPropertyChanged(nameof(TestResult)); } }
        #endregion
        #endregion

        /// <summary>
        /// 項目が選択されていることを示す値を取得または設定します。
        /// </summary>
        public bool IsSelected
        {
            // The setter has no equality check, so both notifications fire on every assignment,
            // even when the value is unchanged.
            get { return this.isSelected; }
            set
            {
                this.isSelected = value;
                NotifyPropertyChanged(nameof(IsSelected));

                // 項目の選択の状態が変更されたのを通知する
                RaiseIsSelectedChanged();
            }
        }

        /// <summary>
        /// 項目の選択の状態を変更したのを通知します。
        /// </summary>
        private void RaiseIsSelectedChanged()
        {
            // Does nothing when no handler is attached; handlers receive this view model as the
            // sender.
            IsSelectedChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 項目の選択の状態を変更したときに発生します。
        /// </summary>
        public event EventHandler? IsSelectedChanged;
    }
}
