/*
 * Code-behind for a user control that has no members besides a constructor loading the content
 * declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for ToolsBtn.xaml
    /// </summary>
    public partial class ToolsBtn : UserControl
    {
        public ToolsBtn()
        {
            this.InitializeComponent();
        }
    }
}
