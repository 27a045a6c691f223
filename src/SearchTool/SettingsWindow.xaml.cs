using System.Windows;
using SearchTool.ViewModels;

namespace SearchTool
{
    public partial class SettingsWindow : Window
    {
        public SettingsWindow(SettingsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // MainViewModel reloads the settings only when the dialog ends with true.
            viewModel.CloseAction = () => DialogResult = true;
        }
    }
}
