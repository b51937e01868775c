using System.Windows;

namespace X_Import
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The folder to import, from the command line.
        /// </summary>
        public static string param = string.Empty;

        /// <summary>
        /// Runs before the start window is built, as its constructor starts the scan.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Arguments are joined with single spaces, so a path with spaces split by the command
            // line comes back as one string.
            param = string.Join(" ", e.Args);
            base.OnStartup(e);
        }
    }
}
