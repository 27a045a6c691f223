namespace App
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using Microsoft.Data.Sqlite;

    /// <summary>
    /// 프로세스가 사용하는 메모리를 정리합니다.
    /// </summary>
    public static class IndexMaintenance
    {
        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "SetProcessWorkingSetSize")]
        private static extern bool SetProcessWorkingSetSize(IntPtr hProcess, IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize);

        /// <summary>
        /// SQLite 연결 풀을 비운 뒤 메모리를 정리합니다.
        /// </summary>
        public static void Optimize()
        {
            SqliteConnection.ClearAllPools();
            TrimMemory();
        }

        /// <summary>
        /// 전체 압축 GC를 한 번 수행하고, Windows에서는 비워진 작업 집합을 시스템에 돌려줍니다.
        /// </summary>
        public static void TrimMemory()
        {
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);

            if (OperatingSystem.IsWindows())
            {
                // -1, -1 asks Windows to page out as much of the working set as it can.
                using (Process process = Process.GetCurrentProcess())
                {
                    _ = SetProcessWorkingSetSize(process.Handle, new IntPtr(-1), new IntPtr(-1));
                }
            }
        }
    }
}
