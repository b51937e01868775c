/*
 * A window for reordering quick searches by moving the selected entry up or down. The list passed
 * in is both the list view's source and the list resorted after each move, so the caller sees the
 * new order in that same object. Each move swaps the Position values of two adjacent entries,
 * resorts and refreshes, saves both entries, then updates which buttons are enabled.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using XTagger.DAL;

namespace X_Search
{
    /// <summary>
    /// Interaction logic for EditQSToolBarPosition.xaml
    /// </summary>
    public partial class EditQSToolBarPosition : Window
    {
        private List<QuickSearch> _qsList;
        private QuickSearch _current;

        public EditQSToolBarPosition(List<QuickSearch> qsList)
        {
            InitializeComponent();
            _qsList = qsList;
            qsLV.ItemsSource = qsList;
        }

        /// <summary>
        /// Setting this also selects the entry in the list view, which raises SelectionChanged and
        /// fills the name label and tag list; the getter returns only what was last set, not later
        /// user selections.
        /// </summary>
        public QuickSearch Current
        {
            get
            {
                return _current;
            }
            set
            {
                _current = value;
                qsLV.SelectedItem = _current;
            }
        }

        /// <summary>
        /// Disables Up on the first row and Down on the last; for a one-item list both are
        /// disabled.
        /// </summary>
        private void setBtn()
        {
            upBtn.IsEnabled = !(qsLV.SelectedIndex == 0);
            downBtn.IsEnabled = !(qsLV.SelectedIndex == qsLV.Items.Count - 1);
        }

        private void qsLV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselection (no added items) leaves the label, tags and buttons as they were.
            if (e.AddedItems.Count != 1)
                return;

            setBtn();

            QuickSearch qs = e.AddedItems[0] as QuickSearch;
            if (qs == null) return;

            qsNameLabel.Content = qs.Name;

            qsTags.ItemsSource = qs.Tags;
        }

        private void upBtn_Click(object sender, RoutedEventArgs e)
        {
            QuickSearch qs = qsLV.SelectedItem as QuickSearch;
            if (qs == null) return;
            
            // Positions are set from the current list indexes, so the two entries swap: with
            // selection at 3, it gets 2 and the one above gets 3.
            qs.Position = qsLV.SelectedIndex - 1;

            // The neighbour is read by index before sorting, while SelectedIndex still points at
            // the old row.
            QuickSearch qsUp = qsLV.Items.GetItemAt(qsLV.SelectedIndex - 1) as QuickSearch;
            if (qsUp == null) return;

            qsUp.Position = qsLV.SelectedIndex;

            // Sort reorders the shared list in place; Refresh is needed because a plain List
            // raises no change notifications.
            _qsList.Sort();
            qsLV.Items.Refresh();

            qs.Save();
            qsUp.Save();

            // Runs after the refresh so it checks the moved entry's new index.
            setBtn();
        }

        private void downBtn_Click(object sender, RoutedEventArgs e)
        {
            QuickSearch qs = qsLV.SelectedItem as QuickSearch;
            if (qs == null) return;
            
            // Mirror of the up move: with selection at 3, it gets 4 and the one below gets 3.
            qs.Position = qsLV.SelectedIndex + 1;

            // Same read-before-sort order as the up move: with selection at 3, row 4 is taken
            // here.
            QuickSearch qsDown = qsLV.Items.GetItemAt(qsLV.SelectedIndex + 1) as QuickSearch;
            if (qsDown == null) return;

            qsDown.Position = qsLV.SelectedIndex;
            
            _qsList.Sort();
            qsLV.Items.Refresh();

            qs.Save();
            qsDown.Save();

            setBtn();
        }
    }
}
