/*
 * Code-behind for a user control; the constructor loads the markup-defined content, and the class
 * declares no other members.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for RefreshBtn.xaml
    /// </summary>
    public partial class RefreshBtn : UserControl
    {
        public RefreshBtn()
        {
            this.InitializeComponent();
        }
    }
}
