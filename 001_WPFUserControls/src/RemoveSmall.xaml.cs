/*
 * Code-behind for a small user control whose single constructor loads its XAML content and adds no
 * state or handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for RemoveSmall.xaml
    /// </summary>
    public partial class RemoveSmall : UserControl
    {
        public RemoveSmall()
        {
            this.InitializeComponent();
        }
    }
}
