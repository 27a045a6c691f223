/*
 * Backs the settings window. It loads target folders from AppSettings and the language choice from
 * the database's key-value store, lets the user edit them, and writes them back on save. Secure
 * mode is compared with the value read at construction: a change needs confirmation, then the
 * database is reset and its schema recreated. A language change offers a restart that launches the
 * executable again and shuts the current app down. Separate commands reset the database and
 * restart, or run index maintenance.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Diagnostics;
using System.Windows.Forms;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Linq;
using System.Collections.Generic;
using System.Text.Json;
using App;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;

namespace SearchTool.ViewModels
{
    public partial class SettingsViewModel : ObservableObject
    {
        private readonly FileIndexDatabase _database;
        
        public Action? CloseAction { get; set; }

        public ObservableCollection<string> TargetFolders { get; } = new ObservableCollection<string>();
        
        [ObservableProperty]
        private string _databaseSizeText = string.Empty;

        [ObservableProperty]
        private bool _isSecureModeEnabled;
        /// <summary>
        /// Snapshot taken once, so SaveAndClose can tell whether the checkbox really changed.
        /// </summary>
        private readonly bool _initialSecureMode;
        
        // 언어 콤보박스 항목들
        public ObservableCollection<LanguageOption> AvailableLanguages { get; } = new ObservableCollection<LanguageOption>();

        [ObservableProperty]
        private LanguageOption? _selectedLanguage;

        public SettingsViewModel(FileIndexDatabase database)
        {
            _database = database;
            
            // 보안 모드 로드
            _isSecureModeEnabled = AppSettings.IsSecureModeEnabled;
            _initialSecureMode = _isSecureModeEnabled;

            DatabaseSizeText = SearchTool.Properties.Resources.Calculating;
            LoadSettings();
            
            DatabaseSizeText = SearchTool.Properties.Resources.CurrentUsage + " " + _database.GetDatabaseSize();

            // 언어 초기화
            AvailableLanguages.Add(new LanguageOption { Code = "default", DisplayName = SearchTool.Properties.Resources.LangSystemDefault });
            AvailableLanguages.Add(new LanguageOption { Code = "ko-KR", DisplayName = SearchTool.Properties.Resources.LangKorean });
            AvailableLanguages.Add(new LanguageOption { Code = "en-US", DisplayName = SearchTool.Properties.Resources.LangEnglish });

            string savedLang = _database.GetValue("AppLanguage", "default");
            // A stored code that matches no option, or no stored value at all, falls back to the
            // first entry, which is the system default.
            SelectedLanguage = AvailableLanguages.FirstOrDefault(l => l.Code == savedLang) ?? AvailableLanguages[0];
        }

        public class LanguageOption
        {
            public string Code { get; set; } = string.Empty;
            public string DisplayName { get; set; } = string.Empty;
        }

        private void LoadSettings()
        {
            string json = AppSettings.TargetFoldersJson;
            
            try
            {
                // A malformed string throws before anything is added, so the list stays empty. The
                // JSON literal null also adds nothing.
                var folders = JsonSerializer.Deserialize<string[]>(json);
                if (folders != null)
                {
                    foreach (var folder in folders)
                    {
                        TargetFolders.Add(folder);
                    }
                }
            }
            catch { }
        }

        [RelayCommand]
        private void AddFolder()
        {
            using var dialog = new FolderBrowserDialog();
            dialog.Description = SearchTool.Properties.Resources.SelectFolderDesc;
            dialog.ShowNewFolderButton = false;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                string path = dialog.SelectedPath;
                // Network paths beginning with two backslashes are refused with a warning, while
                // non-rooted paths are dropped silently.
                if (path.StartsWith(@"\\"))
                {
                    MessageBox.Show(SearchTool.Properties.Resources.UncPathWarningMsg, SearchTool.Properties.Resources.SecurityWarning, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (!Path.IsPathRooted(path)) return;

                // Duplicates are checked with ordinal, case-sensitive string equality, so C:\Data
                // and c:\data would both be kept.
                if (!TargetFolders.Contains(path))
                    TargetFolders.Add(path);
            }
        }

        [RelayCommand]
        private void RemoveFolder(string? folderPath)
        {
            // A null argument, or a path not in the list, is ignored.
            if (folderPath != null && TargetFolders.Contains(folderPath))
            {
                TargetFolders.Remove(folderPath);
            }
        }

        [RelayCommand]
        private void SaveAndClose()
        {
            // 폴더 목록 저장
            AppSettings.TargetFoldersJson = JsonSerializer.Serialize(TargetFolders.ToArray());

            // The folder list is already saved at this point, before either prompt. Cancelling the
            // secure-mode prompt later does not undo it.
            bool needsRestart = false;

            // 언어 저장
            if (SelectedLanguage != null)
            {
                string oldLang = _database.GetValue("AppLanguage", "default");
                if (SelectedLanguage.Code != oldLang)
                {
                    // The new code is saved at once, even when the secure-mode branch returns
                    // before any restart is offered.
                    _database.SetValue("AppLanguage", SelectedLanguage.Code);
                    needsRestart = true;
                }
            }

            // 보안 모드 저장 (변경 시 메시지 출력)
            if (IsSecureModeEnabled != _initialSecureMode)
            {
                if (MessageBox.Show(SearchTool.Properties.Resources.SecModeChangeConfirm, SearchTool.Properties.Resources.SecModeChangeTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    // 사용자가 '취소(NO)'를 누른 경우 체크박스를 원상복구하고 대기
                    IsSecureModeEnabled = _initialSecureMode;
                    return;
                }

                // 예(YES) 선택 시 암호화 재빌드 진행
                AppSettings.IsSecureModeEnabled = IsSecureModeEnabled;
                _database.ResetDatabase(false);
                _database.CreateSchema(); 
                MessageBox.Show(SearchTool.Properties.Resources.SecModeChangeComplete, SearchTool.Properties.Resources.Notification, MessageBoxButton.OK, MessageBoxImage.Information);
                CloseAction?.Invoke();
                return;
            }

            // Reached only when secure mode did not change. Declining the restart still closes the
            // window.
            if (needsRestart)
            {
                if (MessageBox.Show(SearchTool.Properties.Resources.LangChangeRestartConfirm, SearchTool.Properties.Resources.Notification, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    RestartApplication();
                    return;
                }
            }

            CloseAction?.Invoke();
        }
        
        private void RestartApplication()
        {
            string exePath = Assembly.GetExecutingAssembly().Location;
            if (exePath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
            {
                // Swaps the last four characters: for example SearchTool.dll becomes
                // SearchTool.exe.
                exePath = exePath.Substring(0, exePath.Length - 4) + ".exe";
            }
            // The new process starts before the current app shuts down.
            Process.Start(exePath);
            Application.Current.Shutdown();
        }

        [RelayCommand]
        private void ResetAndRestart()
        {
            if (MessageBox.Show(SearchTool.Properties.Resources.ResetRestartConfirm, SearchTool.Properties.Resources.StorageMgmtTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Restarts right after the reset, with no further prompt.
                _database.ResetDatabase(true);
                RestartApplication();
            }
        }

        [RelayCommand]
        private void OptimizeMemory()
        {
            // Confirms with a message once the maintenance call returns.
            IndexMaintenance.Optimize();
            MessageBox.Show(SearchTool.Properties.Resources.MemoryOptimizedMsg, SearchTool.Properties.Resources.MemoryOptimizedTitle, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
