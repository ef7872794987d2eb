using System.Windows;

namespace BatchFiles.Views
{
    /// <summary>
    /// Interaction logic for BatchProjectDialogBox.xaml
    /// </summary>
    public partial class BatchProjectDialogBox : Window
    {
        /// <summary>
        /// Dialog code-behind only; its behaviour comes from the XAML and its data context.
        /// </summary>
        public BatchProjectDialogBox()
        {
            InitializeComponent();
        }
    }
}
