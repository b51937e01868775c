// Stand-in for the Windows shell library: the system properties of a shell item.
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public class SystemProperties
    {
        private readonly ShellObject _shellObject;

        internal SystemProperties(ShellObject shellObject)
        {
            _shellObject = shellObject;
        }

        /// <summary>
        /// "Directory" for a folder, else the file's extension, such as ".zip".
        /// </summary>
        public ShellProperty<string> ItemType
        {
            get
            {
                string path = _shellObject.ParsingName;
                return new ShellProperty<string>(Directory.Exists(path) ? "Directory" : Path.GetExtension(path));
            }
        }
    }
}
