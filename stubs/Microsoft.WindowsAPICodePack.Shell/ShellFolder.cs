// Stand-in for the Windows shell library: a folder enumerates the files and folders it holds.
// Like the shell, it lists no hidden entries, and a folder that cannot be read lists nothing.
using System;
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
            List<ShellObject> entries = new List<ShellObject>();
            try
            {
                entries = new DirectoryInfo(ParsingName).EnumerateFileSystemInfos()
                    .Where(entry => (entry.Attributes & FileAttributes.Hidden) == 0)
                    .Select(entry => FromParsingName(entry.FullName)).ToList();
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
