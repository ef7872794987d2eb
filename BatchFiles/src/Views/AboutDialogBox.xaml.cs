using System.Windows;

namespace BatchFiles.Views
{
    /// <summary>
    /// Interaction logic for AboutDialogBox.xaml
    /// </summary>
    public partial class AboutDialogBox : Window
    {
        /// <summary>
        /// Dialog code-behind only; its behaviour comes from the XAML and its data context.
        /// </summary>
        public AboutDialogBox()
        {
            InitializeComponent();
        }
    }
}
