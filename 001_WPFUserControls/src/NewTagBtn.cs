using System.Windows.Controls;

namespace WPFUserControls
{
    /// <summary>
    /// Creates the tag typed in the search box.
    /// </summary>
    public class NewTagBtn : Button
    {
        public NewTagBtn()
        {
            Content = "+";
        }
    }
}
