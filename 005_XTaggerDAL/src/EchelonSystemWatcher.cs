/*
 * Keeps the tag store in step with file and folder changes made outside the application, using
 * recursive shell watchers on the C: root, the user files folder and the desktop. A move shows up
 * as a delete followed by a create, so each delete handler only records the name, parent folder
 * and time in shared static fields. A create that arrives within 500 ms with the same name is
 * treated as the end of that move: the existing record is repointed. Otherwise the new item is
 * tagged with its parent folder's name. Renames rewrite stored paths directly. Start must run
 * before any events arrive, and Stop or Dispose releases the watchers.
 */
using System;
using System.Collections.Generic;
using Microsoft.WindowsAPICodePack.Shell;
using System.IO;

namespace XTagger.DAL
{
    public sealed class EchelonSystemWatcher : IDisposable // Implémentation du Singleton
    {
        // lock object pour les accés concurrentiels
        private static readonly Object syncRoot = new Object();

        /// <summary>
        /// Filled by StartWatcher and emptied by Dispose, which disposes every watcher and then
        /// sets the list to null, so it is only usable until Stop or Dispose.
        /// </summary>
        private static List<ShellObjectWatcher> _watchers = new List<ShellObjectWatcher>();
        /// <summary>
        /// Pending-delete state shared by all watchers: written by the delete handlers, read and
        /// then cleared by the create handlers.
        /// </summary>
        private static string _deletedName;
        private static string _deletedPath;
        /// <summary>
        /// Starts at DateTime.MinValue, so before any delete the elapsed time is far above 500 ms
        /// and no create is taken for a move.
        /// </summary>
        private static DateTime _deletedTimeStamp;

        private EchelonSystemWatcher()
        {
        }

        /// <summary>
        /// Each watcher is recursive (second constructor argument), so changes anywhere below these
        /// three roots raise events.
        /// </summary>
        public void Start()
        {
            // Blindage des mouvements de fichiers/dossiers en dehors de l'application (C:\ et Dossiers utilisateurs)
            ShellObject shellWindowsObject = ShellObject.FromParsingName("C:\\");
            StartWatcher(shellWindowsObject);

            ShellObject shellObject = ShellObject.FromParsingName(KnownFolders.UsersFiles.ParsingName);
            StartWatcher(shellObject);

            ShellObject desktopShellObject = ShellObject.FromParsingName(KnownFolders.Desktop.ParsingName);
            StartWatcher(desktopShellObject);
            
        }

        public void Stop()
        {
            Dispose(true);
        }

        private void StartWatcher(ShellObject shellObject)
        {
            // Handlers are attached before Start so that no early notification is lost; the
            // watcher is then kept in _watchers so it can be disposed later.
            ShellObjectWatcher shellObjectWatcher = new ShellObjectWatcher(shellObject, true);
            shellObjectWatcher.ItemRenamed += new EventHandler<ShellObjectRenamedEventArgs>(_watcher_ItemRenamed);
            shellObjectWatcher.ItemDeleted += new EventHandler<ShellObjectChangedEventArgs>(_watcher_ItemDeleted);
            shellObjectWatcher.ItemCreated +=new EventHandler<ShellObjectChangedEventArgs>(_watcher_ItemCreated);
            shellObjectWatcher.DirectoryRenamed += new EventHandler<ShellObjectRenamedEventArgs>(_watcher_DirectoryRenamed);
            shellObjectWatcher.DirectoryDeleted += new EventHandler<ShellObjectChangedEventArgs>(_watcher_DirectoryDeleted);
            shellObjectWatcher.DirectoryCreated += new EventHandler<ShellObjectChangedEventArgs>(_watcher_DirectoryCreated);

            shellObjectWatcher.Start();
            _watchers.Add(shellObjectWatcher);
        }

        /// <summary>
        /// Only the name and path are cleared; the timestamp is left, and the cleared name keeps a
        /// later create from matching a delete that was already consumed.
        /// </summary>
        private void resetDeleted()
        {
            // clear
            _deletedName = "";
            _deletedPath = "";
        }

