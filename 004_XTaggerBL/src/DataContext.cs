/*
 * Bundles one view's state: a Selection that queries files by tag, a SelectedItems holding the
 * files being edited, and an opaque Eb object. Its binding properties are computed on every read
 * from SelectedItems and raise no change notifications. DeleteTag strips a tag from the selected
 * files before dropping it from the query.
 */
using X_Tagger.BL;
using System;
using System.Linq;


namespace X_Tagger.BL
{
    public class DataContext
    {
        private Selection _selection = new Selection();
        public Selection Selection
        {
            get { return _selection; }
            set { _selection = value; }
        }

        private SelectedItems _selectedItems = new SelectedItems();
        public SelectedItems SelectedItems
        {
            get { return _selectedItems; }
            set { _selectedItems = value; }
        }

        private object eb;
        public object Eb
        {
            get { return eb; }
            set { eb = value; }
        }

        /// <summary>
        /// The init argument is not used, since the field initializers already create Selection and
        /// SelectedItems.
        /// </summary>
        internal DataContext(bool init = true)
        {
        }
        
        #region Data Binding

        public System.Windows.Visibility DetailViewVisible
        {
            get { return System.Windows.Visibility.Visible; }
        }

        public bool DetailViewEnabled
        {
            get { return SelectedItems.Items.Count > 0; }
        }

        public System.Windows.Visibility AutoTagViewVisible
        {
            get
            {
                // Visible as soon as at least one selected item is a directory, because only
                // directories carry auto tags.
                if (this.SelectedItems.Items.Count(f => f is XTagger.DAL.DirectoryMeta) > 0)
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
        }
        public bool AutoTagViewEnabled
        {
            get 
            {
                if (this.SelectedItems.Items.Count > 0)
                {
                    if (AutoTagViewVisible == System.Windows.Visibility.Visible)
                        return true;
                }
                return false;
            }
        }
        #endregion

        #region Reset
        public void Reset()
        {
            // Clearing Items makes SelectedItems handle a Reset, which also drops its tag lists,
            // trackers and pending operations.
            this.SelectedItems.Items.Clear();
        }
        #endregion

        internal void DeleteTag(TagUI tag)
        {
            SelectedItems.removeAutoTagFromSelectedFiles(tag);
            SelectedItems.removeTagFromSelectedFiles(tag);
            Selection.Tags.Remove(tag);
        }
    }
}
