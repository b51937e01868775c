/*
 * Code-behind for a user control; its only code is the constructor, which loads the visual tree
 * declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for ChangeLogoBtn.xaml
    /// </summary>
    public partial class ChangeLogoBtn : UserControl
    {
        public ChangeLogoBtn()
        {
            this.InitializeComponent();
        }
    }
}
