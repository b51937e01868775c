/*
 * Records tag edits not yet saved. Each add or remove appends the tag once per file it changed, so
 * duplicates are expected. SelectedItems.Dirty reads the counts, and Save or a reset of the
 * selection clears both lists.
 */
using X_Tagger.BL;
using System.Collections.ObjectModel;

namespace X_Tagger.BL
{
    public class Operations
    {
        private ObservableCollection<TagUI> addTagOperations = new ObservableCollection<TagUI>();
        public ObservableCollection<TagUI> AddOperations
        {
            get { return addTagOperations; }
            set { addTagOperations = value; }
        }

        private ObservableCollection<TagUI> removeTagOperations = new ObservableCollection<TagUI>();
        public ObservableCollection<TagUI> RemoveOperations
        {
            get { return removeTagOperations; }
            set { removeTagOperations = value; }
        }

        /// <summary>
        /// Reset Operations
        /// </summary>
        public void ResetOperations()
        {
            AddOperations.Clear();
            RemoveOperations.Clear();
        }
    }
}
