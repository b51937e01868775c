/*
 * Code-behind for a button-style user control; construction only loads the XAML content, and no
 * handlers or properties are added.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for AlphaOrderBtn.xaml
    /// </summary>
    public partial class AlphaOrderBtn : UserControl
    {
        public AlphaOrderBtn()
        {
            this.InitializeComponent();
        }
    }
}
