/*
 * Code-behind for a small about window. The constructor shows the running application's assembly
 * version. The buttons close the window, pass help on to the owning Search window, start the
 * online tutorial, or open a clicked hyperlink with the shell's default handler.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Forms;
using XTagger.DAL;
using X_Tagger.BL;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.WindowsAPICodePack.Shell;
using System.Diagnostics;


namespace X_Search
{
    /// <summary>
    /// Interaction logic for AboutForm.xaml
    /// </summary>
    public partial class AboutForm
    {

        public AboutForm()
        {
            this.InitializeComponent();
            VersionNb.Text = "Version " + System.Windows.Application.ResourceAssembly.GetName().Version;
        }

        private void Button_Click(object sender, RoutedEventArgs routedEvent)
        {
            Close();
        }

        private void HelpBtn_Click(object sender, RoutedEventArgs routedEvent)
        {
            // Owner is a Search only when that window opened this one; otherwise help is skipped,
            // but the window still closes.
            var search = Owner as Search;
            if (search != null)
            {
                search.OpenHelpForm();
            }
            Close();
        }
        private void HelpOnlineBtn_Click(object sender, RoutedEventArgs routedEvent)
        {
            AppAccess.OpenTutorial();
        }
        private void site_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var url = ((Hyperlink)sender).NavigateUri.ToString();
            Process.Start(new ProcessStartInfo(url));
            e.Handled = true;
        }

    }
}
