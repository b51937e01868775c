// Stand-in for the Windows shell library: the explorer browser is a list of shell items, and
// SelectedItems follows the list's selection. The real browser is a native control that raises no
// WPF routed event, so the list's selection change and the keys it takes stop here.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;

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
            e.Handled = true;
        }

        private void item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShellObject item = ((ListBoxItem)sender).Content as ShellObject;
            if (item is IEnumerable<ShellObject>)
                ExplorerBrowserControl.Open(item);
        }

        private void itemsList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Back)
                return;
            ExplorerBrowserControl.Back();
            e.Handled = true;
        }
    }
}
