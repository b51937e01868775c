/*
 * The application class: it sends unhandled exceptions to an ErrorForm dialog, joins the
 * command-line arguments into the static Param, and hides or shows help on the Search main window.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms.Integration;
using X_Search;
using System.Security.Principal;

namespace XSearch
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private bool deactivated = false;

        public static string Param = string.Empty;

        public App()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(DomainHandler);
            this.Dispatcher.UnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            // The Activated event runs Application_Deactivated, so activation hides the help.
            this.Activated += new EventHandler(Application_Deactivated);
        }

        /// <summary>
        /// Covers exceptions from any thread; unlike the dispatcher handler it cannot mark them
        /// handled.
        /// </summary>
        static void DomainHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            ErrorForm error = new ErrorForm(e);
            error.ShowDialog();
        }

        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            ErrorForm error = new ErrorForm(e.Exception);
            error.ShowDialog();

            // Marking it handled keeps the application running after the dialog is closed.
            e.Handled = true;
        }

        /// <summary>
        /// Raises the System.Windows.Application.Startup event.
        /// </summary>
        /// <param name="e">A System.Windows.StartupEventArgs that contains the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Any())
            {
                foreach (string s in e.Args)
                {
                    // Arguments are joined with single spaces, so "a" and "b c" become "a b c" and
                    // the original argument boundaries are lost.
                    Param += s + " ";
                }

                // Trim removes the trailing space left by the loop.
                Param = Param.Trim();
            }

            base.OnStartup(e);
        }

        /// <summary>
        /// Looked up once by reflection; GetField returns null if WindowsFormsHost has no such
        /// private field.
        /// </summary>
        public static readonly FieldInfo FIELD_FOCUSED_CHILD = typeof(WindowsFormsHost)
            .GetField("_focusedChild", BindingFlags.NonPublic | BindingFlags.Instance);

        private void Application_Deactivated(object sender, EventArgs e)
        {
            try
            {
                // If MainWindow is null or not a Search, the cast or call throws and the catch
                // ignores it.
                Search searchWindow = (Search)MainWindow;
                searchWindow.HideHelp();
            }
            catch (Exception)
            {
            }
        }

        private void Application_Activated(object sender, EventArgs e)
        {
            try
            {
                Search searchWindow = (Search)MainWindow;
                searchWindow.ShowHelp();
            }
            catch (Exception)
            {
            }
        }
    }
}
