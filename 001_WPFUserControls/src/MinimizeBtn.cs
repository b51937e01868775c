using System.Windows.Controls;

namespace WPFUserControls
{
    /// <summary>
    /// Minimizes the window (Search binds its Command).
    /// </summary>
    public class MinimizeBtn : Button
    {
        public MinimizeBtn()
        {
            Content = "_";
            ClickMode = ClickMode.Press;
        }
    }
}
