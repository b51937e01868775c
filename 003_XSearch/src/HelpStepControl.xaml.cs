/*
 * A WPF user control for one help step, whose Label property keeps a title string and shows it in
 * the TitleLabel element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace X_Search
{
    /// <summary>
    /// Interaction logic for HelpStepControl.xaml
    /// </summary>
    public partial class HelpStepControl : UserControl
    {
        string _title;

        public HelpStepControl()
        {
            InitializeComponent();
        }
        public string Label
        {
            // The setter updates the field and the on-screen label together; the getter reads only
            // the field, so it returns null until Label is set.
            set { this._title = value; this.TitleLabel.Content = this._title; }
            get { return _title; }
        }
    }
}
