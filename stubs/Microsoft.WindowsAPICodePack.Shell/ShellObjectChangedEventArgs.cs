// Stand-in for the Windows shell library: the path of a changed item.
using System;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObjectChangedEventArgs : EventArgs
    {
        public ShellObjectChangedEventArgs(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
