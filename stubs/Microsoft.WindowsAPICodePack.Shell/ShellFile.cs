// Stand-in for the Windows shell library: a file on the file system.
namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellFile : ShellObject
    {
        internal ShellFile(string parsingName) : base(parsingName)
        {
        }

        public static ShellFile FromFilePath(string path)
        {
            return new ShellFile(path);
        }
    }
}
