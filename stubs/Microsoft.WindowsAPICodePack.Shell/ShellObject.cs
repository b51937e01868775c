// Stand-in for the Windows shell library: a shell item is a file system path.
namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject
    {
        protected ShellObject(string parsingName)
        {
            ParsingName = parsingName;
        }

        public string ParsingName { get; private set; }

        public static ShellObject FromParsingName(string parsingName)
        {
            return new ShellObject(parsingName);
        }
    }
}
