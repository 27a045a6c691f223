/*
 * Wraps one SQLite connection that writes a file index of directories, looked up by full path, and
 * file rows tied to a directory id. The constructor opens the connection and, when secure mode is
 * on, runs a key command built from the machine id. It then begins one transaction and builds four
 * reusable commands bound to it. Other methods create short-lived commands bound to the same
 * transaction. Writes stay pending until RenewTransaction or Commit, and Dispose rolls back
 * whatever is still uncommitted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Data.Sqlite;
using SearchTool;
using SearchTool.Models;
using SQLitePCL;
using Text;

namespace App
{
    public class DatabaseService : IDisposable
    {
        private readonly SqliteConnection _connection;
        /// <summary>
        /// Replaced by RenewTransaction, so every command must be given the current value of this
        /// field, not a copy taken earlier.
        /// </summary>
        private SqliteTransaction _transaction;

        // 세션 내내 재사용할 준비된 명령(Prepared statements) 캐싱
        private readonly SqliteCommand _getItemCmd;
        private readonly SqliteCommand _addItemCmd;
        private readonly SqliteCommand _insertCmd;
        private readonly SqliteCommand _deleteCmd;

        public DatabaseService(string dbPath)
        {
            // The argument is used as a full connection string, not a bare file path.
            _connection = new SqliteConnection(dbPath);
            _connection.Open();

            // 강력한 보안 모드 활성화 체크: 사용자가 선택한 경우에만 DB 전체를 암호화
            if (AppSettings.IsSecureModeEnabled)
            {
                // The key comes from MachineIdentity.ComputeMachineId, not from
                // AppSettings.SecureModeSecret.
                string sessionKey = MachineIdentity.ComputeMachineId();
                using (var cmd = _connection.CreateCommand())
                {
                    // 작은따옴표가 포함될 수 있으므로 이스케이프 처리
                    string sqlSafe = sessionKey?.Replace("'", "''");
                    // Doubling single quotes keeps the key inside its SQL literal; for example a'b
                    // becomes a''b.
                    cmd.CommandText = $"{StringResources.GetText23()}{sqlSafe}{StringResources.GetText24()}";
                    // Runs before the transaction begins, so it is the first statement on the
                    // connection and needs no Transaction set.
                    cmd.ExecuteNonQuery();
                }
            }

            _transaction = _connection.BeginTransaction();

            // FindDirectory, GetOrCreateDirectoryId
            _getItemCmd = _connection.CreateCommand();
            _getItemCmd.CommandText = StringResources.GetText25();
            // Parameter names added here must match the names used by the indexer lookups later.
            // This name is shared with the add command, and the file-id name is shared with the
            // delete command.
            _getItemCmd.Parameters.Add(new SqliteParameter { ParameterName = StringResources.GetText26() });
            // Microsoft.Data.Sqlite refuses to run a command on a connection with a pending
            // transaction unless the command's Transaction is set to it.
            _getItemCmd.Transaction = _transaction;

            // AddDirectory
            _addItemCmd = _connection.CreateCommand();
            _addItemCmd.CommandText = StringResources.GetText27();
            _addItemCmd.Parameters.Add(new SqliteParameter { ParameterName = StringResources.GetText26() });
            _addItemCmd.Parameters.Add(new SqliteParameter { ParameterName = StringResources.GetText28() });
            _addItemCmd.Transaction = _transaction;

            // InsertFileBatch
            _insertCmd = _connection.CreateCommand();
            _insertCmd.CommandText = StringResources.GetText29();
            _insertCmd.Parameters.Add(new SqliteParameter { ParameterName = StringResources.GetText30() });
            _insertCmd.Parameters.Add(new SqliteParameter { ParameterName = StringResources.GetText31() });
            _insertCmd.Parameters.Add(new SqliteParameter { ParameterName = StringResources.GetText32() });
            _insertCmd.Parameters.Add(new SqliteParameter { ParameterName = StringResources.GetText33() });
            _insertCmd.Parameters.Add(new SqliteParameter { ParameterName = StringResources.GetText34() });
            _insertCmd.Parameters.Add(new SqliteParameter { ParameterName = StringResources.GetText35() });
            _insertCmd.Parameters.Add(new SqliteParameter { ParameterName = StringResources.GetText36() });
            _insertCmd.Transaction = _transaction;

            // RemoveFilesOfDirectory
            _deleteCmd = _connection.CreateCommand();
            _deleteCmd.CommandText = StringResources.GetText37();
            _deleteCmd.Parameters.Add(new SqliteParameter { ParameterName = StringResources.GetText31() });
            _deleteCmd.Transaction = _transaction;
        }

        public IndexedFile? FindDirectory(string fullPath)
        {
            _getItemCmd.Parameters[StringResources.GetText26()].Value = fullPath;
            // FindDirectory and GetOrCreateDirectoryId share this command. Each reader is disposed
            // before the command runs again.
            using (var reader = _getItemCmd.ExecuteReader())
            {
                // Only the first row is used. Column 0 is read as the id and column 1 as the
                // last-write-time text.
                if (reader.Read())
                {
                    return new IndexedFile
                    {
                        Id = reader.GetInt64(0),
                        LastWriteTime = reader.GetString(1)
                    };
                }
            }

            return null;
        }

        public long AddDirectory(string fullPath, string lastWriteTime)
        {
            _addItemCmd.Parameters[StringResources.GetText26()].Value = fullPath;
            _addItemCmd.Parameters[StringResources.GetText28()].Value = lastWriteTime;
            // The id is taken from the first column of the first result row and converted to long.
            return Convert.ToInt64(_addItemCmd.ExecuteScalar());
        }

        public void DeleteDirectoryRecord(long dirId)
        {
            using (var cmd = _connection.CreateCommand())
            {
                cmd.CommandText = StringResources.GetText38();
                cmd.Parameters.AddWithValue(StringResources.GetText39(), dirId);
                cmd.Transaction = _transaction;
                // Uses a fresh command per call, unlike DeleteDirectories, which rebinds one
                // command for many ids.
                cmd.ExecuteNonQuery();
            }
        }

        public void InsertFileBatch(IEnumerable<FileItem> files)
        {
            // Nothing is committed here. Rows are written for good only at RenewTransaction or
            // Commit.
            foreach (var file in files)
            {
                _insertCmd.Parameters[StringResources.GetText30()].Value = file.Name;
                _insertCmd.Parameters[StringResources.GetText31()].Value = file.DirId;
                _insertCmd.Parameters[StringResources.GetText32()].Value = file.Extension;
                _insertCmd.Parameters[StringResources.GetText33()].Value = file.Size;
                // The date is stored as its tick count, so it sorts and compares as a plain
                // integer.
                _insertCmd.Parameters[StringResources.GetText34()].Value = file.ModifiedDate.Ticks;
                _insertCmd.Parameters[StringResources.GetText35()].Value = file.IsDirectory ? 1 : 0;
                // A Hangul-decomposed copy of the name is stored beside the original.
                _insertCmd.Parameters[StringResources.GetText36()].Value = HangulJamo.DecomposeHangul(file.Name);
                _insertCmd.ExecuteNonQuery();
            }
        }

        public void RemoveFilesOfDirectory(long dirId)
        {
            _deleteCmd.Parameters[StringResources.GetText31()].Value = dirId;
            // Removes the file rows tied to one directory id. The directory row itself is left in
            // place.
            _deleteCmd.ExecuteNonQuery();
        }

        public void DeleteDirectories(IEnumerable<long> dirIds)
        {
            using (var cmd = _connection.CreateCommand())
            {
                cmd.CommandText = StringResources.GetText38();
                cmd.Transaction = _transaction;
                var p = new SqliteParameter { ParameterName = StringResources.GetText39() };
                cmd.Parameters.Add(p);
                
                // An empty sequence runs nothing. Each id runs one delete with the same command
                // and parameter.
                foreach (var id in dirIds)
                {
                    p.Value = id;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void UpdateDirectoryTime(long id, string lastWriteTime)
        {
            using (var cmd = _connection.CreateCommand())
            {
                cmd.CommandText = StringResources.GetText40();
                cmd.Parameters.AddWithValue(StringResources.GetText28(), lastWriteTime);
                cmd.Parameters.AddWithValue(StringResources.GetText39(), id);
                cmd.Transaction = _transaction;
                cmd.ExecuteNonQuery();
            }
        }

        public long GetOrCreateDirectoryId(string fullPath)
        {
            _getItemCmd.Parameters[StringResources.GetText26()].Value = fullPath;
            // Runs inside the current transaction, so it also finds directories inserted earlier
            // in this session that are not yet committed.
            using (var reader = _getItemCmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    return reader.GetInt64(0);
                }
            }

            // Only reached when the lookup found no row. The insert returns the new id as a
            // scalar.
            using (var cmd = _connection.CreateCommand())
            {
                cmd.CommandText = StringResources.GetText41();
                cmd.Parameters.AddWithValue(StringResources.GetText26(), fullPath);
                cmd.Transaction = _transaction;
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        public void RenewTransaction()
        {
            // Commits pending writes, then opens a new transaction so later calls keep working.
            _transaction.Commit();
            _transaction.Dispose();
            _transaction = _connection.BeginTransaction();
            
            // Without rebinding, the cached commands would still point at the disposed transaction
            // and fail on their next run.
            _getItemCmd.Transaction = _transaction;
            _addItemCmd.Transaction = _transaction;
            _insertCmd.Transaction = _transaction;
            _deleteCmd.Transaction = _transaction;
        }

        public void Commit()
        {
            // Unlike RenewTransaction, this opens no new transaction, and the cached commands stay
            // bound to the finished one.
            _transaction.Commit();
        }

        public void Dispose()
        {
            // Disposing the transaction before any commit rolls back its pending writes, and the
            // connection is closed last.
            _getItemCmd?.Dispose();
            _deleteCmd?.Dispose();
            _insertCmd?.Dispose();
            _addItemCmd?.Dispose();
            _transaction?.Dispose();
            _connection?.Dispose();
        }
    }
}
