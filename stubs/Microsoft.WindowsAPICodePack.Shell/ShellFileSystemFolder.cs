// Stand-in for the Windows shell library: a folder on the file system.
namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellFileSystemFolder : ShellFolder
    {
        internal ShellFileSystemFolder(string parsingName) : base(parsingName)
        {
        }
    }
}
