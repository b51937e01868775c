// Stand-in for the Windows shell library: watches a folder through two FileSystemWatchers, one
// for files (Item events) and one for folders (Directory events).
using System;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>
    /// Relays two FileSystemWatchers as shell events: one reports file names and the other folder
    /// names, each mapped to created, deleted and renamed events that carry full paths, and nothing
    /// is raised until Start enables both.
    /// </summary>
    public class ShellObjectWatcher : IDisposable
    {
        private readonly FileSystemWatcher _items;
        private readonly FileSystemWatcher _directories;

        public event EventHandler<ShellObjectChangedEventArgs> ItemCreated;
        public event EventHandler<ShellObjectChangedEventArgs> ItemDeleted;
        public event EventHandler<ShellObjectRenamedEventArgs> ItemRenamed;
        public event EventHandler<ShellObjectChangedEventArgs> DirectoryCreated;
        public event EventHandler<ShellObjectChangedEventArgs> DirectoryDeleted;
        public event EventHandler<ShellObjectRenamedEventArgs> DirectoryRenamed;

        public ShellObjectWatcher(ShellObject shellObject, bool recursive)
        {
            _items = new FileSystemWatcher(shellObject.ParsingName) { IncludeSubdirectories = recursive, NotifyFilter = NotifyFilters.FileName };
            _items.Created += (s, e) => Raise(ItemCreated, e);
            _items.Deleted += (s, e) => Raise(ItemDeleted, e);
            _items.Renamed += (s, e) => Raise(ItemRenamed, e);

            _directories = new FileSystemWatcher(shellObject.ParsingName) { IncludeSubdirectories = recursive, NotifyFilter = NotifyFilters.DirectoryName };
            _directories.Created += (s, e) => Raise(DirectoryCreated, e);
            _directories.Deleted += (s, e) => Raise(DirectoryDeleted, e);
            _directories.Renamed += (s, e) => Raise(DirectoryRenamed, e);
        }

        private void Raise(EventHandler<ShellObjectChangedEventArgs> handler, FileSystemEventArgs e)
        {
            if (handler != null)
                handler(this, new ShellObjectChangedEventArgs(e.FullPath));
        }

        private void Raise(EventHandler<ShellObjectRenamedEventArgs> handler, RenamedEventArgs e)
        {
            if (handler != null)
                handler(this, new ShellObjectRenamedEventArgs(e.OldFullPath, e.FullPath));
        }

        public void Start()
        {
            _items.EnableRaisingEvents = _directories.EnableRaisingEvents = true;
        }

        public void Stop()
        {
            _items.EnableRaisingEvents = _directories.EnableRaisingEvents = false;
        }

        public void Dispose()
        {
            _items.Dispose();
            _directories.Dispose();
        }
    }
}
