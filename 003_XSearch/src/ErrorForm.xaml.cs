/*
 * Window that reports an exception and the chain of inner exceptions below it, collecting each
 * message and stack trace as text. It offers two exits. One shuts the whole application down. The
 * other sends every exception in the chain through AppAccess.SendError, under a wait cursor, then
 * closes the window.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Runtime.CompilerServices;

namespace X_Search
{
    /// <summary>
    /// Interaction logic for ErrorForm.xaml
    /// </summary>
    public partial class ErrorForm : Window
    {
        private StringBuilder errors = new StringBuilder();
        Exception e;

        public ErrorForm(String errorLabel, String stack)
        {

        }

        public ErrorForm(Exception e)
        {
            this.e = e;
            InitializeComponent();
            this.AddError(e);
        }

        private void button1_Click(object sender, RoutedEventArgs routedEvent)
        {
            Application.Current.Shutdown();
            Close();
        }
        
        private void SendInfo_Click(object sender, RoutedEventArgs routedEvent)
        {
            // SendError runs on the UI thread, so the wait cursor stays until every report call
            // has returned.
            Cursor = Cursors.Wait;
            SendError(e);
            Cursor = Cursors.Arrow;
            Close();
        }

        /// <summary>
        /// Recurses down the InnerException chain, outermost first. Each level adds its message
        /// line, its stack trace and a line break, so a two-level chain gives message, trace,
        /// message, trace.
        /// </summary>
        private void AddError(Exception exception)
        {
            errors.AppendLine(exception.Message);
            errors.Append(exception.StackTrace);
            errors.AppendLine();
            if (exception.InnerException != null)
            {
                this.AddError(exception.InnerException);
            }
        }
        /// <summary>
        /// Sends one report per exception, outer first, so a chain of three exceptions makes three
        /// AppAccess calls.
        /// </summary>
        private void SendError(Exception exception)
        {
            AppAccess.SendError(exception.Message, exception.StackTrace);
            if (exception.InnerException != null)
            {
                this.SendError(exception.InnerException);
            }
        }
    }
}
