/*
 * Code-behind for a button-style user control; the constructor loads the XAML content, and no
 * other logic is defined here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for UsageOrderBtn.xaml
    /// </summary>
    public partial class UsageOrderBtn : UserControl
    {
        public UsageOrderBtn()
        {
            this.InitializeComponent();
        }
    }
}
