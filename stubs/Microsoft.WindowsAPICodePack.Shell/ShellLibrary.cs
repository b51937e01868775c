// Stand-in for the Windows shell library: a library gathers folders kept in other places.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellLibrary : ShellObject, IEnumerable<ShellObject>
    {
        private readonly List<ShellObject> _folders;

        internal ShellLibrary(string name, IEnumerable<string> folders) : base(name)
        {
            _folders = folders.Select(FromParsingName).ToList();
        }

        public IEnumerator<ShellObject> GetEnumerator()
        {
            return _folders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
