/*
 * A window that accepts one folder dragged from the shell and passes its path to an external
 * X-Import program. Window_DragEnter decides the drag cursor: Copy only for a single ShellFolder,
 * None otherwise. importFolder_Drop repeats the checks, shows a message when they fail, then turns
 * the dropped item into a DirectoryMeta through Manager.Instance.TryGetFile and starts the process
 * with that path in quotes. The button closes the window.
 */
using System;
using System.Diagnostics;

using System.Windows;
using System.Windows.Controls;

using Microsoft.WindowsAPICodePack.Shell;
using XTagger.DAL;

namespace X_Search
{
    /// <summary>
    /// Interaction logic for ImportDrop.xaml
    /// </summary>
    public partial class ImportDrop : Window
    {
        public ImportDrop()
        {
            InitializeComponent();
        }

        private void importFolder_Drop(object sender, DragEventArgs e)
        {
            // The event stays unhandled unless a directory is resolved, so it keeps routing after
            // any failed check.
            e.Handled = false; //do not release this event

            string[] format = e.Data.GetFormats();

            // Only the "Shell IDList Array" format is handled, and each failure message ends the
            // loop with break.
            foreach (string s in format)
            {
                if (s == "Shell IDList Array")
                {
                    ShellObjectCollection shcol = ShellObjectCollection.FromDataObject((System.Runtime.InteropServices.ComTypes.IDataObject)e.Data);
                    if (shcol.Count > 1)
                    {
                        MessageBox.Show("Import 1 folder at a time");
                        break;
                    }
                    //none are true, not file library and not the root desktop
                    if (shcol[0] is ShellLibrary 
                        || shcol[0] is ShellNonFileSystemFolder
                        || shcol[0] is ShellNonFileSystemItem)
                     {
                        MessageBox.Show("Drop a single folder to import it");
                        break;
                    }
                    //don't want to drop file to import, only directory
                    DirectoryMeta directoryMeta = Manager.Instance.TryGetFile(shcol[0]) as DirectoryMeta;
                    if (directoryMeta ==null)
                    {
                        MessageBox.Show("Drop a single folder to import it");
                        break;
                    }
                    //but if return is true, then indicate we are releasing this event
                    e.Handled = true;
                    
                    //get the full path or aqbsolute one
                    string path = directoryMeta.FullPath ?? string.Empty;
                    // Under Windows argument parsing, a backslash before the closing quote would
                    // escape it, so a path such as C:\ is passed as "C:\\".
                    if (path.EndsWith("\\"))
                        path += "\\";
                    // Dispose only releases the process object; the started program keeps running
                    // without being awaited.
                    Process import = new Process();
                    import.StartInfo.FileName = "X-Import";
                    import.StartInfo.Arguments = "\"" + path + "\"";
                    import.Start();
                    import.Dispose();

                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_DragEnter(object sender, DragEventArgs e)
        {
            // Only drags that carry shell items and are raised on the window itself are inspected.
            if (e.Data.GetDataPresent("Shell IDList Array") && sender == e.Source)
            {
                e.Handled = true;
                ShellObjectCollection shcol = ShellObjectCollection.FromDataObject((System.Runtime.InteropServices.ComTypes.IDataObject)e.Data);
                if (shcol.Count > 1)
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }
                if (shcol[0] is ShellFolder == false)
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                // Any other drag shows the no-drop cursor.
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }
    }
}
