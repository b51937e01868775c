/*
 * Tools window for importing a folder, entering a licence serial and toggling tooltip options. A
 * folder dropped from the shell is resolved through Manager and handed to an external X-Import
 * process; the import button opens an ImportDrop dialog instead. A 36-character serial is checked
 * by AppAccess.Activate on a BackgroundWorker. The worker's completion handler stores an accepted
 * serial through DataAccess and opens a ValidationResult window with the outcome. Tooltip
 * checkboxes write to the application settings or to TooltipControl, and CloseButtonClick saves
 * the settings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFUserControls;
using Microsoft.WindowsAPICodePack.Shell;
using X_Tagger.BL;
using XTagger.DAL;
using System.Runtime.InteropServices.ComTypes;

namespace X_Search
{
    public partial class ToolsForm
    {
        /// <summary>
        /// The worker is reused for every validation; RunWorkerAsync throws
        /// InvalidOperationException if it is called while a previous run is still busy.
        /// </summary>
        private BackgroundWorker _validationWorker = new BackgroundWorker();

        /// <summary>
        /// Carries the outcome from the worker thread to the completion handler through e.Result;
        /// Timeout stands for any exception from the activation call, not only a timeout.
        /// </summary>
        private enum WebReturnValue { Valid, Invalid, Timeout };

        public ToolsForm()
        {
            InitializeComponent();
            serialTB.Text = DataAccess.Instance.GetSerial();
            // A non-empty stored serial puts the form in the same locked state that
            // ValidationWorkerComplete sets after a successful insert.
            if (serialTB.Text != string.Empty)
            {
                SerialBox.IsEnabled = false;
                EnterSerialBtn.Content = "Licence";
            }
            // DoWork runs on a thread-pool thread and RunWorkerCompleted runs back on the UI
            // thread, which is why only the completion handler touches controls.
            _validationWorker.DoWork += ValidationWorker;
            _validationWorker.RunWorkerCompleted += ValidationWorkerComplete;
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            X_Search.Properties.Settings.Default.Save();
            this.Close();
        }

        private void importFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ImportDrop() { Owner = Application.Current.MainWindow };
            dialog.ShowDialog();
        }
        
        private void importFolder_Drop(object sender, DragEventArgs e)
        {
            // The drop stays unhandled unless a folder is actually launched, so other handlers
            // still see rejected drops.
            e.Handled = false;
            var formatList = e.Data.GetFormats();
            foreach (var format in formatList)
            {
                // Only the shell's item-ID-list format is read; the loop stops at the first match,
                // and a drop without that format does nothing.
                if (format == "Shell IDList Array")
                {
                    ShellObjectCollection items
                        = ShellObjectCollection.FromDataObject((System.Runtime.InteropServices.ComTypes.IDataObject)e.Data);
                    if (items.Count > 1)
                    {
                        MessageBox.Show("Import 1 folder at a time");
                    }
                    else if (items[0] is ShellLibrary)
                    {
                        MessageBox.Show("Drop a single folder to import it"); 
                    }
                    else
                    {
                        // Only a DirectoryMeta result is accepted; a file or a null result from
                        // TryGetFile gets the same message.
                        var dirMeta = Manager.Instance.TryGetFile(items[0]) as DirectoryMeta;
                        if (dirMeta == null)
                        {
                            MessageBox.Show("Drop a single folder to import it");
                        }
                        else
                        {
                            // Disposing the Process object right after Start releases only the
                            // handle; the started X-Import keeps running.
                            e.Handled = true;
                            // X-Import is started by name, so it has to be findable from the
                            // working directory or PATH. The path is quoted, so that a path with
                            // spaces stays one argument.
                            using (var import = new Process
                            {
                                StartInfo =
                                    {
                                        FileName = "X-Import", 
                                        Arguments = "\"" + dirMeta.FullPath + "\""
                                    }
                            }) import.Start();
                        }
                    }
                    break;
                }
            }
        }
        private void importFolder_DragEnter(object sender, DragEventArgs e)
        {
            // Shows the no-drop effect when the data carries no shell items, or when the event's
            // source is the handling element itself rather than a child.
            if (!e.Data.GetDataPresent("Shell IDList Array") || sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void EnterSerialClick(object sender, RoutedEventArgs e)
        {
            if (SerialBox.Visibility == Visibility.Visible)
            {
                SerialBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                SerialBox.Visibility = Visibility.Visible;
            }
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Exactly 36 characters are required; any other length is ignored without a message.
            // Count() counts the string's characters, the same as Length.
            if (this.serialTB.Text == null || this.serialTB.Text.Count() != 36)
                return;
            ProgStack.Visibility = Visibility.Visible;
            // The text goes in as the worker argument, so the worker never reads the TextBox from
            // its own thread.
            _validationWorker.RunWorkerAsync(this.serialTB.Text);
        }
        private void ValidationWorker(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = AppAccess.Activate((String)e.Argument)?WebReturnValue.Valid:WebReturnValue.Invalid;
            }
            catch (Exception)
            {
                e.Result = WebReturnValue.Timeout;
            }
        }
        private void ValidationWorkerComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            var result = new ValidationResult() { Owner = this };
            switch ((WebReturnValue) e.Result)
            {
                case WebReturnValue.Invalid:
                    result.OpenInvalid();
                    this.serialTB.Text = String.Empty;
                    break;
                case WebReturnValue.Valid:
                    this.SerialBox.Visibility = Visibility.Collapsed;
                    // The serial is read back from the box, not from the worker argument. A failed
                    // insert is reported as an error even though Activate returned true.
                    if (DataAccess.Instance.InsertSerial(this.serialTB.Text))
                    {
                        this.SerialBox.IsEnabled = false;
                        EnterSerialBtn.Content = "Licence";
                        result.OpenValid();
                    }
                    else
                    {
                        result.OpenError();
                    }
                    break;
                case WebReturnValue.Timeout:
                    result.OpenError();
                    break;
            }
            // Runs after every outcome and hides the progress panel that Save_Click showed.
            ProgStack.Visibility = Visibility.Collapsed;
        }


        private void serialTB_GotFocus(object sender, RoutedEventArgs e)
        {
            // Every focus wipes the box, so a partly typed serial is lost when focus comes back.
            this.serialTB.Text = "";
        }

        private void serialTB_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Enter goes through the same length check and validation as the save button.
                this.Save_Click(sender, e);
            }
        }

        private void ConfigurationBtn_Click(object sender, RoutedEventArgs e)
        {
            // Refreshed from TooltipControl each time the panel toggles; if the value changes,
            // setting IsChecked fires the Checked or Unchecked handler.
            ShowAdvcToolTipCB.IsChecked = TooltipControl.IsAdvToolTipVisible();
            configOptions.Visibility = configOptions.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowToolTipCB_Checked(object sender, RoutedEventArgs e)
        {
            // Only the in-memory setting changes here; CloseButtonClick saves it.
            X_Search.Properties.Settings.Default.ShowToolTip = true;
        }

        private void ShowAdvcToolTipCB_Checked(object sender, RoutedEventArgs e)
        {
            TooltipControl.SetVisibility(Visibility.Visible);
        }

        private void ShowToolTipCB_Unchecked(object sender, RoutedEventArgs e)
        {
            X_Search.Properties.Settings.Default.ShowToolTip = false;
        }

        private void ShowAdvToolTipCB_Unchecked(object sender, RoutedEventArgs e)
        {
            TooltipControl.SetVisibility(Visibility.Collapsed);
        }

    }
}
