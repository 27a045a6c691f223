namespace App
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using SearchTool.Models;

    /// <summary>
    /// 대상 폴더를 훑어 바뀐 폴더의 항목을 인덱스에 기록합니다.
    /// </summary>
    public class IndexingService
    {
        /// <summary>
        /// Folders read between two commits, so a cancel keeps the folders read before it.
        /// </summary>
        private const int FoldersPerTransaction = 500;

        private readonly FileIndexDatabase database;

        public IndexingService(FileIndexDatabase database)
        {
            this.database = database;
        }

        /// <summary>
        /// 대상 폴더를 백그라운드에서 인덱싱합니다.
        /// </summary>
        /// <param name="isForce">true이면 인덱스를 비우고 모든 폴더를 다시 읽습니다.</param>
        /// <param name="limitDays">값이 있으면 디스크의 수정 시간이 그 일수 이내인 폴더만 비교합니다.</param>
        public Task IndexAsync(string[] targetFolders, IProgress<string> progress, CancellationToken token, bool isForce, int? limitDays)
        {
            return Task.Run(() => this.Index(targetFolders, progress, token, isForce, limitDays), token);
        }

        private void Index(string[] targetFolders, IProgress<string> progress, CancellationToken token, bool isForce, int? limitDays)
        {
            // Both run on their own connections, before the store takes the write lock.
            if (isForce)
            {
                this.database.RebuildIndex(targetFolders);
            }

            HashSet<string> recentlyIndexed = limitDays.HasValue ? this.database.GetRecentlyIndexedNames(limitDays.Value) : new HashSet<string>();
            DateTime cutoff = limitDays.HasValue ? DateTime.Now.AddDays(-limitDays.Value) : DateTime.MinValue;
            string timeFormat = Text.StringResources.GetText70();
            bool removedAny = false;

            using (DatabaseService store = this.database.CreateStore())
            {
                // Gone from disk: the target folders, and within a range scan the folders that the
                // index holds for that range. The store has no way to list the other folders.
                foreach (string path in targetFolders.Concat(recentlyIndexed).Where(p => !Directory.Exists(p)))
                {
                    IndexedFile? gone = store.FindDirectory(path);
                    if (gone != null)
                    {
                        store.RemoveFilesOfDirectory(gone.Id);
                        store.DeleteDirectoryRecord(gone.Id);
                        removedAny = true;
                    }
                }

                Stack<string> pending = new Stack<string>(targetFolders);
                int foldersRead = 0;
                while (pending.Count > 0)
                {
                    token.ThrowIfCancellationRequested();
                    string path = pending.Pop();

                    DirectoryInfo directory = new DirectoryInfo(path);
                    List<FileSystemInfo> entries;
                    try
                    {
                        entries = directory.EnumerateFileSystemInfos().ToList();
                    }
                    catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
                    {
                        // 읽을 수 없는 폴더(권한 없음, 도중에 삭제됨)는 건너뜀
                        continue;
                    }

                    foreach (DirectoryInfo subDirectory in entries.OfType<DirectoryInfo>())
                    {
                        pending.Push(subDirectory.FullName);
                    }

                    if (directory.LastWriteTime < cutoff)
                    {
                        continue;
                    }

                    string lastWriteTime = directory.LastWriteTime.ToString(timeFormat);
                    IndexedFile? indexed = store.FindDirectory(path);
                    if (!isForce && indexed != null && indexed.LastWriteTime == lastWriteTime)
                    {
                        continue;
                    }

                    progress.Report(path);
                    long dirId;
                    if (indexed == null)
                    {
                        dirId = store.AddDirectory(path, lastWriteTime);
                    }
                    else
                    {
                        dirId = indexed.Id;
                        store.RemoveFilesOfDirectory(dirId);
                        store.UpdateDirectoryTime(dirId, lastWriteTime);
                    }

                    store.InsertFileBatch(entries.Select(entry => new FileItem
                    {
                        Name = entry.Name,
                        DirId = dirId,
                        Extension = entry is FileInfo ? entry.Extension : string.Empty,
                        Size = entry is FileInfo file ? file.Length : 0L,
                        ModifiedDate = entry.LastWriteTime,
                        IsDirectory = entry is DirectoryInfo
                    }));

                    if (++foldersRead % FoldersPerTransaction == 0)
                    {
                        store.RenewTransaction();
                    }
                }

                store.Commit();
            }

            if (removedAny)
            {
                this.database.ClearEntries();
            }
        }
    }
}
