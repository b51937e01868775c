/*
 * Counts how many times each tag name occurs across a shared list of files and marks the tags that
 * occur in every file. Callers add one entry per file occurrence with TrackTag and then call
 * SetVisibility. SetVisibility compares each name's count with the number of files, or of files
 * matching the predicate, and sets InAllFile or InAllDir on the tracked instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using X_Tagger.BL;
using System.Windows;

namespace X_Tagger.BL
{
    public class TagTracker
    {
        private List<TagUI> tagList = new List<TagUI>();
        private List<TagUI> selectedTag = new List<TagUI>();
        /// <summary>
        /// The same collection the owner edits, not a copy, so its count changes with the
        /// selection.
        /// </summary>
        private ObservableCollection<XTagger.DAL.FileMetaSystemInfo> fileList;
        private Predicate<XTagger.DAL.FileMetaSystemInfo> predicate = null;

        public TagTracker(ObservableCollection<XTagger.DAL.FileMetaSystemInfo> fileList)
        {
            this.fileList = fileList;
        }

        public TagTracker(ObservableCollection<XTagger.DAL.FileMetaSystemInfo> fileList, Predicate<XTagger.DAL.FileMetaSystemInfo> match)
        {
            this.fileList = fileList;
            predicate = match;
        }

        public void SetVisibility()
        {
            int nTotalFiles = this.predicate == null ? this.fileList.Count : this.fileList.ToList<XTagger.DAL.FileMetaSystemInfo>().FindAll(this.predicate).Count;

            if (this.predicate == null)
            {
                foreach (TagUI tag in tagList)
                {
                    int nSameTag = TagCount(tag);
                    // Example: with three files, a tag tracked three times gets Hidden and a tag
                    // tracked twice gets Visible.
                    if (nSameTag == nTotalFiles)
                        tag.InAllFile = Visibility.Hidden;
                    else
                        tag.InAllFile = Visibility.Visible;
                }
            }
            else
            { 
                foreach (TagUI tag in tagList)
                {
                    if (TagCount(tag) == nTotalFiles)
                        tag.InAllDir = Visibility.Hidden;
                    else
                        tag.InAllDir = Visibility.Visible;
                }
            }
        }

        public void ClearListFile()
        {
            // Clears the shared collection itself, and the owner's CollectionChanged handler sees
            // the change.
            this.fileList.Clear();
        }

        public int TagCount(TagUI tag)
        {
            return tagList.FindAll(t => t.Name == tag.Name).Count;
        }

        public void TrackTag(TagUI tag)
        {
            tagList.Add(tag);
        }
        public void RemoveTrackToTag(TagUI tag)
        {
            // List.Remove uses TagUI's name equality, so only the first entry with that name is
            // removed.
            tagList.Remove(tag);
        }

        public void RemoveAllTrackToTag(TagUI tag)
        {
            tagList.RemoveAll(t => t.Name == tag.Name);
        }

        public void RemoveAllTrack()
        {
            tagList.Clear();
        }
    }
}
