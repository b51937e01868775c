// Stand-in for the Windows shell library: fills the explorer browser's list. Every change goes
// through the list's Dispatcher in call order, as results are added from a worker thread. A folder
// opened from the list keeps the listing shown before it, for Back.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace Microsoft.WindowsAPICodePack.Shell.ExplorerBrowser
{
    public class ExplorerBrowserControl
    {
        private readonly ListBox _list;
        private readonly ObservableCollection<ShellObject> _items = new ObservableCollection<ShellObject>();
        private readonly Stack<List<ShellObject>> _history = new Stack<List<ShellObject>>();

        internal ExplorerBrowserControl(ListBox list)
        {
            _list = list;
            _list.ItemsSource = _items;
        }

        private void Post(Action action)
        {
            _list.Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Starts an empty results folder.
        /// </summary>
        public void initResultsFolder()
        {
            clearResults();
        }

        public void AddToResultsFolder(ShellObject shellObject)
        {
            Post(() => _items.Add(shellObject));
        }

        public void RemoveFromResultsFolder(ShellObject shellObject)
        {
            Post(() =>
            {
                foreach (ShellObject item in _items.Where(i => i.ParsingName == shellObject.ParsingName).ToList())
                    _items.Remove(item);
            });
        }

        public void clearResults()
        {
            Post(() =>
            {
                _history.Clear();
                _items.Clear();
            });
        }

        /// <summary>
        /// Shows the items of the folder or library.
        /// </summary>
        public void Navigate(ShellObject shellObject)
        {
            List<ShellObject> items = ((IEnumerable<ShellObject>)shellObject).ToList();
            Post(() =>
            {
                _history.Clear();
                Show(items);
            });
        }

        /// <summary>
        /// Shows the items of a folder or library opened from the list; Back returns to the
        /// listing shown before it.
        /// </summary>
        internal void Open(ShellObject shellObject)
        {
            List<ShellObject> items = ((IEnumerable<ShellObject>)shellObject).ToList();
            Post(() =>
            {
                _history.Push(_items.ToList());
                Show(items);
            });
        }

        internal void Back()
        {
            Post(() =>
            {
                if (_history.Count > 0)
                    Show(_history.Pop());
            });
        }

        private void Show(List<ShellObject> items)
        {
            _items.Clear();
            foreach (ShellObject item in items)
                _items.Add(item);
        }

        public void Invalidate()
        {
            _list.InvalidateVisual();
        }

        /// <summary>
        /// The list is a WPF control: WPF focus already reaches it, so there is no separate
        /// activation to drop.
        /// </summary>
        public void UIDeactivate()
        {
        }
    }
}
