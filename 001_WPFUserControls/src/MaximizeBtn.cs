using System.Windows.Controls;

namespace WPFUserControls
{
    /// <summary>
    /// Maximizes the window (Search binds its Command).
    /// </summary>
    public class MaximizeBtn : Button
    {
        public MaximizeBtn()
        {
            Content = "[ ]";
            ClickMode = ClickMode.Press;
        }
    }
}
