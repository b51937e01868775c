// Stand-in for the Windows shell library: a shell item is a file system path.
using System.IO;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject
    {
        internal ShellObject(string parsingName)
        {
            ParsingName = parsingName;
        }

        public string ParsingName { get; private set; }

        /// <summary>
        /// The folder holding this item; null for a drive's root.
        /// </summary>
        public ShellObject Parent
        {
            get
            {
                string parent = Path.GetDirectoryName(ParsingName);
                return parent == null ? null : FromParsingName(parent);
            }
        }

        public ShellProperties Properties
        {
            get { return new ShellProperties(this); }
        }

        /// <summary>
        /// A ShellFileSystemFolder for a folder, else a ShellFile.
        /// </summary>
        public static ShellObject FromParsingName(string parsingName)
        {
            if (Directory.Exists(parsingName))
                return new ShellFileSystemFolder(parsingName);
            return new ShellFile(parsingName);
        }
    }
}
