/*
 * Keeps the app's settings as small files in one folder under the user's local application data.
 * There are three files: a JSON list of target folders, a flag file whose presence alone marks
 * secure mode, and a key file with a random secret protected by Windows DPAPI for the current
 * user. Each setter creates the folder first if it is missing, so no call has to come before
 * another.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Text;

namespace App
{
    public static class AppSettings
    {
        private static readonly string _appDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringResources.GetText14());
        private static readonly string _secureModeFlagFile = Path.Combine(_appDataDir, StringResources.GetText21());
        private static readonly string _foldersConfigFile = Path.Combine(_appDataDir, StringResources.GetText22());
        private static readonly string _secureKeyFile = Path.Combine(_appDataDir, "secure.key");
        
        public static string TargetFoldersJson
        {
            get
            {
                if (File.Exists(_foldersConfigFile))
                {
                    return File.ReadAllText(_foldersConfigFile);
                }
                // With no saved file, the built-in default list is returned, and nothing is
                // written to disk.
                return StringResources.GetText19(); // default
            }
            set
            {
                if (!Directory.Exists(_appDataDir))
                    Directory.CreateDirectory(_appDataDir);
                File.WriteAllText(_foldersConfigFile, value);
            }
        }

        public static bool IsSecureModeEnabled
        {
            // Only whether the flag file exists is checked. Its contents are never read.
            get => File.Exists(_secureModeFlagFile);
            set
            {
                if (!Directory.Exists(_appDataDir))
                    Directory.CreateDirectory(_appDataDir);
                
                if (value)
                {
                    // A key is made only when the flag is absent. Turning secure mode on while it
                    // is already on keeps the existing key, and 32 random bytes become a
                    // 64-character hex secret.
                    if (!File.Exists(_secureModeFlagFile))
                    {
                        // A new random secret goes into the key, kept so that only this Windows
                        // user can read it.
                        File.WriteAllBytes(_secureKeyFile, ProtectedData.Protect(RandomNumberGenerator.GetBytes(32), null, DataProtectionScope.CurrentUser));
                        File.WriteAllText(_secureModeFlagFile, StringResources.GetText20());
                    }
                }
                else
                {
                    // Turning secure mode off removes only the flag. The key file stays, so
                    // SecureModeSecret still returns the last secret.
                    if (File.Exists(_secureModeFlagFile))
                        File.Delete(_secureModeFlagFile);
                }
            }
        }

        /// <summary>
        /// The secret made when secure mode was last turned on, or null when secure mode was
        /// turned on before secrets were kept.
        /// </summary>
        public static string? SecureModeSecret => File.Exists(_secureKeyFile) ? Convert.ToHexString(ProtectedData.Unprotect(File.ReadAllBytes(_secureKeyFile), null, DataProtectionScope.CurrentUser)) : null;
    }
}
