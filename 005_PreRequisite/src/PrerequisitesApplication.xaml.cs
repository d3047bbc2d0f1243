/*
 * Hands WPF startup to Program.main and ends the application with the integer it returns as the
 * process exit code. The two static properties are plain get/set holders for the application path
 * and name.
 */
using System.Windows;
using PreRequisite.Common;
using PreRequisite.View;

namespace PreRequisite
{
    public partial class App : Application
    {
        private static string m_sApplicationPath = null;
        private static string m_sApplicationName = null;
        public static string ApplicationPath
        {
            get
            {
                return m_sApplicationPath;
            }
            set
            {
                m_sApplicationPath = value;
            }
        }
        public static string ApplicationName
        {
            get
            {
                return m_sApplicationName;
            }
            set
            {
                m_sApplicationName = value;
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string[] args = e.Args;
            // Explicit shutdown keeps the application alive while main opens and closes its own
            // windows; otherwise closing the first window could end the application before main
            // returns.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            var returnvalue = Program.main(args);
            // Whatever main returned, 0 or 1 in the paths shown, becomes the exit code.
            Application.Current.Shutdown(returnvalue);
        }

    }
}
