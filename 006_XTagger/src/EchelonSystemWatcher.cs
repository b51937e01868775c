/*
 * Keeps a store of file and folder records, with their tags, in line with changes on the C: drive.
 * Events from a FileSystemWatcher, and from the shell-watcher handlers, each update the records. A
 * delete only notes the name, parent folder and time in static fields. A create with the same name
 * less than 500 ms later counts as a move: the old record gets its new location, and for a folder
 * the records beneath it are re-rooted too. Any other create fetches a record and adds auto tags
 * from its path. resetDeleted clears the noted delete after each create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.WindowsAPICodePack.Shell;
using XTagger.DAL;

namespace X_Tagger
{
    public class EchelonSystemWatcher : IDisposable
    {
        /// <summary>
        /// Shell watchers started by StartRecentWatcher, held here so Dispose can stop and release
        /// each one.
        /// </summary>
        private List<ShellObjectWatcher> _watchers = new List<ShellObjectWatcher>();
        private FileSystemWatcher _driveWatcher;
        /// <summary>
        /// The last noted delete is static, so every instance shares one pending delete that any of
        /// them can match to a create.
        /// </summary>
        private static String _deletedName;
        private static String _deletedPath;
        private static DateTime _deletedTimeStamp;

        public EchelonSystemWatcher()
        {
            // Covers the whole C:\ tree but reports only name changes of files and folders, so
            // edits to file contents raise no events.
            FileSystemWatcher watcher = new FileSystemWatcher()
            {
                Filter = "",
                Path = "C:\\",
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.FileName
            };
            watcher.Renamed += (o, e) => fswatcher_Renamed(o, e);
            watcher.Created += new FileSystemEventHandler(fswatcher_Created);
            watcher.Deleted += new FileSystemEventHandler(fswatcher_Deleted);
            watcher.EnableRaisingEvents = true;
            _driveWatcher = watcher;
        }

        void fswatcher_Renamed(object sender, RenamedEventArgs e)
        {
            // The record is found by its old full path; a path with no record is skipped, but the
            // folder check below still runs.
            FileMetaSystemInfo curFile = Manager.Instance.GetFile(e.OldFullPath);
            if (curFile != null)
            {
                curFile.FullPath = e.FullPath;
                curFile.Save();
            }

            // A renamed folder takes along the records stored beneath it, catalogued or not.
            if (Directory.Exists(e.FullPath))
            {
                foreach (FileMetaSystemInfo item in Manager.Instance.GetFilesByDirPath(e.OldFullPath))
                {
                    // The old prefix is swapped for the new one, e.g. old C:\A, new C:\B, item
                    // path C:\A\sub gives C:\B\sub.
                    item.Path = e.FullPath + item.Path.Substring(e.OldFullPath.Length);
                    item.Save();
                }
            }
        }


        void fswatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // The data file's "-journal" companion is ignored, so its churn neither replaces the
            // noted delete nor creates a record.
            if (e.FullPath == DataAccess.DataFileName + "-journal")
                return;

            _deletedPath = Path.GetDirectoryName(e.FullPath);
            _deletedName = Path.GetFileName(e.FullPath);
            _deletedTimeStamp = DateTime.Now;
        }

        void fswatcher_Created(object sender, FileSystemEventArgs e)
        {
            if (e.FullPath == DataAccess.DataFileName + "-journal")
                return;

            if (e.FullPath != null)
            {
                Manager.Instance.UpdateTags();
                FileMetaSystemInfo file = null;

                // Before any delete the timestamp is still DateTime's default, so the gap is huge
                // and no create counts as a move.
                TimeSpan diff = new TimeSpan(DateTime.Now.Ticks - _deletedTimeStamp.Ticks);

                // E.g. C:\A\x.txt deleted and C:\B\x.txt created 200 ms later pairs up, and the
                // record is found by name x.txt in folder C:\A.
                if (_deletedName == Path.GetFileName(e.FullPath) && diff.TotalMilliseconds < 500)
                {
                    file = Manager.Instance.GetFile(_deletedName, _deletedPath);
                }

                if (file == null)
                {
                    file = Manager.Instance.TryGetFile(e.FullPath);
                    // Auto tags come from the record's folder path, and the record is saved only
                    // when at least one tag was added.
                    List<Tag> tags = Manager.Instance.getAutoTagsFromPath(file.Path);

                    if (tags.Count > 0)
                    {
                        foreach (Tag tag in tags)
                        {
                            file.Tags.Add(tag);
                        }

                        file.Save();
                    }
                }
                else
                {
                    // The names matched, so only the parent folder changes.
                    file.Path = Path.GetDirectoryName(e.FullPath);
                    file.Save();

                    if (file is DirectoryMeta)
                    {
                        // This must run before resetDeleted, because updateItemInPath builds the
                        // old folder path from the noted delete.
                        updateItemInPath(e.FullPath);
                    }
                }

                // Clearing the name stops a later create with the same name from pairing with this
                // delete again.
                resetDeleted();
            }
        }

        private ShellObjectWatcher StartWatcher(ShellObject shellObject)
        {
            throw new Exception("Bouh!");
        }

        /// <summary>
        /// Registers the tagging handler for created items, starts the watcher and keeps it for
        /// Dispose.
        /// </summary>
        private void StartRecentWatcher(ShellObject shellObject)
        {
            ShellObjectWatcher watcher;
            watcher = new ShellObjectWatcher(shellObject, true);
            watcher.ItemCreated += new EventHandler<ShellObjectChangedEventArgs>(_watcher_RecentItemCreated);
            watcher.Start();
            _watchers.Add(watcher);
        }


        /// <summary>
        /// Items that are not a move get a tag named after their containing folder, e.g.
        /// C:\Docs\Photos\a.jpg gets tag Photos. The tag is created first if the store lacks it.
        /// </summary>
        void _watcher_RecentItemCreated(object sender, ShellObjectChangedEventArgs e)
        {
            if (e.Path != null)
            {
                Manager.Instance.UpdateTags();

                FileMetaSystemInfo file;
                TimeSpan diff = new TimeSpan(DateTime.Now.Ticks - _deletedTimeStamp.Ticks);

                if (_deletedName == Path.GetFileName(e.Path) && diff.TotalMilliseconds < 500)
                {
                    file = Manager.Instance.GetFile(_deletedName, _deletedPath);
                }
                else
                {
                    file = Manager.Instance.TryGetFile(e.Path);
                    String filename = Path.GetFileName(Path.GetDirectoryName(e.Path));
                    Tag tag = Manager.Instance.GetTag(filename);

                    if (tag == null)
                    {
                        tag = new Tag(filename, false);
                        Manager.Instance.AddTag(tag);
                    }

                    file.Tags.Add(tag);
                }

                if (file != null)
                {
                    file.Path = Path.GetDirectoryName(e.Path);
                    file.Save();
                }

                resetDeleted();
            }
        }

        void resetDeleted()
        {
            _deletedName = "";
            _deletedPath = "";
        }

        /// <summary>
        /// Re-roots records under the noted deleted folder onto path. E.g. deleted C:\A\Old, new
        /// path C:\B\New\, item C:\A\Old\sub gives C:\B\New\sub. An item whose path equals the old
        /// folder gets the trimmed new path.
        /// </summary>
        void updateItemInPath(String path)
        {
            String deletedFullPath = _deletedPath + "\\" + _deletedName;
            List<FileMetaSystemInfo> list = Manager.Instance.GetFilesByDirPath(deletedFullPath);
            String part;

            foreach (FileMetaSystemInfo item in list)
            {
                part = "";
                // The length check keeps Substring from throwing when an item path is shorter than
                // the old folder path.
                if (deletedFullPath.Length <= item.Path.Length)
                {
                    part = item.Path.Substring(deletedFullPath.Length);
                }

                if (part.Length > 0)
                {
                    item.Path = path.TrimEnd('\\') + part;
                }
                else
                {
                    item.Path = path.TrimEnd('\\');
                }

                item.Save();
            }
        }

        /// <summary>
        /// A folder creation that does not pair with a recent delete makes no record. A paired one
        /// moves the folder record and its descendants.
        /// </summary>
        private void _watcher_DirectoryCreated(object sender, ShellObjectChangedEventArgs e)
        {
            if (e.Path != null)
            {
                FileMetaSystemInfo file = null;
                Manager.Instance.UpdateTags();

                TimeSpan diff = new TimeSpan(DateTime.Now.Ticks - _deletedTimeStamp.Ticks);

                if (_deletedName == Path.GetFileName(e.Path) && diff.TotalMilliseconds < 500)
                {
                    file = Manager.Instance.GetFile(_deletedName, _deletedPath);

                    updateItemInPath(e.Path);
                }

                if (file != null)
                {
                    file.Path = Path.GetDirectoryName(e.Path);
                    file.Save();
                }

                resetDeleted();
            }
        }

        /// <summary>
        /// Notes the delete only. The record stays until a matching create moves it or the note is
        /// cleared.
        /// </summary>
        private void _watcher_DirectoryDeleted(object sender, ShellObjectChangedEventArgs e)
        {
            _deletedPath = Path.GetDirectoryName(e.Path);
            _deletedName = Path.GetFileName(e.Path);
            _deletedTimeStamp = DateTime.Now;
        }

        /// <summary>
        /// The folder's own record gets its new full path, then each record beneath it has its old
        /// prefix replaced by the new path with trailing backslashes trimmed.
        /// </summary>
        private void _watcher_DirectoryRenamed(object sender, ShellObjectRenamedEventArgs e)
        {
            FileMetaSystemInfo file = Manager.Instance.GetFile(e.Path);
            if (file != null)
            {
                file.FullPath = e.NewPath;
                file.Save();
            }

            List<FileMetaSystemInfo> list = Manager.Instance.GetFilesByDirPath(e.Path);

            foreach (FileMetaSystemInfo item in list)
            {
                string substring = item.Path.Substring(e.Path.Length);
                if (substring.Length > 0)
                {
                    item.Path = e.NewPath.TrimEnd('\\') + substring;
                }
                else
                {
                    item.Path = e.NewPath.TrimEnd('\\');
                }
                item.Save();
            }
        }

        /// <summary>
        /// Unlike fswatcher_Created, a new record is saved even when no auto tags apply.
        /// </summary>
        void _watcher_ItemCreated(object sender, ShellObjectChangedEventArgs e)
        {
            if (e.Path != null)
            {
                Manager.Instance.UpdateTags();
                FileMetaSystemInfo file = null;

                TimeSpan diff = new TimeSpan(DateTime.Now.Ticks - _deletedTimeStamp.Ticks);

                if (_deletedName == Path.GetFileName(e.Path) && diff.TotalMilliseconds < 500)
                {
                    file = Manager.Instance.GetFile(_deletedName, _deletedPath);
                }

                if (file == null)
                {
                    file = Manager.Instance.TryGetFile(e.Path);
                    List<Tag> tags = Manager.Instance.getAutoTagsFromPath(file.Path);

                    foreach (Tag tag in tags)
                    {
                        file.Tags.Add(tag);
                    }
                    file.Save();
                }
                else
                {
                    file.Path = Path.GetDirectoryName(e.Path);
                    file.Save();
                }

                resetDeleted();
            }
        }

        private void _watcher_ItemDeleted(object sender, ShellObjectChangedEventArgs e)
        {
            _deletedPath = Path.GetDirectoryName(e.Path);
            _deletedName = Path.GetFileName(e.Path);
            _deletedTimeStamp = DateTime.Now;
        }

        private void _watcher_ItemRenamed(object sender, ShellObjectRenamedEventArgs e)
        {
            // The as cast leaves records that are not FileMeta, such as folders, unchanged here.
            FileMeta file = Manager.Instance.GetFile(e.Path) as FileMeta;

            if (file != null)
            {
                file.FullPath = e.NewPath;
                file.Save();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// The drive watcher is released first, then each shell watcher is stopped before it is
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            _driveWatcher.Dispose();
            if (_watchers != null)
            {
                foreach (ShellObjectWatcher watcher in _watchers)
                {
                    watcher.Stop();
                    watcher.Dispose();
                }
            }
        }

        #endregion
    }
}