        // Pour l'instant on ne met à jour que les chemins
        // Permettrait de réaffecter des fichiers à la volée
        private void updateItemInPath(string path)
        {
            // récupérer le chemin courant
            string deletedPath = _deletedPath + "\\" + _deletedName;

            // Repoints every stored record returned for the old folder by keeping its part below
            // the old folder. Example: old "D:\A\Old", record path "D:\A\Old\Sub", new path
            // "E:\B\" gives "E:\B" + "\Sub" = "E:\B\Sub".
            List<FileMetaSystemInfo> fileList = Manager.Instance.GetFilesByDirPath(deletedPath);
            string newPath;
            foreach (FileMetaSystemInfo file in fileList)
            {
                newPath = "";

                // A record path shorter than the old folder leaves newPath empty, so that record
                // simply gets the new folder path.
                if (deletedPath.Length <= file.Path.Length)
                {
                    newPath = file.Path.Substring(deletedPath.Length);
                }

                if (newPath.Length > 0)
                {
                    file.Path = path.TrimEnd('\\') + newPath;
                }
                else
                {
                    file.Path = path.TrimEnd('\\');
                }

                file.Save(null);
            }
        }

        /// <summary>
        /// Handles both halves of the move-or-new decision for folders; unlike ItemCreated, a
        /// detected move also repoints everything stored beneath the old folder.
        /// </summary>
        void _watcher_DirectoryCreated(object sender, ShellObjectChangedEventArgs e)
        {
            if (e.Path != null)
            {
                // mise à jour des tags originaux
                Manager.Instance.UpdateTags();

                FileMetaSystemInfo fileMetaSystemInfo;

                // Elapsed time since the last delete. Example: a delete at t and this create at
                // t+300 ms gives 300, which is under 500, so the matching-name case counts as a
                // move.
                TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - _deletedTimeStamp.Ticks);

                if (_deletedName == Path.GetFileName(e.Path) && ts.TotalMilliseconds < 500)
                {
                    fileMetaSystemInfo = Manager.Instance.GetFile(_deletedName, _deletedPath);
                    updateItemInPath(e.Path);
                }
                else
                {
                    // récupérer le ShellObject original
                    fileMetaSystemInfo = Manager.Instance.TryGetFile(e.Path);
                    // ajout tag (nom dossier sans préfixe)
                    string tagName = Path.GetFileName(Path.GetDirectoryName(e.Path));

                    Tag originalTag = Manager.Instance.GetTag(tagName);
                    if (originalTag == null)
                    {
                        originalTag = new Tag(tagName, false);
                        Manager.Instance.AddTag(originalTag);
                    }

                    fileMetaSystemInfo.Tags.Add(originalTag);
                }

                if (fileMetaSystemInfo != null)
                {
                    // In both branches the record is placed in the new parent folder; its name is
                    // not changed, because on the move path it already equals the created name.
                    fileMetaSystemInfo.Path = Path.GetDirectoryName(e.Path);
                    // sauvegarde
                    fileMetaSystemInfo.Save(null);
                }

                resetDeleted();
            }
        }

        /// <summary>
        /// Nothing is saved here; whether this was a real delete or half of a move is decided only
        /// when a create follows.
        /// </summary>
        void _watcher_DirectoryDeleted(object sender, ShellObjectChangedEventArgs e)
        {
            _deletedPath = Path.GetDirectoryName(e.Path);
            _deletedName = Path.GetFileName(e.Path);
            _deletedTimeStamp = DateTime.Now;
        }

