/*
 * Drives the main search window by keeping the search text, result list and status line bound to
 * the view and passing user actions to a file-index database and an indexing service. Typing
 * starts a debounced query that runs off the UI thread, and its results are posted back through
 * the dispatcher. A one-shot timer trims memory once after two minutes without typing. Indexing is
 * a toggle command: one press starts a scan, which can be forced or limited to recent days, and a
 * second press cancels it; a finished scan reruns the current search and records the finish time.
 * Startup loads folders and the last index time, offers to create or repoint a desktop shortcut,
 * and opens settings when no folders are set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using App;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SearchTool.Models;

namespace SearchTool.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        private readonly FileIndexDatabase _database;
        private readonly IndexingService _indexingService;
        /// <summary>
        /// Replaced on every keystroke; cancelling the previous source drops stale pending
        /// searches, so only the latest text's results reach SearchResults.
        /// </summary>
        private CancellationTokenSource? _searchCts;

        [ObservableProperty]
        private string _searchText = string.Empty;

        [ObservableProperty]
        private ObservableCollection<FileItem> _searchResults = new();

        [ObservableProperty]
        private string _statusText = string.Empty;

        [ObservableProperty]
        private bool _isIndexing;

        /// <summary>
        /// Holds either a formatted timestamp or a no-history marker; the extra notification keeps
        /// LastIndexedTimeText refreshed whenever it changes.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(LastIndexedTimeText))]
        private string _lastIndexedTime = "기록 없음";

        /// <summary>
        /// Compared case-insensitively against Path.GetExtension output, which keeps the leading
        /// dot, so "Setup.EXE" yields ".EXE" and matches ".exe".
        /// </summary>
        private static readonly HashSet<string> _dangerousExtensions = new(StringComparer.OrdinalIgnoreCase)
        {
            ".exe", ".bat", ".cmd", ".vbs", ".ps1", ".js", ".scr", ".com", ".msi", ".jar", ".wsf", ".pif"
        };

        /// <summary>
        /// Set only by LoadSettings; an empty array means no folders are configured, which makes
        /// indexing refuse to run and the first-run check open settings.
        /// </summary>
        public string[] TargetFolders { get; private set; } = Array.Empty<string>();

        /// <summary>
        /// Kept so that a second invocation of the indexing command can cancel the running scan.
        /// </summary>
        private CancellationTokenSource? _indexingCts;

        private DispatcherTimer? _idleTimer;
        /// <summary>
        /// Set once the trim has run; after that, typing no longer restarts the idle timer.
        /// </summary>
        private bool _isInitialTrimDone = false;

        /// <summary>
        /// Treats both the literal placeholder and the localized NoHistory string as never indexed,
        /// since either may be stored, and shows the localized text in both cases.
        /// </summary>
        public string LastIndexedTimeText => $"{Properties.Resources.LastIndexedPrefix} {(LastIndexedTime == "기록 없음" || LastIndexedTime == Properties.Resources.NoHistory ? Properties.Resources.NoHistory : LastIndexedTime)}";

        public MainViewModel(FileIndexDatabase database, IndexingService indexingService)
        {
            _database = database;
            _indexingService = indexingService;

            // The schema must exist before LoadSettings reads LastIndexedTime from the database.
            _database.CreateSchema();

            LoadSettings();
            InitializeIdleTimer();
            StatusText = Properties.Resources.Ready;

            // A never-indexed database replaces the Ready status with the prompt to build an
            // index.
            if (LastIndexedTime == "기록 없음" || LastIndexedTime == Properties.Resources.NoHistory)
            {
                StatusText = Properties.Resources.IndexRequiredWarning;
            }
        }

        private void LoadSettings()
        {
            var foldersJson = AppSettings.TargetFoldersJson;
            try
            {
                // Malformed JSON is swallowed and leaves TargetFolders unchanged; a JSON null
                // becomes an empty array.
                TargetFolders = System.Text.Json.JsonSerializer.Deserialize<string[]>(foldersJson) ?? Array.Empty<string>();
            }
            catch { }

            // Falls back to the localized NoHistory text when nothing was saved, which is why the
            // no-history checks also test that string.
            LastIndexedTime = _database.GetValue("LastIndexedTime", Properties.Resources.NoHistory);
        }

        private void InitializeIdleTimer()
        {
            // Fires only once in effect, because the tick handler stops the timer;
            // OnSearchTextChanged restarts it while typing.
            _idleTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(2) }; // 앱 시작 2분 후 1회만 실행
            _idleTimer.Tick += IdleTimer_Tick;
            _idleTimer.Start();
        }

        private void IdleTimer_Tick(object? sender, EventArgs e)
        {
            _idleTimer?.Stop();

            // This guard keeps the trim to a single run even if the timer is restarted after it
            // has ticked.
            if (!_isInitialTrimDone)
            {
                _isInitialTrimDone = true;
                IndexMaintenance.TrimMemory();
            }
        }

        public void CheckFirstRunAndShowSettings()
        {
            // This is the same path that CreateDesktopShortcut writes, so an existing link here is
            // treated as this app's shortcut.
            var desktopShortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Pinpoint.lnk");
            var currentExe = Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty;

            // 1. 바로가기가 이미 존재하는 경우 (설치 직후 포함)
            if (File.Exists(desktopShortcutPath))
            {
                try
                {
                    // Reaches the shell's shortcut COM object through dynamic binding; any failure
                    // in this branch is swallowed by the empty catch.
                    var shellType = Type.GetTypeFromProgID("WScript.Shell");
                    if (shellType != null)
                    {
                        dynamic? shell = Activator.CreateInstance(shellType);
                        if (shell != null)
                        {
                            dynamic? shortcut = shell.CreateShortcut(desktopShortcutPath);
                            string targetPath = shortcut.TargetPath;

                            // Offers to repoint the link only when it targets a different
                            // executable and the current path is known, as happens when the app is
                            // run from another folder.
                            if (!string.Equals(targetPath, currentExe, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(currentExe))
                            {
                                var result = MessageBox.Show(Properties.Resources.ShortcutUpdateConfirm,
                                                             Properties.Resources.ShortcutUpdateTitle,
                                                             MessageBoxButton.YesNo, MessageBoxImage.Question);
                                if (result == MessageBoxResult.Yes)
                                {
                                    shortcut.TargetPath = currentExe;
                                    shortcut.WorkingDirectory = Path.GetDirectoryName(currentExe);
                                    // The ", 0" suffix selects the first icon resource embedded in
                                    // the executable.
                                    shortcut.IconLocation = currentExe + ", 0";
                                    shortcut.Save();
                                }
                            }
                        }
                    }
                }
                catch { }
                // Recorded even if the COM work failed, so finding the shortcut counts as having
                // asked.
                _database.SetValue("HasAskedShortcut", "1");
            }
            else
            {
                var hasAsked = _database.GetValue("HasAskedShortcut", "0");
                // Asks at most once, and a refusal is remembered the same way as an acceptance.
                if (hasAsked != "1")
                {
                    var result = MessageBox.Show(Properties.Resources.ShortcutCreateConfirm,
                                                 Properties.Resources.ShortcutCreateTitle,
                                                 MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        CreateDesktopShortcut();
                    }
                    _database.SetValue("HasAskedShortcut", "1");
                }
            }

            // Runs after the shortcut prompt so that a setup with no folders ends up in the
            // settings window.
            if (TargetFolders.Length == 0)
            {
                OpenSettings();
            }
        }

        private void CreateDesktopShortcut()
        {
            try
            {
                var shellType = Type.GetTypeFromProgID("WScript.Shell");
                if (shellType == null) return;

                dynamic? shell = Activator.CreateInstance(shellType);
                if (shell == null) return;

                var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                var shortcutPath = Path.Combine(desktopPath, "Pinpoint.lnk");
                
                dynamic? shortcut = shell.CreateShortcut(shortcutPath);
                var exePath = Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty;

                // Without a known executable path, the shortcut is dropped before Save and no
                // message is shown.
                if (string.IsNullOrEmpty(exePath)) return;

                shortcut.TargetPath = exePath;
                shortcut.WorkingDirectory = Path.GetDirectoryName(exePath);
                shortcut.IconLocation = exePath + ", 0";
                shortcut.Save();

                MessageBox.Show(Properties.Resources.ShortcutCreatedMsg,
                                Properties.Resources.ShortcutCreatedTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Errors from COM creation or Save are reported with the exception message instead
                // of being rethrown.
                MessageBox.Show(string.Format(Properties.Resources.ShortcutErrorMsg, ex.Message), 
                                Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [RelayCommand]
        private void OpenSettings()
        {
            // Joins the folders into one string so that a change in count, order or content can be
            // found by a plain string comparison after the dialog closes.
            var oldFolders = string.Join("|", this.TargetFolders);
            var oldSecureMode = AppSettings.IsSecureModeEnabled;

            var settingsViewModel = new SettingsViewModel(_database);
            var settingsWindow = new SettingsWindow(settingsViewModel)
            {
                Owner = Application.Current.MainWindow
            };

            // Only an accepted dialog reloads settings; a cancelled one leaves folders and status
            // as they were.
            if (settingsWindow.ShowDialog() == true)
            {
                LoadSettings();
                var newFolders = string.Join("|", this.TargetFolders);

                bool secModeChanged = false;
                if (oldSecureMode != AppSettings.IsSecureModeEnabled)
                {
                    StatusText = Properties.Resources.SecModeStatusChanged;
                    secModeChanged = true;
                    
                    // 검색 결과 초기화 (이전 결과가 보이지 않도록 함)
                    SearchText = string.Empty;
                    SearchResults?.Clear();
                }

                // A secure-mode change takes precedence, so only one message is shown; for
                // example, folders A|B becoming A|C with secure mode unchanged gives the
                // update-required warning once an index exists.
                if (!secModeChanged && oldFolders != newFolders)
                {
                    if (LastIndexedTime == "기록 없음" || LastIndexedTime == Properties.Resources.NoHistory)
                    {
                        StatusText = Properties.Resources.IndexRequiredWarning;
                    }
                    else
                    {
                        StatusText = Properties.Resources.UpdateRequiredWarning;
                    }
                }
            }
        }

        /// <summary>
        /// Called whenever the query is blank, so an empty search box shows either the index prompt
        /// or Ready.
        /// </summary>
        private void ResetStatusText()
        {
            if (LastIndexedTime == "기록 없음" || LastIndexedTime == Properties.Resources.NoHistory)
            {
                StatusText = Properties.Resources.IndexRequiredWarning;
            }
            else
            {
                StatusText = Properties.Resources.Ready;
            }
        }

        private void ExecuteSearch(string query)
        {
            // Runs synchronously on the caller's thread, unlike the debounced path in
            // OnSearchTextChanged.
            var results = _database.SearchFiles(query);
            SearchResults = new ObservableCollection<FileItem>(results);
            // The pattern strips Unicode control and other format characters except CR, LF and
            // tab; the stripped text only decides whether the query counts as blank.
            var sanitizedQuery = Regex.Replace(query ?? string.Empty, "[\\p{C}-[\\r\\n\\t]]+", "");
            if (string.IsNullOrWhiteSpace(sanitizedQuery))
            {
                ResetStatusText();
            }
            else
            {
                // The format text is chosen by the UI language here instead of being read from the
                // resource file.
                var format = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ko" ? "검색 완료 ({0}개)" : "Search completed ({0} items)";
                StatusText = string.Format(format, results.Count);
            }
        }

        partial void OnSearchTextChanged(string value)
        {
            // Before the first trim, each keystroke pushes the idle tick another two minutes out.
            if (!_isInitialTrimDone && _idleTimer != null)
            {
                _idleTimer.Stop();
                _idleTimer.Start(); // debounce: 입력 중에는 타이머를 계속 연장합니다.
            }

            _searchCts?.Cancel();
            _searchCts = new CancellationTokenSource();
            var token = _searchCts.Token;

            var sanitizedQuery = Regex.Replace(value ?? string.Empty, "[\\p{C}-[\\r\\n\\t]]+", "");
            // Caps the query at 100 characters after stripping, so 150 typed characters are
            // searched on their first 100.
            if (sanitizedQuery.Length > 100)
            {
                sanitizedQuery = sanitizedQuery.Substring(0, 100);
            }

            // A 300 ms debounce: if a later keystroke cancels the token first, the delay ends
            // cancelled and the continuation returns without querying.
            Task.Delay(300, token).ContinueWith(async t =>
            {
                if (t.Status != TaskStatus.RanToCompletion) return;
                // The query runs on the thread pool, and the token is checked again afterwards
                // because the text may have changed while it ran.
                var results = await Task.Run(() => _database.SearchFiles(sanitizedQuery));
                if (token.IsCancellationRequested) return;

                // Results are applied on the UI thread because SearchResults and StatusText are
                // bound to the view.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SearchResults = new ObservableCollection<FileItem>(results);
                    if (string.IsNullOrWhiteSpace(sanitizedQuery))
                    {
                        ResetStatusText();
                    }
                    else
                    {
                        StatusText = string.Format(Properties.Resources.SearchCompleted, results.Count);
                    }
                });
            });
        }

        /// <summary>
        /// Concurrent execution is allowed so that the command can be invoked while it is running,
        /// which is how a second press cancels indexing.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = true)]
        private async Task StartIndexingAsync(object? parameter)
        {
            if (IsIndexing)
            {
                _indexingCts?.Cancel();
                return;
            }

            if (TargetFolders == null || TargetFolders.Length == 0)
            {
                MessageBox.Show(Properties.Resources.NoTargetFoldersMsg, Properties.Resources.NoTargetFoldersTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                OpenSettings();
                return;
            }

            // Holding Shift while invoking the command forces a full rebuild.
            bool isForce = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            int? limitDays = null;

            // A parameter of "-1" also forces a rebuild, and any other integer limits the scan to
            // that many days, so "7" gives limitDays 7; non-numeric text is ignored.
            if (parameter != null)
            {
                string paramStr = parameter.ToString() ?? string.Empty;
                if (paramStr == "-1")
                {
                    isForce = true;
                }
                else if (int.TryParse(paramStr, out int days))
                {
                    limitDays = days;
                }
            }

            IsIndexing = true;
            _indexingCts = new CancellationTokenSource();

            // The Progress object captures the UI context here, so reports from the indexing
            // service update StatusText on the UI thread.
            IProgress<string> progress = new Progress<string>(msg => StatusText = msg);

            try
            {
                if (isForce)
                {
                    progress.Report(Properties.Resources.InitializingIndex);
                    // A forced run does database maintenance off the UI thread before the rescan
                    // starts.
                    await Task.Run(() => _database.RunMaintenance());
                }

                await _indexingService.IndexAsync(TargetFolders, progress, _indexingCts.Token, isForce, limitDays);
                
                // Refreshes the visible results against the updated index using the current query.
                ExecuteSearch(SearchText);
                
                // Stored in a fixed, sortable format and saved so that the next launch knows an
                // index exists.
                LastIndexedTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                _database.SetValue("LastIndexedTime", LastIndexedTime);
                // The status is overwritten only for an empty query; otherwise the result count
                // set by ExecuteSearch stays.
                if (string.IsNullOrWhiteSpace(SearchText))
                {
                    if (isForce) StatusText = Properties.Resources.ReadyFullRefresh;
                    else if (limitDays.HasValue) StatusText = string.Format(Properties.Resources.ReadyRangeScan, limitDays.Value);
                    else StatusText = Properties.Resources.Ready;
                }
            }
            catch (OperationCanceledException)
            {
                StatusText = Properties.Resources.IndexingCanceled;
            }
            catch (Exception ex)
            {
                StatusText = Properties.Resources.IndexingFailed;
                MessageBox.Show(ex.Message, Properties.Resources.IndexingError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Always cleared, so the command returns to start mode after success, cancellation
                // or failure.
                IsIndexing = false;
            }
        }

        [RelayCommand]
        private void OpenFile(FileItem? item)
        {
            if (item == null || string.IsNullOrEmpty(item.Path)) return;

            try
            {
                // 디렉토리는 위험 확장자 검사를 건너뜀
                if (!item.IsDirectory)
                {
                    string ext = System.IO.Path.GetExtension(item.Path);
                    // Directories skip this check, and files with a listed extension need an
                    // explicit Yes before they are launched.
                    if (_dangerousExtensions.Contains(ext))
                    {
                        var result = MessageBox.Show(
                            string.Format(Properties.Resources.DangerousFileWarning, ext, item.Name),
                            Properties.Resources.SecurityWarning, MessageBoxButton.YesNo, MessageBoxImage.Warning);

                        if (result != MessageBoxResult.Yes)
                            return;
                    }
                }

                // Shell execution opens files with their associated program and folders in the
                // file manager.
                var psi = new ProcessStartInfo(item.Path) { UseShellExecute = true };
                Process.Start(psi);
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.CannotOpenFile, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [RelayCommand]
        private void OpenFileLocation(FileItem? item)
        {
            if (item == null || string.IsNullOrEmpty(item.Path)) return;

            try
            {
                // The path is quoted so that spaces survive, and /select opens the containing
                // folder with the item highlighted.
                Process.Start("explorer.exe", $"/select,\"{item.Path}\"");
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.CannotOpenFileLocation, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [RelayCommand]
        private void CopyFilePath(FileItem? item)
        {
            if (item != null && !string.IsNullOrEmpty(item.Path))
            {
                // Another program may hold the clipboard open, and then SetText throws.
                try
                {
                    Clipboard.SetText(item.Path);
                }
                catch (Exception)
                {
                    MessageBox.Show(Properties.Resources.CannotCopyPath, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHObjectProperties")]
        private static extern bool SHObjectProperties(IntPtr hwnd, uint shopObjectType, string pszObjectName, string? pszPropertyPage);

        [RelayCommand]
        private void ShowFileProperties(FileItem? item)
        {
            if (item == null || string.IsNullOrEmpty(item.Path)) return;

            try
            {
                // Tells the shell that pszObjectName is a file path.
                const uint SHOP_FILEPATH = 0x00000002;
                // Passes no owner window and no specific page; a false return shows an error
                // instead of throwing.
                bool success = SHObjectProperties(IntPtr.Zero, SHOP_FILEPATH, item.Path, null);

                if (!success)
                {
                    MessageBox.Show(Properties.Resources.CannotShowProperties, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.ShowPropertiesError, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
