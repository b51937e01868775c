/*
 * Code-behind for a button-style user control; its constructor loads the XAML-declared content,
 * and the class adds no state or event handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for RevAlphaOrderBtn.xaml
    /// </summary>
    public partial class RevAlphaOrderBtn : UserControl
    {
        public RevAlphaOrderBtn()
        {
            this.InitializeComponent();
        }
    }
}
