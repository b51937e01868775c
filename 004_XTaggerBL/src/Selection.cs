/*
 * Runs a tag query. Whenever Tags changes, the files carrying the chosen tags are fetched from the
 * data layer into Results, and the tags associated with those tags into RelatedTags. RelatedTags
 * keeps its instance and is refilled in place. An empty Tags clears both lists.
 */
using X_Tagger.BL;
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace X_Tagger.BL
{
    public class Selection : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Selection()
        {
            _relatedTags = new ObservableCollection<TagUI>();
            _results = new ObservableCollection<XTagger.DAL.FileMetaSystemInfo>();
            _tags = new ObservableCollection<TagUI>();
            _tags.CollectionChanged += new NotifyCollectionChangedEventHandler(_tags_CollectionChanged);
        }

        private void _tags_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset comes from Reset() below. Both lists are emptied first; fetchData then finds
            // no tags and returns.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _relatedTags.Clear();
                _results.Clear();
            }
            fetchData();
        }

        public void RefreshResults()
        {
            fetchData();
        }

        private void fetchData()
        {
            if (_tags.Count == 0)
            {
                _relatedTags.Clear();
                // On the empty path Results is cleared in place and no PropertyChanged is raised,
                // so bindings keep the same instance.
                if (_results.Count > 0)
                    _results.Clear();
                return;
            }

            // Results is replaced with a new instance rather than refilled, so handlers held on the
            // old collection do not see the new files; PropertyChanged tells bindings to read it.
            _results = new ObservableCollection<XTagger.DAL.FileMetaSystemInfo>(XTagger.DAL.Manager.Instance.GetFiles(_tags.ToArray()));
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("Results"));

            var newRelatedTags = XTagger.DAL.Manager.Instance.GetAssociatedTags(_tags.ToArray<XTagger.DAL.Tag>()).ConvertAll(Utilities.TagToTagUI);
            // RelatedTags is refilled in place, so bindings to it need no property change
            // notification.
            _relatedTags.Clear();
            foreach (TagUI tagUI in newRelatedTags)
                _relatedTags.Add(tagUI);
        }

        private ObservableCollection<TagUI> _tags;
        public ObservableCollection<TagUI> Tags
        {
            get { return _tags; }
        }

        private ObservableCollection<XTagger.DAL.FileMetaSystemInfo> _results;
        public ObservableCollection<XTagger.DAL.FileMetaSystemInfo> Results
        {
            get
            {
                return _results;
            }
        }

        private ObservableCollection<TagUI> _relatedTags;
        public ObservableCollection<TagUI> RelatedTags
        {
            get
            {
                return _relatedTags;
            }
        }

        public void Reset()
        {
            _tags.Clear();
        }

        public void AddTag(TagUI tag)
        {
            // Contains compares by name, so adding a tag whose name is already listed does nothing
            // and no fetch runs.
            if (_tags.Contains(tag))
                return;
            _tags.Add(tag);
        }
    }
}
