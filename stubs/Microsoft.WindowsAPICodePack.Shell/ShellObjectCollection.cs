// Stand-in for the Windows shell library: the items of a drag and drop, from the paths the data
// object carries as a file drop.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObjectCollection : ReadOnlyCollection<ShellObject>
    {
        private ShellObjectCollection(IList<ShellObject> items) : base(items)
        {
        }

        public static ShellObjectCollection FromDataObject(System.Runtime.InteropServices.ComTypes.IDataObject dataObject)
        {
            string[] paths = new DataObject(dataObject).GetData(DataFormats.FileDrop) as string[] ?? new string[0];
            return new ShellObjectCollection(paths.Select(ShellObject.FromParsingName).ToList());
        }
    }
}
