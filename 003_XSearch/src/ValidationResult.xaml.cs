/*
 * Result window for licence activation, used in two ways. Callers such as ToolsForm choose one of
 * four messages through the Open methods; each hides the other three panels and shows the window
 * modelessly. The window also has its own serial box, validated as in ToolsForm. A 36-character
 * entry goes to AppAccess.Activate on a BackgroundWorker, and the completion handler stores an
 * accepted serial through DataAccess and switches the visible panel in place.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using XTagger.DAL;

namespace X_Search
{
    /// <summary>
    /// Interaction logic for ValidationResult.xaml
    /// </summary>
    public partial class ValidationResult
    {
        /// <summary>
        /// Same outcome codes as ToolsForm's private enum; Timeout stands for any exception thrown
        /// by the activation call.
        /// </summary>
        private enum WebReturnValue { Valid, Invalid, Timeout };
        private readonly BackgroundWorker _validationWorker = new BackgroundWorker();

        public ValidationResult()
        {
            InitializeComponent();
            _validationWorker.DoWork += ValidationWorker;
            _validationWorker.RunWorkerCompleted += ValidationWorkerComplete;
        }

        /// <summary>
        /// Show rather than ShowDialog, so the call returns at once and the owner window stays
        /// usable.
        /// </summary>
        public void OpenValid()
        {
            Error.Visibility = Visibility.Collapsed;
            InValid.Visibility = Visibility.Collapsed;
            TutorialEnded.Visibility = Visibility.Collapsed;
            Valid.Visibility = Visibility.Visible;
            Show();
        }
        public void OpenError()
        {
            Valid.Visibility = Visibility.Collapsed;
            InValid.Visibility = Visibility.Collapsed;
            TutorialEnded.Visibility = Visibility.Collapsed;
            Error.Visibility = Visibility.Visible;
            Show();
        }
        public void OpenInvalid()
        {
            Valid.Visibility = Visibility.Collapsed;
            Error.Visibility = Visibility.Collapsed;
            TutorialEnded.Visibility = Visibility.Collapsed;
            InValid.Visibility = Visibility.Visible;
            Show();
        }
        public void OpenTrialEnded()
        {
            Valid.Visibility = Visibility.Collapsed;
            Error.Visibility = Visibility.Collapsed;
            InValid.Visibility = Visibility.Collapsed;
            TutorialEnded.Visibility = Visibility.Visible;
            Show();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var url = ((Hyperlink)sender).NavigateUri.ToString();
            Process.Start(new ProcessStartInfo(url));
            e.Handled = true;
        }

        private void validate_Click(object sender, RoutedEventArgs e)
        {
            if (this.serialTB.Text == null || this.serialTB.Text.Count() != 36)
                return;
            var result = new ValidationResult();
            result.Owner = this;
            ProgStack.Visibility = Visibility.Visible;
            // The serial is passed as the argument, so the worker thread never reads the TextBox.
            _validationWorker.RunWorkerAsync(this.serialTB.Text);
        }
        private void ValidationWorker(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = AppAccess.Activate((String) e.Argument) ? WebReturnValue.Valid : WebReturnValue.Invalid;
            }
            catch (Exception)
            {
                e.Result = WebReturnValue.Timeout;
            }
        }
        /// <summary>
        /// Unlike ToolsForm, outcomes are shown by toggling panels in this same window; the
        /// TutorialEnded panel is left as it was.
        /// </summary>
        private void ValidationWorkerComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            switch ((WebReturnValue) e.Result)
            {
                case WebReturnValue.Valid:
                    if (DataAccess.Instance.InsertSerial(this.serialTB.Text))
                    {
                        // Disabling the box and the validate button keeps the stored serial from
                        // being submitted again; focus moves to the close button.
                        this.Error.Visibility = this.InValid.Visibility = Visibility.Collapsed;
                        this.Valid.Visibility = Visibility.Visible;
                        this.serialTB.IsEnabled = this.validate.IsEnabled = false;
                        this.CloseBtn.Focus();
                    }
                    else
                    {
                        // The insert failed even though Activate returned true, so the error panel
                        // shows and the serial stays in the box.
                        this.InValid.Visibility = Visibility.Collapsed;
                        this.Error.Visibility = Visibility.Visible;
                    }
                    break;
                case WebReturnValue.Invalid:
                    this.Error.Visibility = Visibility.Collapsed;
                    this.InValid.Visibility = Visibility.Visible;
                    // Cleared so the next attempt starts empty; focusing the box clears it as
                    // well.
                    this.serialTB.Text = String.Empty;
                    break;
                case WebReturnValue.Timeout:
                    this.InValid.Visibility = Visibility.Collapsed;
                    this.Error.Visibility = Visibility.Visible;
                    break;
            }
            // Hides the progress panel after every outcome.
            ProgStack.Visibility = Visibility.Collapsed;
        }

        private void serialTB_GotFocus(object sender, RoutedEventArgs e)
        {
            // Wipes the text on every focus, including after an invalid attempt.
            this.serialTB.Text = "";
        }

        private void serialTB_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.validate_Click(sender, e);
            }
        }

    }
}
