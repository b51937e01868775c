/*
 * Tooltip user control exposing three bindable string properties, Title, Help and HelpAdv, plus
 * static helpers that read and write one application setting deciding whether the advanced tooltip
 * is visible. The helpers touch only Settings.Default, not any control instance.
 */
using System.Windows;
using System.Windows.Controls;
using WPFUserControls.Properties;

namespace WPFUserControls
{
    /// <summary>
    /// Interaction logic for TooltipControl.xaml
    /// </summary>
    public partial class TooltipControl : UserControl
    {
        public TooltipControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata, so the default value is null and no change callback runs;
        /// the wrapper property only forwards to GetValue and SetValue.
        /// </summary>
        public static DependencyProperty HelpAdvProperty = DependencyProperty.Register(
            "HelpAdv", typeof(string), typeof(TooltipControl));

        public string HelpAdv {
            get { return (string)GetValue(HelpAdvProperty); }
            set { SetValue(HelpAdvProperty, value); }
        }

        public static DependencyProperty HelpProperty = DependencyProperty.Register(
            "Help", typeof(string), typeof(TooltipControl));

        public string Help {
            get { return (string)GetValue(HelpProperty); }
            set { SetValue(HelpProperty, value); }
        }

        public static DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(TooltipControl));

        public string Title {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Stores the value and calls Save right away, so the choice is written to the user
        /// settings store on each call.
        /// </summary>
        public static void SetVisibility(Visibility visibility)
        {
            Settings.Default.ShowAdvToolTip = visibility;
            Settings.Default.Save();
        }

        /// <summary>
        /// Only Visible counts as shown; Hidden and Collapsed both make this return false.
        /// </summary>
        public static bool IsAdvToolTipVisible()
        {
            return Settings.Default.ShowAdvToolTip == Visibility.Visible;
        }
    }
}
