/*
 * Code-behind for a user control; the constructor only loads the content declared in its XAML
 * markup and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for AboutUsBtn.xaml
    /// </summary>
    public partial class AboutUsBtn : UserControl
    {
        public AboutUsBtn()
        {
            this.InitializeComponent();
        }
    }
}
