using System.Windows;

namespace BatchFiles.Views
{
    /// <summary>
    /// Interaction logic for InputDialogBox.xaml
    /// </summary>
    public partial class InputDialogBox : Window
    {
        /// <summary>
        /// Dialog code-behind only; its behaviour comes from the XAML and its data context.
        /// </summary>
        public InputDialogBox()
        {
            InitializeComponent();
        }
    }
}
