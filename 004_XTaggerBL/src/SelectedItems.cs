/*
 * Tracks the files currently selected for editing and the union of their tags and directory auto
 * tags. Adding files to Items reloads each one through the data layer, merges its tags into Tags
 * and AutoTags with duplicates removed by name, and records every occurrence in a TagTracker, so
 * InAllFile and InAllDir can show whether a tag covers the whole selection. The add and remove
 * methods change the files themselves and log each change in an Operations list. Dirty reports
 * pending changes, and Save writes all items and clears the logs. Clearing Items discards the
 * tags, the tracking and the logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Media;
using System.Collections.Specialized;

namespace X_Tagger.BL
{
    public class SelectedItems
    {
        #region Class Members and Getters/Setters
        private ObservableCollection<TagUI> _tags = new ObservableCollection<TagUI>();
        public ObservableCollection<TagUI> Tags
        {
            get { return _tags; }
        }
        private ObservableCollection<TagUI> _autoTags = new ObservableCollection<TagUI>();
        public ObservableCollection<TagUI> AutoTags
        {
            get { return _autoTags; }
        }
        /// <summary>
        /// Items is the selection itself; its CollectionChanged handler drives all tag loading.
        /// </summary>
        private ObservableCollection<XTagger.DAL.FileMetaSystemInfo> _items = new ObservableCollection<XTagger.DAL.FileMetaSystemInfo>();
        public ObservableCollection<XTagger.DAL.FileMetaSystemInfo> Items
        {
            get { return _items; }
        }

        private Operations _operationsTags = new Operations();
        public Operations OperationsTags 
        {
            get { return _operationsTags; }
            set { _operationsTags = value; }
        }

        private Operations _operationsAutoTags = new Operations();
        public Operations OperationsAutoTags 
        {
            get { return _operationsAutoTags; }
            set { _operationsAutoTags = value; }
        }
        #endregion

        #region Constructors
        public SelectedItems()
        {
            // Both trackers hold this same Items collection, so their file counts follow the
            // selection. The auto tag tracker counts only directories.
            _tagTrackerDetail = new TagTracker(_items);
            _tagTrackerAutoTag = new TagTracker(_items, item => item is XTagger.DAL.DirectoryMeta);
            _items.CollectionChanged += new NotifyCollectionChangedEventHandler(_items_CollectionChanged);
        }
        #endregion

        #region Handlers
        private void _items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Reset and Add are acted on. Removing a single item leaves Tags, AutoTags and
            // the trackers unchanged.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                CheckItemModification();
                _autoTags.Clear();
                _tags.Clear();
                _tagTrackerDetail.RemoveAllTrack();
                _tagTrackerAutoTag.RemoveAllTrack();
                // Pending operations are dropped on Reset, so afterwards Dirty returns false and
                // unsaved edits are no longer reported.
                _operationsAutoTags.ResetOperations();
                _operationsTags.ResetOperations();
            }
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (XTagger.DAL.FileMetaSystemInfo item in e.NewItems)
                    setSelectFile(item, true);
                // Visibility is recomputed once, after the whole batch, so the counts include
                // every new file.
                TagTrackerDetail.SetVisibility();
                TagTrackerAutoTag.SetVisibility();
            }
        }

        private XTagger.DAL.FileMetaSystemInfo setSelectFile(XTagger.DAL.FileMetaSystemInfo fileMeta, bool resetFile = false)
        {
            if (resetFile)
                fileMeta = XTagger.DAL.Manager.Instance.ResetFile(fileMeta);
            TagUI tagUI;
            if (fileMeta.Tags != null)
            {
                foreach (var tag in fileMeta.Tags)
                {
                    tagUI = new TagUI(tag);
                    if (!Tags.Contains(tagUI))
                    {
                        Tags.Add(tagUI);
                        // A tag first added to Tags here is set to Collapsed; entries already in
                        // Tags keep their visibility.
                        tagUI.Visibility = System.Windows.Visibility.Collapsed;
                        
                    }
                    // Tracked for every file that has it, even when Tags already held an equal
                    // entry, so the tracker holds one entry per file occurrence.
                    TagTrackerDetail.TrackTag(tagUI);
                }
            }

            if (fileMeta is XTagger.DAL.DirectoryMeta && ((XTagger.DAL.DirectoryMeta)fileMeta).AutoTags != null)
            {
                foreach (var tag in ((XTagger.DAL.DirectoryMeta)fileMeta).AutoTags)
                {
                    tagUI = new TagUI(tag);
                    if (!AutoTags.Contains(tagUI))
                    {
                        AutoTags.Add(tagUI);
                    }
                    TagTrackerAutoTag.TrackTag(tagUI);
                }
            }
            return fileMeta;
        }

        #endregion
        #region Methods
        private void CheckItemModification()
        {
        }
        #endregion

        private TagTracker _tagTrackerDetail;
        public TagTracker TagTrackerDetail
        {
            get { return _tagTrackerDetail; }
            set { _tagTrackerDetail = value; }
        }
        private TagTracker _tagTrackerAutoTag;
        public TagTracker TagTrackerAutoTag
        {
            get { return _tagTrackerAutoTag; }
            set { _tagTrackerAutoTag = value; }
        }
        public void Reset()
        {
            _autoTags.Clear();
            _tags.Clear();
            _tagTrackerDetail.RemoveAllTrack();
            _tagTrackerAutoTag.RemoveAllTrack();
        }

        public void AddTagToAllFile(TagUI tagUI)
        {
            foreach (XTagger.DAL.FileMetaSystemInfo item in Items)
            {
                // Example: three files are selected and two lack the tag. Two add operations are
                // logged and the tag is tracked twice more. With the one entry from the file that
                // already had it, the count reaches three, so SetVisibility sets InAllFile to
                // Hidden.
                if (!item.Tags.Contains(tagUI))
                {
                    OperationsTags.AddOperations.Add(tagUI);
                    item.Tags.Add(tagUI);
                    TagTrackerDetail.TrackTag(tagUI);
                }
            }
            if (!Tags.Contains(tagUI)) { Tags.Add(tagUI); }
            TagTrackerDetail.SetVisibility();
        }
        
        public void removeTagFromSelectedFiles(TagUI tag)
        {
            foreach (XTagger.DAL.FileMetaSystemInfo item in Items)
            {
                if (item.Tags.Contains(tag))
                {
                    OperationsTags.RemoveOperations.Add(tag);
                    item.Tags.Remove(tag);
                }
            }
            Tags.Remove(tag);
            // Removes every tracked occurrence with this name, not just one.
            TagTrackerDetail.RemoveAllTrackToTag(tag);
        }

        public void addAutoTagToSelectedDir(TagUI tag)
        {
            // Only directories can carry auto tags, so plain files are skipped.
            foreach (XTagger.DAL.FileMetaSystemInfo item in Items.Where(item => item is XTagger.DAL.DirectoryMeta))
            {
                XTagger.DAL.DirectoryMeta directory = (XTagger.DAL.DirectoryMeta)item;
                if (!directory.AutoTags.Contains(tag))
                {
                    OperationsAutoTags.AddOperations.Add(tag);
                    directory.AutoTags.Add(tag);
                    TagTrackerAutoTag.TrackTag(tag);
                }
            }
            if (!AutoTags.Contains(tag)) { AutoTags.Add(tag); }
            TagTrackerAutoTag.SetVisibility();
        }

        public void removeAutoTagFromSelectedFiles(TagUI tag)
        {
            foreach (XTagger.DAL.FileMetaSystemInfo item in Items)
            {
                if (item is XTagger.DAL.DirectoryMeta && ((XTagger.DAL.DirectoryMeta)item).AutoTags.Contains(tag))
                {
                    OperationsAutoTags.RemoveOperations.Add(tag);
                    ((XTagger.DAL.DirectoryMeta)item).AutoTags.Remove(tag);
                }
            }
            AutoTags.Remove(tag);
            TagTrackerAutoTag.RemoveAllTrackToTag(tag);
        }
        public void Save()
        {
            // Every selected item is passed to SaveFiles, changed or not. The logs are cleared
            // only after that call returns.
            XTagger.DAL.Manager.Instance.SaveFiles(_items.ToList());
            _operationsAutoTags.ResetOperations();
            _operationsTags.ResetOperations();
        }

        /// <summary>
        /// True when any of the four operation lists is non-empty; duplicate entries make no
        /// difference here.
        /// </summary>
        public bool Dirty()
        {
            if (OperationsTags.AddOperations.Count > 0 ||
                OperationsTags.RemoveOperations.Count > 0 ||
                OperationsAutoTags.AddOperations.Count > 0 ||
                OperationsAutoTags.RemoveOperations.Count > 0)
                return true;
            return false;
        }
    }
}
