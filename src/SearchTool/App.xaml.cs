/*
 * Starts the program: opens the index database and creates its schema, applies any saved UI
 * language, then builds the main view model and window and shows it before running the first-run
 * check.
 */
using System.Globalization;
using System.Windows;
using App;
using SearchTool.ViewModels;

namespace SearchTool
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var database = new FileIndexDatabase();
            // The schema must exist before GetValue reads the stored language setting below.
            database.CreateSchema();

            // The language is applied before any window or view model reads a resource.
            string language = database.GetValue("AppLanguage", "default");
            // "default" keeps the system's UI culture.
            if (language != "default")
            {
                var culture = new CultureInfo(language);
                // Setting both covers threads started later and the current startup thread.
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                CultureInfo.CurrentUICulture = culture;
            }

            var viewModel = new MainViewModel(database, new IndexingService(database));
            MainWindow = new MainWindow { DataContext = viewModel };
            MainWindow.Show();
            // Runs only after the window is shown.
            viewModel.CheckFirstRunAndShowSettings();
        }
    }
}
