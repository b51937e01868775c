/*
 * Code-behind for a button-style user control that defines nothing beyond a constructor loading
 * its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for RecentBtn.xaml
    /// </summary>
    public partial class RecentBtn : UserControl
    {
        public RecentBtn()
        {
            this.InitializeComponent();
        }
    }
}
