namespace App
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using Microsoft.Win32;

    /// <summary>
    /// Provides security-related utilities such as machine-specific key generation.
    /// 데이터 암호화에 사용할 장비별 고유 키 생성을 담당하는 유틸리티 클래스
    /// </summary>
    public static class MachineIdentity
    {
        /// <summary>
        /// Gets a unique encryption key based on the machine name, Windows Product ID and the
        /// user's secret from <see cref="AppSettings.SecureModeSecret"/>.
        /// 장비 이름, Windows Product ID와 사용자 비밀 값을 조합하여 고유한 암호화 키를 생성합니다.
        /// </summary>
        public static string ComputeMachineId()
        {
            string productId = Text.StringResources.GetText73();
            try
            {
                // The 32-bit registry view is read first; the 64-bit view is read only when that
                // gives null or empty. Any exception is swallowed, and productId keeps its last
                // value.
                using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var key = hive.OpenSubKey(Text.StringResources.GetText74()))
                {
                    productId = key?.GetValue(Text.StringResources.GetText75())?.ToString() ?? Text.StringResources.GetText73();
                }

                if (string.IsNullOrEmpty(productId))
                {
                    using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (var key = hive.OpenSubKey(Text.StringResources.GetText74()))
                    {
                        productId = key?.GetValue(Text.StringResources.GetText75())?.ToString() ?? Text.StringResources.GetText73();
                    }
                }
            }
            catch { }

            // The key depends on the machine name, the product ID and the secret kept when secure
            // mode was turned on; a database encrypted before secrets were kept still opens with
            // the fixed part in its place. Renaming the machine, or a different product ID, gives
            // a different key from the one the database was created with.
            var raw = Environment.MachineName + Text.StringResources.GetText64() + productId + (AppSettings.SecureModeSecret ?? Text.StringResources.GetText76());
            using (var sha = SHA256.Create())
            {
                var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(raw));
                var sb = new StringBuilder();
                // SHA-256 yields 32 bytes, each formatted with GetText77 and appended in order, so
                // the key length is fixed for a given format.
                for (int i = 0; i < bytes.Length; i++) sb.Append(bytes[i].ToString(Text.StringResources.GetText77()));
                return sb.ToString();
            }
        }
    }
}
