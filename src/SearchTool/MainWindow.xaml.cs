/*
 * Loads the main window's XAML layout; its data comes from the DataContext set at startup.
 */
using System.Windows;

namespace SearchTool
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
