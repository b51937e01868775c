/*
 * A user control that runs tag searches and shows the matching files in an embedded explorer
 * browser. Three plain lists back the bound views: the current search definition, the quick
 * searches in the toolbar and the tags related to the current search. searchFiles is the central
 * path: it asks Manager for files matching the tags, rebuilds the results folder, replaces the
 * definition with those tags and reloads the related tags. Quick search buttons, tag removal and
 * double-clicks on related tags each change the definition and rerun searchFiles. Because the
 * lists raise no notifications, every change is followed by an Items.Refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using Microsoft.WindowsAPICodePack.Shell.ExplorerBrowser;

using XTagger.DAL;

namespace X_Search
{

    /// <summary>
    /// Interaction logic for QuickSearchControl.xaml
    /// </summary>
    public partial class QuickSearchControl : UserControl
    {
        readonly List<Tag> _qsDefinition = new List<Tag>();
        readonly List<QuickSearch> _qsList = new List<QuickSearch>();
        readonly List<Tag> _qsRelatedTags = new List<Tag>();

        #region constructors
        public QuickSearchControl()
        {
            InitializeComponent();

            // pesquisa atual
            searchDefinition.ItemsSource = _qsDefinition;

            relatedTags.ItemsSource = _qsRelatedTags;

            qsToolBar.ItemsSource = _qsList;
            qsToolBar.Items.Refresh();
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Prepares the browser's results folder before any search clears it or adds to it.
            eb.ExplorerBrowserControl.initResultsFolder();
        }

        private void qsBtn_Click(object sender, RoutedEventArgs e)
        {
            // The handler reads OriginalSource, so it acts only when the click came from a Button;
            // that button's DataContext is the QuickSearch it represents.
            Button button = e.OriginalSource as Button;
            if (button != null)
            {
                QuickSearch quickSearch = button.DataContext as QuickSearch;
                if (quickSearch != null)
                {
                    searchFiles(quickSearch.Tags.ToArray());
                }
            }
        }

        /// <summary>
        /// Pesquisa arquivos dado as tags recebidas como parametro. Atualiza interface com resultado.
        /// </summary>
        /// <param name="tags"></param>
        private void searchFiles(Tag[] tags)
        {
            // A null result is treated like no matches.
            List<FileMetaSystemInfo> files = Manager.Instance.GetFiles(tags);

            // Results are cleared even when no files come back, so an empty search shows an empty
            // folder.
            eb.ExplorerBrowserControl.clearResults();
            if (files != null)
            {
                foreach (var item in files)
                {
                    addToSearchResultsFolder(item.FullPath);
                }
            }

            // atualiza pesquisa
            _qsDefinition.Clear();
            // tags is a separate array, so clearing the list first does not lose them; callers
            // pass _qsDefinition.ToArray() for this reason.
            _qsDefinition.AddRange(tags);
            searchDefinition.Items.Refresh();

            // pega tags
            Tag[] selTags = _qsDefinition.ToArray();

            // atualiza lista de tags associadas
            _qsRelatedTags.Clear();
            _qsRelatedTags.AddRange(Manager.Instance.GetAssociatedTags(selTags).ToArray());
            relatedTags.Items.Refresh();
        }

        private void removeSearchSelectedTags_Click(object sender, RoutedEventArgs e)
        {
            // Walks up from the clicked element to find its row and the ListView holding it, so
            // one handler serves every row's remove button.
            ListViewItem item = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
            ListView list = FindAncestor<ListView>((DependencyObject)e.OriginalSource);

            if (item == null || list == null)
                return;

            Tag tag = (Tag)list.ItemContainerGenerator.ItemFromContainer(item);

            // Removes only the first matching tag; searchFiles then rebuilds the definition from
            // what remains.
            _qsDefinition.Remove(tag);

            searchDefinition.Items.Refresh();
            searchFiles(_qsDefinition.ToArray());                        
        }

        /// <summary>
        /// Adiciona arquivo ao resultados da pesquisa
        /// </summary>
        /// <param name="filePath">parametro de entrada, endereço do arquivo</param>
        private void addToSearchResultsFolder(String filePath)
        {
            // GetAttributes works for both files and folders, and the Directory flag picks how the
            // shell object is built.
            FileAttributes fa;
            try
            {
                // Files that vanished since tagging, or whose folder did, are skipped quietly; other
                // I/O errors, such as access denied, still propagate.
                fa = File.GetAttributes(filePath);
            }
            catch (FileNotFoundException)
            {
                return;
            }
            catch (DirectoryNotFoundException)
            {
                return;
            }

            ShellObject shlObj;
            if ((fa & FileAttributes.Directory) == FileAttributes.Directory)
                shlObj = ShellObject.FromParsingName(filePath);
            else
                shlObj = ShellFile.FromFilePath(filePath);

            eb.ExplorerBrowserControl.AddToResultsFolder(shlObj);
        }

        /// <summary>
        /// Procura por um objeto dependente pai
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="current"></param>
        /// <returns></returns>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            // The start element itself is checked first, so a source that is already a T is
            // returned; null means the root was reached without a match.
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            } while (current != null);
            return null;
        }

        private void relatedTags_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListView list = sender as ListView;
            if (list != null)
            {
                Tag item = list.SelectedItem as Tag;
                if (item != null)
                {
                    // The search below reruns even when nothing was selected, refreshing results
                    // for the unchanged definition.
                    _qsDefinition.Add(item);
                    searchDefinition.Items.Refresh();
                }
            }
            searchFiles(_qsDefinition.ToArray());
        }
    }
}
