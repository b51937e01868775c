/*
 * Code-behind for a user control; the constructor loads the content declared in its XAML, and the
 * class adds no members.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for editqs.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            this.InitializeComponent();
        }
    }
}
