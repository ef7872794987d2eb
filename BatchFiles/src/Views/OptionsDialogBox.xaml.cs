using System.Windows;

namespace BatchFiles.Views
{
    /// <summary>
    /// Interaction logic for OptionsDialogBox.xaml
    /// </summary>
    public partial class OptionsDialogBox : Window
    {
        /// <summary>
        /// Dialog code-behind only; its behaviour comes from the XAML and its data context.
        /// </summary>
        public OptionsDialogBox()
        {
            InitializeComponent();
        }
    }
}
