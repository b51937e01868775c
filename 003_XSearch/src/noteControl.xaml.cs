/*
 * Edits one Note: a text area shows its Text and a list view shows its Tags. Tags are added by
 * dropping "XTTagData" drag data and removed with a small button inside each tag item. Tag changes
 * go straight into Note.Tags, while edited text is copied back and stored only when Save is
 * clicked. Delete removes the note through Manager and takes this control out of the list view
 * that contains it. The Note property must be set before any of these handlers run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using X_Tagger.BL;
using XTagger.DAL;

namespace X_Search
{
    /// <summary>
    /// Interaction logic for noteControl.xaml
    /// </summary>
    public partial class noteControl : UserControl
    {
        private Note _note;


        /// <summary>
        /// The value must not be null, because its Text is read at once. ItemsSource is set to the
        /// Tags collection itself, so adds and removes from the handlers below change the note
        /// directly.
        /// </summary>
        public Note Note
        {
            get { return _note; }
            set 
            {
                _note = value;
                noteArea.Text = _note.Text;
                tagNoteArea.ItemsSource = _note.Tags;
                tagNoteArea.Items.Refresh();
            }
        }
        

        public noteControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The button sits inside a tag's template, so the code walks up from the clicked element
        /// to find its ListViewItem and ListView. It then maps that container back to its TagUI. A
        /// click outside any item does nothing.
        /// </summary>
        private void RemoveSmall_Click(object sender, RoutedEventArgs e)
        {
            ListViewItem item = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
            ListView view = FindAncestor<ListView>((DependencyObject)e.OriginalSource);
            if (item == null || view == null)
                return;
            TagUI tagUI = (TagUI)view.ItemContainerGenerator.ItemFromContainer(item);
            removeSearchSelectedTags(tagUI);
        }
        private void removeSearchSelectedTags(TagUI tagUI)
        {
            Note.Tags.Remove(tagUI);
            // Refresh makes the list view re-read Tags after each removal.
            tagNoteArea.Items.Refresh();
        }

        /// <summary>
        /// Returns the nearest ancestor of type T. The search starts at the parent, so d itself is
        /// never returned. Non-visual elements such as text content get null at once, because
        /// VisualTreeHelper only accepts Visual and Visual3D.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject d) where T : DependencyObject
        {
            if (d is System.Windows.Media.Visual || d is System.Windows.Media.Media3D.Visual3D)
            {
                for (DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(d); parent != null; parent = System.Windows.Media.VisualTreeHelper.GetParent(parent))
                {
                    if (parent is T)
                        return parent as T;
                }
            }
            return null;
        }
        /// <summary>
        /// Refuses drops that carry no tag data or that come from the element being dragged over.
        /// In every other case the effect set by the drag source is left as it is.
        /// </summary>
        private void DropList_DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent("XTTagData") ||
                sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void SelectedTagsLV_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("XTTagData"))
            {
                TagUI tag = e.Data.GetData("XTTagData") as TagUI;
                // A tag already on the note is ignored, so a tag appears at most once.
                if (Note.Tags.Contains(tag))
                    return;
                Note.Tags.Add(tag);
                tagNoteArea.Items.Refresh();
            }
        }


        /// <summary>
        /// This requires the control to sit in a ListViewItem inside a ListView. Otherwise the note
        /// is not deleted. Removing "this" from view.Items only works when the control itself was
        /// added to that list as an item.
        /// </summary>
        private void DeleteNoteBtn_Click(object sender, RoutedEventArgs e)
        {
            ListViewItem item = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
            ListView view = FindAncestor<ListView>((DependencyObject)e.OriginalSource);
            if (item == null || view == null)
                return;

            Manager.Instance.DeleteNote(Note);
            view.Items.Remove(this);
        }

        private void SaveNoteBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the text needs copying here, because tag edits were already made to Note.Tags.
            Note.Text = noteArea.Text;
            Manager.Instance.UpdateNote(Note);
        }
    }
}
