// Stand-in for the Windows shell library: a folder enumerates the files and folders it holds.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellFolder : ShellObject, IEnumerable<ShellObject>
    {
        internal ShellFolder(string parsingName) : base(parsingName)
        {
        }

        public IEnumerator<ShellObject> GetEnumerator()
        {
            return Directory.EnumerateFileSystemEntries(ParsingName).Select(FromParsingName).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
