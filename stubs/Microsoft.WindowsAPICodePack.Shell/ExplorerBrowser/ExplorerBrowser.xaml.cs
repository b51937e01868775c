// Stand-in for the Windows shell library: the explorer browser is a list of shell items, and
// SelectedItems follows the list's selection.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Microsoft.WindowsAPICodePack.Shell.ExplorerBrowser
{
    public partial class ExplorerBrowser : UserControl
    {
        public ExplorerBrowser()
        {
            InitializeComponent();
            SelectedItems = new ObservableCollection<ShellObject>();
            ExplorerBrowserControl = new ExplorerBrowserControl(itemsList);
        }

        public ObservableCollection<ShellObject> SelectedItems { get; private set; }

        public ExplorerBrowserControl ExplorerBrowserControl { get; private set; }

        private void itemsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedItems.Clear();
            foreach (ShellObject item in itemsList.SelectedItems)
                SelectedItems.Add(item);
        }
    }
}
