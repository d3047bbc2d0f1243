/*
 * Runs the installer's main program synchronously at startup and exits with the integer it
 * returns.
 */
using System.Windows;
using IxtaVan;

namespace NGFormLoader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            int installreturnValue = 0;
            string[] args = e.Args;
            // Explicit shutdown keeps windows closed during MainProgram from ending the
            // application early.
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            installreturnValue = StartProgram.MainProgram(args);
            System.Windows.Application.Current.Shutdown(installreturnValue);
        }
    }
}
