/*
 * A button showing X that fires its click when pressed, not on release.
 */
using System.Windows.Controls;

namespace WPFUserControls
{
    /// <summary>
    /// Closes the window.
    /// </summary>
    public class CloseBtn : Button
    {
        public CloseBtn()
        {
            Content = "X";
            ClickMode = ClickMode.Press;
        }
    }
}
