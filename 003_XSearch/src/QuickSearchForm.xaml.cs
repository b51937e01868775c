#region Using Directives

using X_Tagger.BL.Enums;
using X_Search.Model.BO;
using System.Windows.Forms;
using X_Tagger.Utilities;
using X_Search.Dialogs;
using System.Windows.Controls.Primitives;
using System.Windows;
using X_Search.Util;
using X_Tagger.BL.Interfaces;
using X_Tagger.BL.BO;
using X_Tagger.Utilities.Helpers;
using X_Tagger.BL.Actions;
using System.Windows.Controls;
using X_Tagger.DAL;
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
            this.nameValue.Text = "";
            this.Close();
        }
        
      
    }


}
