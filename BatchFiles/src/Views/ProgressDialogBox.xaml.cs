/*
 * Code-behind for the progress window; the constructor only loads its XAML content.
 */
using System.Windows;

namespace BatchFiles.Views
{
    /// <summary>
    /// ProgressDialogBox.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressDialogBox : Window
    {
        public ProgressDialogBox()
        {
            InitializeComponent();
        }
    }
}