        /// <summary>
        /// First moves the folder's own record to its new full path, then rewrites the paths of
        /// records stored under it.
        /// </summary>
        void _watcher_DirectoryRenamed(object sender, ShellObjectRenamedEventArgs e)
        {
            // modif fichier
            FileMetaSystemInfo fileMetaSystemInfo = Manager.Instance.GetFile(e.Path);

            if (fileMetaSystemInfo != null)
            {
                fileMetaSystemInfo.FullPath = e.NewPath;
                fileMetaSystemInfo.Save(null);
            }

            List<FileMetaSystemInfo> fileList = Manager.Instance.GetFilesByDirPath(e.Path);
            string newPath;
            foreach (FileMetaSystemInfo file in fileList)
            {
                // Relies on each returned path starting with e.Path. Example: "C:\Docs\Old\A" with
                // NewPath "C:\Docs\New" becomes "C:\Docs\New\A".
                newPath = file.Path.Substring(e.Path.Length);
                if (newPath.Length > 0)
                {
                    file.Path = e.NewPath.TrimEnd('\\') + newPath;
                }
                else
                {
                    file.Path = e.NewPath.TrimEnd('\\');
                }
                
                file.Save(null);
            }
        }

        /// <summary>
        /// Same move-or-new decision as _watcher_DirectoryCreated, applied to a single file with no
        /// children to repoint.
        /// </summary>
        void _watcher_ItemCreated(object sender, ShellObjectChangedEventArgs e)
        {
            if (e.Path != null)
            {
                // mise à jour des tags originaux
                Manager.Instance.UpdateTags();

                FileMetaSystemInfo fileMetaSystemInfo;

                TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - _deletedTimeStamp.Ticks);

                if (_deletedName == Path.GetFileName(e.Path) && ts.TotalMilliseconds < 500)
                {
                    fileMetaSystemInfo = Manager.Instance.GetFile(_deletedName, _deletedPath);
                }
                else
                {
                    // récupérer le ShellObject original
                    fileMetaSystemInfo = Manager.Instance.TryGetFile(e.Path);
                    // ajout tag (nom dossier sans préfixe)
                    string tagName = Path.GetFileName(Path.GetDirectoryName(e.Path));

                    Tag originalTag = Manager.Instance.GetTag(tagName);
                    if (originalTag == null)
                    {
                        originalTag = new Tag(tagName, false);
                        Manager.Instance.AddTag(originalTag);
                    }

                    fileMetaSystemInfo.Tags.Add(originalTag);
                }

                if (fileMetaSystemInfo != null)
                {
                    fileMetaSystemInfo.Path = Path.GetDirectoryName(e.Path);
                    // sauvegarde
                    fileMetaSystemInfo.Save(null);
                }
                resetDeleted();
            }
        }

        void _watcher_ItemDeleted(object sender, ShellObjectChangedEventArgs e)
        {
            _deletedPath = Path.GetDirectoryName(e.Path);
            _deletedName = Path.GetFileName(e.Path);
            _deletedTimeStamp = DateTime.Now;
        }

        void _watcher_ItemRenamed(object sender, ShellObjectRenamedEventArgs e)
        {
            // modif fichier
            FileMeta fileMetaSystemInfo = Manager.Instance.GetFile(e.Path) as FileMeta;
            
            if (fileMetaSystemInfo == null)
            {
                return;
            }

            fileMetaSystemInfo.FullPath = e.NewPath;
            fileMetaSystemInfo.Save(null);
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Set once after the first cleanup so that Stop, Dispose and the finalizer can each call
        /// Dispose(bool) safely more than once.
        /// </summary>
        private bool disposed;

        private void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // Watchers are managed objects, so they are released only on an explicit call and not
            // from the finalizer.
            if (disposing)
            {
                if (_watchers != null)
                {
                    foreach (ShellObjectWatcher shellObjectWatcher in _watchers)
                    {
                        shellObjectWatcher.Dispose();
                    }

                    _watchers = null;
                }
            }
            disposed = true;
        }

        ~EchelonSystemWatcher()
        {
            // Stop does not suppress finalization, so this still runs later, but it returns at
            // once because disposed is already true.
            Dispose(false);
        }
        #endregion

    }

}
