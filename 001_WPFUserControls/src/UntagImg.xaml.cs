/*
 * Code-behind for a user control whose only code is a constructor that loads the visual content
 * declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for UntagImg.xaml
    /// </summary>
    public partial class UntagImg : UserControl
    {
        public UntagImg()
        {
            this.InitializeComponent();
        }
    }
}
