using System.Windows;

namespace BatchFiles.Views
{
    /// <summary>
    /// Interaction logic for MessageDialogBox.xaml
    /// </summary>
    public partial class MessageDialogBox : Window
    {
        /// <summary>
        /// Dialog code-behind only; its behaviour comes from the XAML and its data context.
        /// </summary>
        public MessageDialogBox()
        {
            InitializeComponent();
        }
    }
}
