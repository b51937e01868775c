// Stand-in for the Windows shell library: the old (Path) and new path of a renamed item.
namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObjectRenamedEventArgs : ShellObjectChangedEventArgs
    {
        public ShellObjectRenamedEventArgs(string path, string newPath) : base(path)
        {
            NewPath = newPath;
        }

        public string NewPath { get; private set; }
    }
}
