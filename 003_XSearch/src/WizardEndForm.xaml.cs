/*
 * The final wizard dialog: it hides the first-run info once the first run is over; Button_Click
 * closes with true, while the other two buttons clear and save the FirstRun flag and close with
 * false, the import button also opening an ImportDrop window.
 */
using System.Windows;

namespace X_Search
{
    /// <summary>
    /// Interaction logic for WizardEndForm.xaml
    /// </summary>
    public partial class WizardEndForm : Window
    {
        public WizardEndForm()
        {
            InitializeComponent();

            if (!X_Search.Properties.Settings.Default.FirstRun)
            {
                FirstRunInfo.Visibility = Visibility.Collapsed;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (X_Search.Properties.Settings.Default.FirstRun)
            {
                X_Search.Properties.Settings.Default.FirstRun = false;
                X_Search.Properties.Settings.Default.Save();
            }

            DialogResult = false;
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            if (X_Search.Properties.Settings.Default.FirstRun)
            {
                X_Search.Properties.Settings.Default.FirstRun = false;
                X_Search.Properties.Settings.Default.Save();
            }

            // Owned by the main window rather than this dialog and shown modelessly, so it stays
            // open after this dialog closes.
            Window importDrop = new ImportDrop() { Owner = Application.Current.MainWindow };
            importDrop.Show();

            DialogResult = false;
        }
    }
}
