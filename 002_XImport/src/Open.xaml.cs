/*
 * Progress window shown during the scan, whose button asks the shared BackgroundWorker to cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace X_Import
{
    /// <summary>
    /// Interaction logic for Open.xaml
    /// </summary>
    public partial class Open : Window
    {
        private BackgroundWorker _worker;
        public Open(BackgroundWorker worker)
        {
            InitializeComponent();

            _worker = worker;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // This only sets CancellationPending; the scan stops at its next check.
            _worker.CancelAsync();
        }
    }
}
