/*
 * Scans the item named by App.param on a BackgroundWorker while the Open window is shown,
 * collecting the shell items found and the set of lowercase item-type extensions. When the scan
 * finishes, the hidden main window becomes visible and shows one check box per extension, ticked
 * when the extension is in the default list. Saving keeps the files whose extension is still
 * checked, turns each parent folder name below the path root into a tag, and passes the tagged
 * file records to Manager in a single call. The exts and files lists are filled on the worker
 * thread and read on the UI thread only after completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.ComponentModel;
using XTagger.DAL;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows.Input;

namespace X_Import
{
    /// <summary>
    /// Interaction logic for ImportMainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Progress window holding the cancel button; it is closed when the scan completes.
        /// </summary>
        private Open openW;
        /// <summary>
        /// Runs the scan off the UI thread; cancellation is checked between items in GetDirectories
        /// and again before the result is built.
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// Lowercase extensions as reported by ItemType, such as ".docx"; saveBtn_Click removes the
        /// unchecked ones.
        /// </summary>
        private List<string> exts = new List<string>();
        /// <summary>
        /// Static, so it is shared across instances; each scanned item is added at most once,
        /// compared by ParsingName.
        /// </summary>
        private static List<ShellObject> files = new List<ShellObject>();
        /// <summary>
        /// Extensions ticked by default and restored by SelectDefault_Click; being static, each
        /// constructor call appends another copy, which does not change Contains.
        /// </summary>
        private static readonly List<string> includedList = new List<string>();

        public MainWindow()
        {
            try
            {
                // Stays hidden until RunWorkerCompleted, so only the progress window shows during
                // the scan.
                this.Visibility = System.Windows.Visibility.Hidden;

                worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                worker.WorkerSupportsCancellation = true;

                // Open receives the worker so its button can request cancellation.
                openW = new Open(worker);
                openW.Show();

                // The check boxes are only built in the completion handler, which runs on the UI
                // thread after this constructor has returned, so extsPanel and includedList are
                // ready by then.
                worker.RunWorkerAsync();



                InitializeComponent();

                includedList.AddRange(
                    new string[]{
                        ".doc",".docx",".odt",".wpd",".wps",".pps",".ppt",".pptx",".xlr",".xls",".xlsx",".png",
                        ".txt",".bmp",".exe",".gif",".jpg",".csproj",".html",".chm",".mp3",".zip"
                    });
            }
            catch (Exception ex)
            {
                // Any construction error is reported only by its stack trace, and the window stays
                // hidden.
                MessageBox.Show(ex.StackTrace);
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The progress window is closed whatever the outcome.
            openW.Close();
            this.Visibility = System.Windows.Visibility.Visible;

            if (e.Cancelled)
            {
                // Cancelling from the progress window ends the application without showing any
                // choices.
                Application.Current.Shutdown();
                return;
            }

            // A failed scan leaves no result (reading Result would rethrow its error), so the list
            // stays empty.
            tResult result = e.Error == null ? e.Result as tResult : null;
            if (result == null)
            {
                return;
            }
            else
            {
                // DoWork stored these same lists in the result, so rebinding keeps the scanned
                // data.
                exts = result.RExts;
                files = result.RFiles;

                // Boxes appear in sorted order and show the extension upper-cased, e.g. ".docx"
                // becomes ".DOCX"; saveBtn_Click and SelectDefault_Click lower it again before
                // comparing.
                foreach (var ext in exts.OrderBy(f=>f.ToString()))
                {
                    var cb = new CheckBox();
                    cb.Content = ext.ToUpper();
                    // Any manual click switches the selection combo to index 3, which
                    // Selected_SelectionChanged treats as doing nothing.
                    cb.Click += new RoutedEventHandler(cb_Click);

                    if (includedList.Contains(ext.ToLower()))
                    {
                        cb.IsChecked = true;
                    }

                    cb.ToolTip = ext.ToUpper();
                    extsPanel.Children.Add(cb);
                }
            }
        }

        /// <summary>
        /// Carries the scanned lists from the worker thread to RunWorkerCompleted through e.Result.
        /// </summary>
        class tResult
        {
            public List<string> RExts;
            public List<ShellObject> RFiles;
        }

        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            initForm();

            // A cancel requested during the scan is reported as Cancelled, so the completion
            // handler shuts the application down.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                e.Result = null;
                return;
            }

            e.Result = new tResult{
                RExts = exts,
                RFiles = files
            };
        }

        /// <summary>
        /// Resolves the path in App.param to a shell item and walks it recursively, filling exts
        /// and files.
        /// </summary>
        private List<string> initForm()
        {

            var root = ShellObject.FromParsingName(App.param);
            GetDirectories(new ShellObject[] { root });

            return exts;
        }

        private void cb_Click(object sender, RoutedEventArgs e)
        {
            this.SelectCB.SelectedIndex = 3;
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Drops unchecked extensions, keeps the matching files, tags each with its folder names,
        /// saves, then exits.
        /// </summary>
        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Cursor = Cursors.Wait;

            List<Tag> hierarchyTags = new List<Tag>();

            List<FileMetaSystemInfo> fileMetaSystemInfo = new List<FileMetaSystemInfo>();

            foreach (var cb in extsPanel.Children)
            {
                // Each child is cast to CheckBox; removing an unchecked extension from exts also
                // excludes its files in the filter below.
                if((cb as CheckBox).IsChecked.GetValueOrDefault()==false )
                {
                    exts.Remove((cb as CheckBox).Content.ToString().ToLowerInvariant());
                }
            }


            // The extension is rebuilt from the text after the last dot, e.g.
            // "C:\Docs\Report.Final.DOCX" gives ".docx".
            var myfiles = files.FindAll(f => exts.Contains("."+f.ParsingName.Split('.').Last().ToLowerInvariant()));

            foreach (var newF in myfiles)
            {
                if(worker.CancellationPending)
                {
                    return;

                }

                // TryGetFile supplies the record for this path; its Tags list is extended below.
                FileMetaSystemInfo fi = Manager.Instance.TryGetFile(newF.ParsingName);

                // Example: parent "C:\Docs\Work\Tax" splits into "C:", "Docs", "Work", "Tax";
                // starting at index 1 skips the drive part, so the file gets the tags Docs, Work
                // and Tax.
                var dirs = newF.Parent.ParsingName.Split('\\');

                for (int z = 1; z < dirs.Count(); ++z)
                {
                    Tag t = new Tag(dirs[z], false);
                    if (!hierarchyTags.Contains(t))
                    {
                        // A name met for the first time in this save is looked up through Manager,
                        // and a new Tag is made only when none is stored.
                        t = Manager.Instance.GetTag(dirs[z]);

                        if (t == null)
                        {
                            t = new Tag(dirs[z], true);
                        }

                        hierarchyTags.Add(t);
                    }
                    else
                    {
                        // Reuses the collected instance, matched case-insensitively, so files
                        // under the same folders share one Tag object.
                        t = hierarchyTags.First(f => f.Name.ToLowerInvariant() == dirs[z].ToLowerInvariant());
                    }

                    // A tag the record already holds is not added twice.
                    if (!fi.Tags.Contains(t))
                        fi.Tags.Add(t);


                }


                fileMetaSystemInfo.Add(fi);

            }

            // Manager is called only when at least one file matched.
            if (fileMetaSystemInfo.Count > 0)
            {
                Manager.Instance.SaveFiles(fileMetaSystemInfo);
            }
            // The application exits after saving, whether or not anything was saved.
            Application.Current.Shutdown();

        }



        /// <summary>
        /// Depth-first walk: non-zip folders are descended into, libraries are expanded into their
        /// members, and file-system folders and other items add themselves or their children to
        /// files and their item types to exts.
        /// </summary>
        private void GetDirectories(ShellObject[] subDirs)
        {
            foreach (ShellObject subDir in subDirs)
            {
                if (worker.CancellationPending)
                {
                    break;
                }

                // Zip archives appear as shell folders; excluding them by item type and by name
                // keeps the walk out of archive contents.
                if (subDir as ShellFolder != null
                    && ((ShellFolder)subDir).Properties.System.ItemType != null
                    && (((ShellFolder)subDir).Properties.System.ItemType.Value != ".zip")
                    && !((ShellFolder)subDir).ParsingName.ToLowerInvariant().EndsWith(".zip")
                     )
                {
                    GetDirectories(((ShellFolder)subDir).ToArray());
                }

                // Library members are copied into an array and walked like any other set of items.
                if (subDir as ShellLibrary != null)
                {
                    List<ShellObject> ll = new List<ShellObject>();
                    foreach (var f in ((ShellLibrary)subDir))
                    {
                        ll.Add(f);
                    }
                    GetDirectories(ll.ToArray());
                }
                else
                {
                    var subSystemFolder = subDir as ShellFileSystemFolder;

                    if (subSystemFolder != null && subSystemFolder.Properties.System.ItemType != null
                        && subSystemFolder.Properties.System.ItemType.Value != null)
                    {
                        // A zip archive is recorded as one file with its own item type rather than
                        // expanded.
                        if (subSystemFolder.ParsingName.ToLowerInvariant().EndsWith(".zip"))
                        {
                            if (!files.Exists(f => f.ParsingName == subSystemFolder.ParsingName)) { files.Add(subSystemFolder); }
                            if (!exts.Contains(subSystemFolder.Properties.System.ItemType.Value.ToLowerInvariant()))
                            { exts.Add(subSystemFolder.Properties.System.ItemType.Value.ToLowerInvariant()); }

                        }
                        else
                        {

                            // Other file-system folders add each direct child, subfolders
                            // included, to files after the recursion above has already walked
                            // them.
                            foreach (var item in subSystemFolder)
                            {
                                // The ParsingName check keeps children that the recursion already
                                // added from being listed twice.
                                if (!files.Exists(f => f.ParsingName == item.ParsingName)) { files.Add(item); }
                                // Items with no type value stay in files but add no extension.
                                if (item.Properties.System.ItemType.Value != null
                                    && !exts.Contains(item.Properties.System.ItemType.Value.ToLowerInvariant()))
                                { exts.Add(item.Properties.System.ItemType.Value.ToLowerInvariant()); }

                            }
                        }
                    }
                    else if (subDir != null && subDir.Properties.System.ItemType != null
                             && subDir.Properties.System.ItemType.Value != null)
                    {

                        // Errors while reading this item's type are swallowed, so one unreadable
                        // item does not stop the scan.
                        try
                        {
                            if (!files.Exists(f => f.ParsingName == subDir.ParsingName)) { files.Add(subDir); }
                            if (!exts.Contains(subDir.Properties.System.ItemType.Value.ToLowerInvariant()))
                            { exts.Add(subDir.Properties.System.ItemType.Value.ToLowerInvariant()); }
                        }
                        catch (Exception)
                        {
                        }

                    }

                }
            }
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox v in extsPanel.Children)
            {
                v.IsChecked = true;
            }
        }

        private void UnselectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox v in extsPanel.Children)
            {
                v.IsChecked = false;
            }
        }

        private void SelectDefault_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox v in extsPanel.Children)
            {
                // Content holds the upper-cased extension, so it is lowered before comparing with
                // the lowercase defaults.
                if (includedList.Contains(((string)v.Content).ToLower()))
                {
                    v.IsChecked = true;
                }
                else
                    v.IsChecked = false;
            }

        }

        private void Selected_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Index 0 ticks all boxes, 1 clears all, 2 restores the defaults, and 3, set by a
            // manual click, leaves them as they are.
            switch ((sender as ComboBox).SelectedIndex)
            {
                case 0:
                    SelectAll_Click(sender, e);
                    break;
                case 1:
                    UnselectAll_Click(sender, e);
                    break;
                case 2:
                    SelectDefault_Click(sender, e);
                    break;
                case 3:
                default:
                    break;
            }

        }
    }

}
