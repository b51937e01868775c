/*
 * Code-behind for a button-style user control; the constructor only calls InitializeComponent to
 * build the content declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for ResetBtn.xaml
    /// </summary>
    public partial class ResetBtn : UserControl
    {
        public ResetBtn()
        {
            this.InitializeComponent();
        }
    }
}
