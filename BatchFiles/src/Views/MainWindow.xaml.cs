using System.Windows;

namespace BatchFiles.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Window code-behind only; its data context is set in App at startup.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
