using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using IxtaVan;
using IxtaVan.ViewModels;

namespace PreRequisite.Common
{
    /// <summary>
    /// Helpers of PreRequisites.exe: application path, log file, rights check, messages, process
    /// launch, install command of a slot and reboot.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// File name of the install guide that WarningOS opens. Empty: the button only writes a
        /// trace line.
        /// </summary>
        public static string viewInstallGuideName = string.Empty;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CreateProcess(string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes,
            IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment,
            string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetExitCodeProcess(IntPtr hProcess, out uint lpExitCode);

        /// <summary>
        /// Stores the folder and the name (without extension) of this program in App.
        /// </summary>
        public static void GetApplicationNameAndPath()
        {
            string location = Assembly.GetExecutingAssembly().Location;
            App.ApplicationPath = Path.GetDirectoryName(location);
            App.ApplicationName = Path.GetFileNameWithoutExtension(location);
        }

        /// <summary>
        /// Sends the trace to PreRequisites&lt;timestamp&gt;.log in
        /// %ProgramData%\ElleLix\Install\InstallLogs. Without a writable folder the run goes on
        /// without a log.
        /// </summary>
        public static void CreateLogFile()
        {
            try
            {
                string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    Constants.INSTALLINFODIR1, Constants.INSTALLINFODIR2, Constants.INSTALLLOGS_FOLDER);
                Directory.CreateDirectory(logFolder);
                string logFile = Path.Combine(logFolder, Constants.PREREQUISITES + DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture) + ".log");
                StreamWriter writer = new StreamWriter(logFile, true) { AutoFlush = true };
                Trace.Listeners.Add(new MyListener(writer));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Log file could not be created: " + ex.Message);
            }
        }

        public static bool HasAdministratorPrivileges()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// A silent run only writes the message to the log; otherwise it is shown in the message
        /// box of this program.
        /// </summary>
        public static void ShowMessage(string text, string caption, MessageBoxButton button, MessageBoxImage image, bool silent)
        {
            if (silent)
            {
                Trace.WriteLine(caption + ": " + text, image == MessageBoxImage.Information ? TraceEventType.Information.ToString() : TraceEventType.Error.ToString());
                return;
            }
            PreRequisite.ViewModel.DisplayMessageBox.Show(text, caption, (DisplayMessageBoxButton)button, (DisplayMessageBoxImage)image);
        }

        /// <summary>
        /// Opens a file with the program Windows associates with it.
        /// </summary>
        public static void StartProcess(string path)
        {
            try
            {
                Process.Start(path);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Could not open " + path + ": " + ex.Message, TraceEventType.Error.ToString());
            }
        }

        /// <summary>
        /// Gives the command of install slot 0..5 (InstallCmd1..6). In a silent install the slot's
        /// SilentInstallCmd wins when set. A slot without command but with InstallMsi becomes an
        /// msiexec line with CommandMsi (silent: SilentCommandMsi) as arguments, and assignDotOne
        /// is then false, as the line is no script. Slot 0 falls back to the unnumbered fields
        /// when InstallCmd1 and InstallMsi1 are empty. An empty slot gives true and an empty
        /// command; a slot outside 0..5 gives false.
        /// </summary>
        public static bool GetInstallCommand(CheckPrereqIniFile.PREREQINFO info, ref string installCmd, bool silent, int slot, ref bool assignDotOne)
        {
            string[] cmds = { info.InstallCmd1, info.InstallCmd2, info.InstallCmd3, info.InstallCmd4, info.InstallCmd5, info.InstallCmd6 };
            if (slot < 0 || slot >= cmds.Length)
            {
                return false;
            }
            string[] silentCmds = { info.SilentInstallCmd1, info.SilentInstallCmd2, info.SilentInstallCmd3, info.SilentInstallCmd4, info.SilentInstallCmd5, info.SilentInstallCmd6 };
            string[] msis = { info.InstallMsi1, info.InstallMsi2, info.InstallMsi3, info.InstallMsi4, info.InstallMsi5, info.InstallMsi6 };
            string[] msiArgs = { info.CommandMsi1, info.CommandMsi2, info.CommandMsi3, info.CommandMsi4, info.CommandMsi5, info.CommandMsi6 };
            string[] silentMsiArgs = { info.SilentCommandMsi1, info.SilentCommandMsi2, info.SilentCommandMsi3, info.SilentCommandMsi4, info.SilentCommandMsi5, info.SilentCommandMsi6 };

            string cmd = Pick(silent, silentCmds[slot], cmds[slot]);
            string msi = msis[slot];
            string args = Pick(silent, silentMsiArgs[slot], msiArgs[slot]);
            if (slot == 0 && string.IsNullOrEmpty(cmd) && string.IsNullOrEmpty(msi))
            {
                cmd = Pick(silent, info.SilentInstallCmd, info.InstallCmd);
                msi = info.InstallMsi;
                args = Pick(silent, info.SilentCommandMsi, info.CommandMsi);
            }

            assignDotOne = !string.IsNullOrEmpty(cmd) || string.IsNullOrEmpty(msi);
            installCmd = assignDotOne ? (cmd ?? string.Empty) : string.Format(Constants.MSI_INSTALLER, msi, args);
            return true;
        }

        private static string Pick(bool silent, string silentValue, string value)
        {
            return (silent && !string.IsNullOrEmpty(silentValue)) ? silentValue : value;
        }

        /// <summary>
        /// Asks Windows to restart now (InstallCore's restart). False when the restart could not
        /// be started.
        /// </summary>
        public static bool InitiateReboot()
        {
            try
            {
                CommonUtil.ShutDown(Constants.PREREQUISITES);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Reboot could not be started: " + ex.Message, TraceEventType.Error.ToString());
                return false;
            }
        }
    }
}
