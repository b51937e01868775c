/*
 * Code-behind for a small user control whose constructor just loads its XAML-defined content, with
 * no further code here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for AddSmall.xaml
    /// </summary>
    public partial class AddSmall : UserControl
    {
        public AddSmall()
        {
            this.InitializeComponent();
        }
    }
}
