/*
 * Code-behind of a small dialog that puts keyboard focus in nameValue when it is created and
 * closes from either of two buttons.
 */
#region Using Directives

using System.Windows.Forms;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using X_Tagger.BL;
using System.Windows.Threading;
using System.Security.AccessControl;

#endregion

namespace X_Search
{
    /// <summary>
    /// Interaction logic for QuickSearchForm.xaml
    /// </summary>
    public partial class QuickSearchForm
    {
        public QuickSearchForm()
        {
            InitializeComponent();
            nameValue.Focus();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Emptying nameValue first means its text reads as empty after this close, whereas
            // closing through button2 keeps what was typed.
            this.nameValue.Text = "";
            this.Close();
        }
        
      
    }


}
