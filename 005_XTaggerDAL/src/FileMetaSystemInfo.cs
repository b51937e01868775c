using System;
using System.Collections.Generic;
using System.IO;

namespace XTagger.DAL
{
    /// <summary>
    /// A catalogued file or folder: Path is its parent folder. Two records are equal when their
    /// full paths match, whatever their case.
    /// </summary>
    public class FileMetaSystemInfo
    {
        public FileMetaSystemInfo()
        {
            Tags = new List<Tag>();
        }

        /// <summary>
        /// 0 while the record is not stored.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public DateTime CreationDateTime { get; set; }
        public DateTime LastAccessDateTime { get; set; }
        public DateTime LastWriteDateTime { get; set; }

        public List<Tag> Tags { get; set; }

        public string FullPath
        {
            get { return System.IO.Path.Combine(Path, Name); }
            set
            {
                Path = System.IO.Path.GetDirectoryName(value);
                Name = System.IO.Path.GetFileName(value);
            }
        }

        /// <summary>
        /// A new, unsaved record for the entry: a DirectoryMeta for a folder, else a FileMeta.
        /// </summary>
        public FileMetaSystemInfo GetNew(FileSystemInfo fileSystemInfo)
        {
            FileMetaSystemInfo file = fileSystemInfo is DirectoryInfo ? (FileMetaSystemInfo)new DirectoryMeta() : new FileMeta();
            file.FullPath = fileSystemInfo.FullName.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            file.CreationDateTime = fileSystemInfo.CreationTime;
            file.LastAccessDateTime = fileSystemInfo.LastAccessTime;
            file.LastWriteDateTime = fileSystemInfo.LastWriteTime;
            return file;
        }

        public bool Save(SQLiteDatabase inDB = null)
        {
            if (Id == 0)
                return DataAccess.Instance.NewFile(this, inDB);
            return DataAccess.Instance.UpdateFile(this, inDB);
        }

        public override bool Equals(object obj)
        {
            FileMetaSystemInfo other = obj as FileMetaSystemInfo;
            return other != null && String.Equals(FullPath, other.FullPath, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(FullPath);
        }
    }
}
