/*
 * Keeps key/value pairs, a list of folder paths and a searchable file table in one SQLite file
 * under the local application data folder. The constructor fixes the folder, the file path and the
 * connection string once. Every database method then opens its own short-lived connection from
 * that string. When AppSettings.IsSecureModeEnabled is set, each method first runs a command built
 * around MachineIdentity.ComputeMachineId on that connection before its real work. ResetDatabase
 * releases pooled connections and deletes the matching files in the folder, and CreateStore hands
 * the same connection string to a DatabaseService.
 */
namespace App
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Microsoft.Data.Sqlite;
    using SearchTool.Models;

    /// <summary>
    /// 애플리케이션의 로컬 데이터베이스(SQLite) 접근을 관리하는 클래스입니다.
    /// 로컬 AppData 폴더에 DB 파일을 생성하며, 보안 옵션 사용 시 장비별 키로 암호화를 적용합니다.
    /// </summary>
    public class FileIndexDatabase
    {
        /// <summary>
        /// Set once in the constructor and shared by every method and by CreateStore, so all of
        /// them reach the same database file.
        /// </summary>
        private readonly string connectionString;
        /// <summary>
        /// Folder that holds the database file and its companion files; GetDatabaseSize and
        /// ResetDatabase scan it with the same search pattern.
        /// </summary>
        private readonly string databaseDirectory;
        private readonly string databaseFilePath;

        /// <summary>
        /// 데이터베이스 파일이 저장될 폴더 경로를 가져옵니다.
        /// </summary>
        public string DatabaseDirectory => this.databaseDirectory;

        /// <summary>
        /// 실제 SQLite 데이터베이스 파일의 전체 경로를 가져옵니다.
        /// </summary>
        public string DatabaseFilePath => this.databaseFilePath;

        /// <summary>
        /// <see cref="FileIndexDatabase"/>의 새 인스턴스를 초기화합니다.
        /// %LocalAppData% 아래에 DB 경로를 설정합니다.
        /// </summary>
        public FileIndexDatabase()
        {
            // 로컬 AppData 경로 설정
            this.databaseDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Text.StringResources.GetText14());

            // 폴더가 없으면 생성
            if (!Directory.Exists(this.DatabaseDirectory))
            {
                // CreateDirectory also creates any missing parent folders, and it does nothing if
                // the folder already exists. The existence check only saves that call.
                _ = Directory.CreateDirectory(this.DatabaseDirectory);
            }

            // The file name comes from the string resources, so the database sits directly inside
            // DatabaseDirectory.
            this.databaseFilePath = Path.Combine(this.DatabaseDirectory, Text.StringResources.GetText42());

            // The file path is placed between two resource strings by plain concatenation. The
            // connection string therefore changes only if the folder or those resources change.
            this.connectionString = Text.StringResources.GetText43() + this.DatabaseFilePath + Text.StringResources.GetText44();
        }

        /// <summary>
        /// 최초 실행 시 필요한 SQLite 테이블 및 인덱스 구조를 초기화합니다.
        /// </summary>
        public void CreateSchema()
        {
            // The connection is disposed at the end of this block. Any per-connection state set
            // below lasts only for these commands.
            using (SqliteConnection connection = new SqliteConnection(this.connectionString))
            {
                connection.Open();

                // The secure-mode command must run on this same connection before the other
                // commands. A new connection starts without it, which is why every method below
                // repeats this step.
                if (AppSettings.IsSecureModeEnabled)
                {
                    using (SqliteCommand cmdKey = connection.CreateCommand())
                    {
                        string encryptionKey = MachineIdentity.ComputeMachineId();
                        cmdKey.CommandText = Text.StringResources.GetText23() + encryptionKey + Text.StringResources.GetText24();
                        _ = cmdKey.ExecuteNonQuery();
                    }
                }

                using (SqliteCommand command = connection.CreateCommand())
                {
                    // The commands run in a fixed order on one connection: the optional
                    // secure-mode command, then two commands whose failures propagate, then a
                    // third whose SqliteException is ignored.
                    command.CommandText = Text.StringResources.GetText45();
                    _ = command.ExecuteNonQuery();
                }

                using (SqliteCommand cmdMigrate = connection.CreateCommand())
                {
                    cmdMigrate.CommandText = Text.StringResources.GetText46();
                    _ = cmdMigrate.ExecuteNonQuery();
                }

                // A SqliteException from this last command is swallowed, so CreateSchema still
                // returns normally. Any other exception type still propagates to the caller.
                try
                {
                    using (SqliteCommand cmdRename = connection.CreateCommand())
                    {
                        cmdRename.CommandText = Text.StringResources.GetText47();
                        _ = cmdRename.ExecuteNonQuery();
                    }
                }
                catch (SqliteException)
                {
                    // 실패 시 무시
                }
            }
        }

        /// <summary>
        /// 특정 설정 키 값을 데이터베이스에서 조회합니다. 존재하지 않으면 기본값을 반환합니다.
        /// </summary>
        /// <param name="key">조회할 설정 키</param>
        /// <param name="defaultValue">키가 없을 경우 반환할 기본값</param>
        /// <returns>데이터베이스에 저장된 값 또는 기본값</returns>
        public string GetValue(string key, string defaultValue = "")
        {
            // A new connection is opened on every call, and the secure-mode step is repeated for
            // it.
            using (SqliteConnection connection = new SqliteConnection(this.connectionString))
            {
                connection.Open();

                if (AppSettings.IsSecureModeEnabled)
                {
                    using (SqliteCommand cmdKey = connection.CreateCommand())
                    {
                        cmdKey.CommandText = Text.StringResources.GetText23() + MachineIdentity.ComputeMachineId() + Text.StringResources.GetText24();
                        _ = cmdKey.ExecuteNonQuery();
                    }
                }

                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = Text.StringResources.GetText48();
                    // GetValue and SetValue bind the key under the same resource parameter name.
                    // The key is never placed in the command text itself.
                    _ = command.Parameters.AddWithValue(Text.StringResources.GetText49(), key);

                    object? result = command.ExecuteScalar();
                    // With no row, ExecuteScalar gives null and defaultValue is returned. A row
                    // whose value is SQL NULL comes back as DBNull, whose ToString is an empty
                    // string. That case returns "" rather than defaultValue.
                    return result != null ? result.ToString() ?? defaultValue : defaultValue;
                }
            }
        }

        /// <summary>
        /// 설정 항목을 데이터베이스에 저장하거나 업데이트합니다.
        /// </summary>
        /// <param name="key">저장할 키</param>
        /// <param name="value">저장할 값</param>
        public void SetValue(string key, string value)
        {
            // Opens its own connection, keys it when secure mode is on, then runs a single
            // parameterized command with the key and the value.
            using (SqliteConnection connection = new SqliteConnection(this.connectionString))
            {
                connection.Open();

                if (AppSettings.IsSecureModeEnabled)
                {
                    using (SqliteCommand cmdKey = connection.CreateCommand())
                    {
                        cmdKey.CommandText = Text.StringResources.GetText23() + MachineIdentity.ComputeMachineId() + Text.StringResources.GetText24();
                        _ = cmdKey.ExecuteNonQuery();
                    }
                }

                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = Text.StringResources.GetText50();
                    // The key uses the same parameter name as in GetValue, and the value gets a
                    // second parameter.
                    _ = command.Parameters.AddWithValue(Text.StringResources.GetText49(), key);
                    _ = command.Parameters.AddWithValue(Text.StringResources.GetText51(), value);
                    _ = command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 대상 폴더 목록을 데이터베이스에 다시 기록합니다.
        /// </summary>
        /// <param name="targetFolders">루트 폴더 경로 목록 (null 또는 비어있으면 전체 초기화만 수행)</param>
        public void RebuildIndex(IEnumerable<string>? targetFolders = null)
        {
            // targetFolders is enumerated twice, once by Any and once by foreach. A lazily built
            // sequence is therefore evaluated twice and should yield the same items both times.
            using (SqliteConnection connection = new SqliteConnection(this.connectionString))
            {
                connection.Open();

                if (AppSettings.IsSecureModeEnabled)
                {
                    using (SqliteCommand cmdKey = connection.CreateCommand())
                    {
                        cmdKey.CommandText = Text.StringResources.GetText23() + MachineIdentity.ComputeMachineId() + Text.StringResources.GetText24();
                        _ = cmdKey.ExecuteNonQuery();
                    }
                }

                using (SqliteCommand command = connection.CreateCommand())
                {
                    // 타겟 폴더가 없으면 전체 데이터 삭제 후 리턴 (Clear All)
                    if (targetFolders == null || !targetFolders.Any())
                    {
                        // This branch runs one command outside any transaction and returns without
                        // inserting anything.
                        command.CommandText = Text.StringResources.GetText52();
                        _ = command.ExecuteNonQuery();
                        return;
                    }

                    // Bulk Insert via Transaction
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    {
                        // The old rows are removed inside the same transaction as the inserts, so
                        // a failed insert rolls the removal back as well.
                        command.CommandText = Text.StringResources.GetText53();
                        // Microsoft.Data.Sqlite requires every command on a connection with a
                        // pending transaction to carry that transaction. Without this assignment
                        // ExecuteNonQuery throws.
                        command.Transaction = transaction;
                        _ = command.ExecuteNonQuery();

                        using (SqliteCommand cmdInsert = connection.CreateCommand())
                        {
                            cmdInsert.CommandText = Text.StringResources.GetText54();

                            cmdInsert.Transaction = transaction;
                            // One parameter object is created and added once. Only its Value
                            // changes per path, so the prepared insert is reused for every row.
                            SqliteParameter pPath = new SqliteParameter { ParameterName = Text.StringResources.GetText26() };
                            cmdInsert.Parameters.Add(pPath);

                            // Paths are inserted in the order given. For example, three folders
                            // produce three executions of cmdInsert, all inside the same
                            // transaction.
                            foreach (string path in targetFolders)
                            {
                                pPath.Value = path;
                                _ = cmdInsert.ExecuteNonQuery();
                            }
                        }
                        // If any insert throws before this point, disposing the transaction rolls
                        // back the removal and every insert, so the list is replaced whole or not
                        // at all. Duplicate paths are inserted as given.
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// 저장된 항목을 정리하는 명령을 실행합니다.
        /// </summary>
        public void ClearEntries()
        {
            // Opens its own connection, keys it when secure mode is on, then runs one resource
            // command with no parameters and no transaction.
            using (SqliteConnection connection = new SqliteConnection(this.connectionString))
            {
                connection.Open();

                if (AppSettings.IsSecureModeEnabled)
                {
                    using (SqliteCommand cmdKey = connection.CreateCommand())
                    {
                        cmdKey.CommandText = Text.StringResources.GetText23() + MachineIdentity.ComputeMachineId() + Text.StringResources.GetText24();
                        _ = cmdKey.ExecuteNonQuery();
                    }
                }

                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = Text.StringResources.GetText55();
                    _ = command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 사용자 검색어를 바탕으로 인덱스가 된 테이블에서 매칭 데이터를 조회합니다.
        /// </summary>
        /// <param name="searchText">검색할 텍스트</param>
        /// <returns>검색된 FileItem 리스트</returns>
        public List<SearchTool.Models.FileItem> SearchFiles(string searchText)
        {
            List<SearchTool.Models.FileItem> results = new List<SearchTool.Models.FileItem>();

            // Null, empty or whitespace-only input returns an empty list without opening a
            // connection.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return results;
            }

            // 공백으로 분리하여 논리곱(AND) 검색 지원
            string[] terms = searchText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Splitting is on the space character only, so tabs or other whitespace stay inside a
            // term. This check catches input such as a lone tab, which passed the whitespace test
            // but splits into one term. Actually IsNullOrWhiteSpace already rejects that, so this
            // branch only guards the array length.
            if (terms.Length == 0)
            {
                return results;
            }

            using (SqliteConnection connection = new SqliteConnection(this.connectionString))
            {
                connection.Open();

                if (AppSettings.IsSecureModeEnabled)
                {
                    using (SqliteCommand cmdKey = connection.CreateCommand())
                    {
                        cmdKey.CommandText = Text.StringResources.GetText23() + MachineIdentity.ComputeMachineId() + Text.StringResources.GetText24();
                        _ = cmdKey.ExecuteNonQuery();
                    }
                }

                // WHERE 절 동적 생성
                System.Text.StringBuilder sb = new System.Text.StringBuilder(Text.StringResources.GetText56());
                List<SqliteParameter> parameters = new List<SqliteParameter>();

                // Each term adds one clause and one parameter whose name is formatted with the
                // term's index, which keeps the parameter names unique. For "ab cd", index 0 and
                // index 1 each get their own parameter.
                for (int index = 0; index < terms.Length; index++)
                {
                    // The joining text goes only between clauses. Two terms give clause0, joiner,
                    // clause1.
                    if (index > 0)
                    {
                        _ = sb.Append(Text.StringResources.GetText57());
                    }

                    string item = terms[index];

                    // 접두 기호로 시작하면 나머지 문자열을 그대로 매개변수로 사용
                    if (item.StartsWith(Text.StringResources.GetText58()) && item.Length > 2)
                    {
                        // Substring(1) drops exactly one leading character. A term with the prefix
                        // but a length of two or less fails the test above and is handled by the
                        // later branches instead.
                        string keyword = item.Substring(1);

                        // The prefix branch uses its own clause format and binds the remainder
                        // unchanged, with no added pattern characters.
                        _ = sb.Append(string.Format(Text.StringResources.GetText59(), index));
                        parameters.Add(new SqliteParameter(string.Format(Text.StringResources.GetText60(), index), keyword));
                    }
                    // 사용자가 입력한 와일드카드 문자는 LIKE 패턴 문자로 치환합니다.
                    else if (item.Contains(Text.StringResources.GetText61()) || item.Contains(Text.StringResources.GetText62()))
                    {
                        // Both user wildcard characters are replaced before binding. The term is
                        // otherwise bound as typed and is not wrapped like the plain case.
                        string pattern = item.Replace(Text.StringResources.GetText61(), Text.StringResources.GetText63()).Replace(Text.StringResources.GetText62(), Text.StringResources.GetText64());
                        _ = sb.Append(string.Format(Text.StringResources.GetText65(), index));
                        parameters.Add(new SqliteParameter(string.Format(Text.StringResources.GetText60(), index), pattern));
                    }
                    // 완성되지 않은 한글 자모만으로 된 검색어
                    else if (HangulJamo.IsJamoOnly(item))
                    {
                        // Jamo-only terms, as defined by HangulJamo.IsJamoOnly, use a different
                        // clause format from plain terms. They are wrapped with the same resource
                        // string on both sides.
                        _ = sb.Append(string.Format(Text.StringResources.GetText66(), index));
                        parameters.Add(new SqliteParameter(string.Format(Text.StringResources.GetText60(), index), Text.StringResources.GetText63() + item + Text.StringResources.GetText63()));
                    }
                    else
                    {
                        _ = sb.Append(string.Format(Text.StringResources.GetText65(), index));
                        parameters.Add(new SqliteParameter(string.Format(Text.StringResources.GetText60(), index), Text.StringResources.GetText63() + item + Text.StringResources.GetText63()));
                    }
                }

                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = sb.ToString();
                    // All parameters are added at once after the text is complete, so each clause
                    // and its parameter share the same index suffix.
                    command.Parameters.AddRange(parameters.ToArray());

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string name = reader.GetString(1); // name (alias)

                            // The query's columns are read by position: 0 id, 1 name, 2 directory,
                            // 3 extension, 4 size, 5 modification ticks, 6 directory flag.
                            // Changing the selected column order breaks this mapping. Columns 1
                            // and 2 are read without a null check. For columns 3 to 6, null gives
                            // an empty extension, a size of 0, DateTime.MinValue and false.
                            // IsDirectory is true only when column 6 equals exactly 1, and DirId
                            // is always 0.
                            string directoryPath = reader.GetString(2);

                            // 폴더/파일 여부는 7번째 컬럼 값을 따름
                            bool isDir = !reader.IsDBNull(6) && reader.GetInt32(6) == 1;
                            // Path.Combine returns name alone when it is rooted, and on .NET
                            // Framework it throws ArgumentException for characters invalid in
                            // paths. Example: "C:\" and "a.txt" give "C:\a.txt".
                            string itemPath = Path.Combine(directoryPath, name);

                            // FileItem 객체 생성
                            SearchTool.Models.FileItem itemObj = new SearchTool.Models.FileItem
                            {
                                Id = reader.GetInt64(0),
                                Name = name,
                                Path = itemPath,
                                DirId = 0L,

                                // 확장자, 크기, 수정일, 폴더여부
                                Extension = reader.IsDBNull(3) ? string.Empty : reader.GetString(3),
                                Size = reader.IsDBNull(4) ? 0L : reader.GetInt64(4),
                                ModifiedDate = reader.IsDBNull(5) ? DateTime.MinValue : new DateTime(reader.GetInt64(5)),
                                IsDirectory = isDir
                            };

                            // Rows are added in the order the reader returns them. No sorting or
                            // deduplication happens here.
                            results.Add(itemObj);
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// 동일한 연결 문자열을 사용하는 <see cref="DatabaseService"/>를 생성합니다.
        /// </summary>
        public DatabaseService CreateStore()
        {
            // The store receives the connection string but not the secure-mode step, which lives
            // in this class's methods.
            return new DatabaseService(this.connectionString);
        }

        #region Database Operations

        // 데이터베이스 파일 총 용량을 MB 단위로 반환합니다.
        public string GetDatabaseSize()
        {
            // Stays 0 when the folder is missing or no file can be measured, so the result then
            // reports zero.
            long totalBytes = 0L;

            if (Directory.Exists(this.DatabaseDirectory))
            {
                // Files that throw while being measured, for example while in use, are skipped.
                // They still count as 0 rather than failing the whole sum.
                string[] files = Directory.GetFiles(this.DatabaseDirectory, Text.StringResources.GetText67());
                foreach (string file in files)
                {
                    try
                    {
                        totalBytes += new FileInfo(file).Length;
                    }
                    catch
                    {
                        // 파일에 접근 중인 경우 무시
                    }
                }
            }

            // Bytes are divided by 1024 twice. For example, 5,242,880 bytes gives 5.0, formatted
            // with the resource format string.
            double mb = totalBytes / 1024.0 / 1024.0;
            return string.Format(Text.StringResources.GetText68(), mb);
        }

        /// <summary>
        /// 데이터베이스 파일 초기화(DB, SHM, WAL)
        /// </summary>
        /// <param name="resetSettings">true이면 추가 파일도 먼저 삭제합니다.</param>
        public void ResetDatabase(bool resetSettings = false)
        {
            // SQLite 연결 풀 정리를 위해 GC 수집 및 대기 후 강제 초기화
            GC.Collect();
            // Collecting and waiting for finalizers lets undisposed connections release their
            // handles. ClearAllPools then closes pooled connections that would otherwise keep the
            // files open.
            GC.WaitForPendingFinalizers();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();

            // 파일 잠금 해제를 위한 짧은 대기
            System.Threading.Thread.Sleep(200);

            // If the folder does not exist, nothing is deleted and the method returns quietly.
            if (Directory.Exists(this.DatabaseDirectory))
            {
                // The two extra files are deleted first, each in its own try. A failure on one
                // never stops the other or the database file deletion.
                if (resetSettings)
                {
                    string foldersConfigPath = Path.Combine(this.DatabaseDirectory, Text.StringResources.GetText22());
                    string secureModeFlagPath = Path.Combine(this.DatabaseDirectory, Text.StringResources.GetText21());

                    try
                    {
                        if (File.Exists(foldersConfigPath))
                        {
                            File.Delete(foldersConfigPath);
                        }
                    }
                    catch
                    {
                        // 삭제 실패 시 넘김
                    }

                    try
                    {
                        if (File.Exists(secureModeFlagPath))
                        {
                            File.Delete(secureModeFlagPath);
                        }
                    }
                    catch
                    {
                        // 삭제 실패 시 넘김
                    }
                }

                // DB*, WAL, SHM 등을 한 번에 삭제
                string[] dbFiles = Directory.GetFiles(this.DatabaseDirectory, Text.StringResources.GetText67());
                // The same search pattern as GetDatabaseSize, so every file counted in the size is
                // a deletion candidate.
                foreach (string file in dbFiles)
                {
                    // 재시도 로직 (파일 잠금 대기) - 최대 5회
                    int retryCount = 5;
                    // Only an IOException triggers a retry. A file that stays locked gets five
                    // attempts with 200 ms sleeps and is then left in place without an error. Any
                    // other exception skips the file at once.
                    while (retryCount > 0)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (IOException)
                        {
                            // The decrement and sleep happen before continue, so the loop ends
                            // after the fifth failed attempt.
                            retryCount--;
                            System.Threading.Thread.Sleep(200);
                            continue;
                        }
                        catch
                        {
                            // 기타 예외 무시
                        }
                        // Reached after a successful delete or a non-IO exception, leaving the
                        // retry loop for this file.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 데이터베이스 유지 관리 명령을 실행합니다.
        /// </summary>
        public void RunMaintenance()
        {
            // Opens a keyed connection as the other methods do and runs one resource command on
            // it.
            using (SqliteConnection connection = new SqliteConnection(this.connectionString))
            {
                connection.Open();

                if (AppSettings.IsSecureModeEnabled)
                {
                    using (SqliteCommand cmdKey = connection.CreateCommand())
                    {
                        cmdKey.CommandText = Text.StringResources.GetText23() + MachineIdentity.ComputeMachineId() + Text.StringResources.GetText24();
                        _ = cmdKey.ExecuteNonQuery();
                    }
                }

                using (SqliteCommand cmdVacuum = connection.CreateCommand())
                {
                    cmdVacuum.CommandText = Text.StringResources.GetText69();
                    _ = cmdVacuum.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 지정한 일수 이내에 갱신된 항목의 값을 반환합니다.
        /// </summary>
        public HashSet<string> GetRecentlyIndexedNames(int days)
        {
            // The set compares ordinally and ignores case, so values differing only in letter case
            // collapse to one entry.
            HashSet<string> paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // The cutoff is local time minus days. For example, days = 7 gives the moment seven
            // days ago, while a negative value moves the cutoff into the future.
            DateTime cutoffDate = DateTime.Now.AddDays(-days);
            string cutoffStr = cutoffDate.ToString(Text.StringResources.GetText70());

            // 파일 핸들 누수 방지를 위해 명시적 Dispose 보장
            SqliteConnection? connection = new SqliteConnection(this.connectionString);
            try
            {
                // The outer and inner finally blocks dispose the command and the connection even
                // when Open, keying or the query throws.
                connection.Open();

                if (AppSettings.IsSecureModeEnabled)
                {
                    using (SqliteCommand cmdKey = connection.CreateCommand())
                    {
                        cmdKey.CommandText = Text.StringResources.GetText23() + MachineIdentity.ComputeMachineId() + Text.StringResources.GetText24();
                        _ = cmdKey.ExecuteNonQuery();
                    }
                }

                // The command is disposed in the inner finally after its reader. The connection is
                // disposed later in the outer finally.
                SqliteCommand? command = connection.CreateCommand();
                try
                {
                    command.CommandText = Text.StringResources.GetText71();
                    _ = command.Parameters.AddWithValue(Text.StringResources.GetText72(), cutoffStr);

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Null values in column 0 are skipped, so the set contains only
                            // non-null strings.
                            if (!reader.IsDBNull(0))
                            {
                                string relativePath = reader.GetString(0);
                                _ = paths.Add(relativePath);
                            }
                        }
                    }
                }
                finally
                {
                    command.Dispose();
                }
            }
            finally
            {
                connection.Dispose();
            }

            // An empty set means no row matched the cutoff.
            return paths;
        }
        #endregion
    }
}
