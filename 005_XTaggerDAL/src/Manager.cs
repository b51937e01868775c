using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Microsoft.WindowsAPICodePack.Shell;

namespace XTagger.DAL
{
    /// <summary>
    /// The catalogue as the programs see it. Every record it hands out from the store carries its
    /// stored tags, and a folder its auto tags, because saving a record rewrites its links from
    /// those lists.
    /// </summary>
    public sealed class Manager
    {
        private static volatile Manager instance;
        private static readonly object syncRoot = new Object();

        private Manager()
        {
            Tags = new ObservableCollection<Tag>(Data.GetTag());
        }

        public static Manager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new Manager();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// The stored tags.
        /// </summary>
        public ObservableCollection<Tag> Tags { get; private set; }

        /// <summary>
        /// DataAccess, on a data file that is first created from the DAL's schema script when it
        /// is missing.
        /// </summary>
        private static DataAccess Data
        {
            get
            {
                if (!File.Exists(DataAccess.DataFileName))
                {
                    string schema;
                    using (Stream stream = typeof(Manager).Assembly.GetManifestResourceStream("XTagger.sql"))
                    using (StreamReader reader = new StreamReader(stream))
                        schema = reader.ReadToEnd();
                    using (SQLiteConnection cnn = new SQLiteConnection(DataAccess.ConnStr))
                    using (SQLiteCommand cmd = new SQLiteCommand(schema, cnn))
                    {
                        cnn.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
                return DataAccess.Instance;
            }
        }

        public List<Tag> GetTags()
        {
            return Tags.ToList();
        }

        /// <summary>
        /// The stored tag of that name, whatever its case; null when there is none.
        /// </summary>
        public Tag GetTag(string name)
        {
            return Tags.FirstOrDefault(t => String.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public void AddTag(Tag tag)
        {
            tag.Save();
            Tags.Add(tag);
        }

        /// <summary>
        /// Reads the stored tags again and adds or removes only the tags that changed.
        /// </summary>
        public void UpdateTags()
        {
            List<Tag> stored = Data.GetTag();
            foreach (Tag tag in Tags.Except(stored).ToList())
                Tags.Remove(tag);
            foreach (Tag tag in stored.Except(Tags).ToList())
                Tags.Add(tag);
        }

        /// <summary>
        /// The files carrying every given tag; null for no tags.
        /// </summary>
        public List<FileMetaSystemInfo> GetFiles(Tag[] tags)
        {
            if (tags.Length == 0)
                return null;
            return Data.GetFileByTags(tags).ConvertAll(WithTags);
        }

        /// <summary>
        /// The other tags on the files carrying every given tag.
        /// </summary>
        public List<Tag> GetAssociatedTags(Tag[] tags)
        {
            if (tags.Length == 0)
                return new List<Tag>();
            return Data.GetRelatedTags(tags);
        }

        public FileMetaSystemInfo GetFile(string fullPath)
        {
            return GetFile(Path.GetFileName(fullPath), Path.GetDirectoryName(fullPath));
        }

        public FileMetaSystemInfo GetFile(string name, string path)
        {
            return WithTags(Data.GetFile(name, path));
        }

        public List<FileMetaSystemInfo> GetFilesByDirPath(string path)
        {
            return Data.GetFilesByDirPath(path).ConvertAll(WithTags);
        }

        /// <summary>
        /// The stored record, else a new unsaved one read from the file system.
        /// </summary>
        public FileMetaSystemInfo TryGetFile(string fullPath)
        {
            FileMetaSystemInfo file = GetFile(fullPath);
            if (file != null)
                return file;
            FileSystemInfo entry = Directory.Exists(fullPath) ? (FileSystemInfo)new DirectoryInfo(fullPath) : new FileInfo(fullPath);
            return new FileMetaSystemInfo().GetNew(entry);
        }

        public FileMetaSystemInfo TryGetFile(ShellObject shellObject)
        {
            return TryGetFile(shellObject.ParsingName);
        }

        /// <summary>
        /// The stored record read again; an unsaved one comes back as it is.
        /// </summary>
        public FileMetaSystemInfo ResetFile(FileMetaSystemInfo file)
        {
            if (file.Id == 0)
                return file;
            return WithTags(Data.GetFile(file));
        }

        public void SaveFiles(List<FileMetaSystemInfo> files)
        {
            SQLiteDatabase db = new SQLiteDatabase(DataAccess.ConnStr);
            foreach (FileMetaSystemInfo file in files)
                file.Save(db);
        }

        /// <summary>
        /// The auto tags of the folder at that full path.
        /// </summary>
        public List<Tag> getAutoTagsFromPath(string path)
        {
            return Data.getAutoTagsFromPath(Path.GetDirectoryName(path), Path.GetFileName(path));
        }

        /// <summary>
        /// The quick searches with their tags, ordered by Position.
        /// </summary>
        public List<QuickSearch> getQuickSearches()
        {
            List<QuickSearch> searches = Data.GetQuickSearch();
            foreach (QuickSearch search in searches)
                search.Tags = Data.GetQSTags(search.Id);
            searches.Sort();
            return searches;
        }

        public bool UpdateNote(Note note)
        {
            return Data.UpdateNote(note);
        }

        public bool DeleteNote(Note note)
        {
            return Data.DeleteNote(note);
        }

        private static FileMetaSystemInfo WithTags(FileMetaSystemInfo file)
        {
            if (file == null)
                return null;
            file.Tags = Data.GetFileTags(file.Id);
            if (file is DirectoryMeta)
                ((DirectoryMeta)file).AutoTags = Data.GetDirAutoTags(file.Id);
            return file;
        }
    }
}
