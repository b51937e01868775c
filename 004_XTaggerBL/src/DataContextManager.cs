/*
 * Keeps a shared list of every tag, wrapped as TagUI, and every DataContext it has created, and
 * mirrors tag changes between that list and the data layer's tag collection. Removing a TagUI from
 * AllTagsList removes it from the data layer. Tags added to or removed from the data layer are
 * copied into AllTagsList and into currentContext's related tags. DeleteTag reaches every context,
 * so no selection keeps a deleted tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace X_Tagger.BL
{
    public class DataContextManager
    {
        private ObservableCollection<TagUI> _allTagsList;
        public ObservableCollection<TagUI> AllTagsList
        {
            get { return _allTagsList; }
            set { _allTagsList = value; }
        }

        /// <summary>
        /// Every context handed out is kept here so that DeleteTag can reach them all.
        /// </summary>
        private List<DataContext> dataContextList = new List<DataContext>();
        /// <summary>
        /// Must be assigned before the data layer adds or removes a tag, because
        /// Tags_CollectionChanged dereferences it.
        /// </summary>
        public DataContext currentContext;

        public DataContextManager()
        {
            _allTagsList = new ObservableCollection<TagUI>(XTagger.DAL.Manager.Instance.GetTags().ToList().ConvertAll(TagToTagUI));
            _allTagsList.CollectionChanged += new NotifyCollectionChangedEventHandler(_allTagsList_CollectionChanged);
            XTagger.DAL.Manager.Instance.Tags.CollectionChanged += new NotifyCollectionChangedEventHandler(Tags_CollectionChanged);
        }

        public DataContext createNewDataContext()
        {
            DataContext context = new DataContext(true);
            dataContextList.Add(context);
            return context;
        }

        public void DeleteTag(TagUI tag)
        {
            AllTagsList.Remove(tag);
            foreach (DataContext context in dataContextList)
            {
                context.DeleteTag(tag);
            }
        }

        public static TagUI TagToTagUI(XTagger.DAL.Tag tag)
        {
            return new TagUI(tag);
        }

        private void _allTagsList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Only the first removed item is forwarded. A TagUI is a data-layer Tag, so the
                // cast holds.
                XTagger.DAL.Manager.Instance.Tags.Remove((XTagger.DAL.Tag)e.OldItems[0]);
            }
        }

        private void Tags_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                TagUI tag = new TagUI((XTagger.DAL.Tag)e.NewItems[0]);
                // Contains compares TagUI by name, so a tag whose name is already listed is not
                // added twice.
                if (!AllTagsList.Contains(tag))
                    AllTagsList.Add(tag);

                if (!currentContext.Selection.RelatedTags.Contains(tag))
                    currentContext.Selection.RelatedTags.Add(tag);
            }
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                TagUI tag = new TagUI((XTagger.DAL.Tag)e.OldItems[0]);
                AllTagsList.Remove(tag);
                currentContext.Selection.RelatedTags.Remove(tag);
            }
                
        }

        public void ResetSelection()
        {

        }
    }
}
