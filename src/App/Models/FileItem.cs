/*
 * Holds one file or folder entry; IndexingService sets every field except Id and Path when it
 * writes a folder's entries.
 */
namespace SearchTool.Models
{
    using System;

    /// <summary>
    /// 검색 결과와 인덱싱에 쓰이는 파일 또는 폴더 항목입니다.
    /// </summary>
    public class FileItem
    {
        public long Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Path { get; set; } = string.Empty;

        public long DirId { get; set; }

        /// <summary>
        /// IndexingService leaves this empty for folders.
        /// </summary>
        public string Extension { get; set; } = string.Empty;

        /// <summary>
        /// IndexingService stores the file length in bytes, or 0 for folders.
        /// </summary>
        public long Size { get; set; }

        public DateTime ModifiedDate { get; set; }

        public bool IsDirectory { get; set; }
    }
}
