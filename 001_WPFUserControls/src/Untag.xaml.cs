/*
 * Code-behind for a user control; the constructor just loads its XAML-defined content and declares
 * nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for Untag.xaml
    /// </summary>
    public partial class Untag : UserControl
    {
        public Untag()
        {
            this.InitializeComponent();
        }
    }
}
