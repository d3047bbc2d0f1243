/*
 * Opens or removes Windows Firewall rules for the logger, depending on whether the installer is
 * installing, upgrading or uninstalling. ObjectCall reads the silent flag from the property table
 * and shows a wait dialog in interactive runs. It then creates the firewall policy object that
 * every rule helper uses, and reads the logger's port and install folder from one registry key.
 * Install and upgrade add a TCP port rule and an allow rule for the logger executable. Uninstall
 * removes both by name unless the logger service is still registered. Errors are traced and every
 * path returns true, so firewall trouble never stops the installer.
 */
using NetFwTypeLib;
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using IxtaVan;
using IxtaVan.NextGen;

namespace LoggerConfiguration
{
    public class ConfigureLoggerFirewall
    {

        Hashtable props = null;
        /// <summary>
        /// Port used when the registry key has no gRPCPort value.
        /// </summary>
        string defaultport = "57727";
        /// <summary>
        /// Created in ObjectCall before any helper runs. OpenPort, RemovePort, GrantAuthorization
        /// and RemoveAuthorization all act on it, so they cannot be called before that point.
        /// </summary>
        INetFwPolicy2 firewallPolicy;
        /// <summary>
        /// Hides the wait dialog; set only in interactive runs.
        /// </summary>
        Action hideWaitDialog = null;
        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE that holds both the port value and the install folder.
        /// </summary>
        string LOGGERREGKEY = @"SOFTWARE\ElleLix\Framework\Logger";
        string GRPCPORT = "gRPCPort";
        string LOGGERPATH = "InstallPath";
        string LOGGEREXE = "aaLogger.exe";
        bool silentInstall = false;

        public ConfigureLoggerFirewall(Hashtable properties)
        {
            props = properties;

        }
        /// <summary>
        /// Object Call
        /// </summary>
        public bool? ObjectCall()
        {
            if (props != null)
            {
                try
                {
                    if (props.ContainsKey(StateConstants.SILENTINSTALL))
                    {
                        silentInstall = (bool)props[StateConstants.SILENTINSTALL];
                    }

                    // The wait dialog exists only in interactive runs; the later hide sits behind
                    // the same silentInstall check.
                    if (!silentInstall)
                    {
                        hideWaitDialog = ShowWaitDialog();
                    }

                    try
                    {
                        // If the firewall policy cannot be created, the method returns true at
                        // once, so no rule is touched and the installer carries on.
                        firewallPolicy = new NetFwPolicy2();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Exception occured in creating instance for firewall manager - " + ex.Message.ToString(), TraceEventType.Error.ToString());
                        return true;
                    }

                    // Read in every mode, though only the install and upgrade branch uses the
                    // path.
                    var LoggerInstallPath = ReadLoggerInstallFromRegistry();

                    if (Helper.DoingUnInstall(props))
                    {
                        // While a service named aaLogger is still present, both rules are kept for
                        // it. Only when no such service exists are the port rule and the app rule
                        // deleted by their names.
                        if (!isServiceExist("aaLogger"))
                        {
                            RemovePort("LoggerPort");
                            // GrantAuthorization names the allow rule after LOGGEREXE, so removing
                            // by that same name deletes it.
                            RemoveAuthorization(LOGGEREXE);
                        }
                        else
                            Trace.WriteLine("LoggerPort is not removed. Because it is required for ElleLix Logger Service.");
                    }
                    else if (Helper.DoingInstall(props) || Helper.DoingUpgrade(props))
                    {
                        var loggerPort = ReadLoggerPortFromRegistry();
                        uint portnumber = 0;
                        // Example: a registry value of "57727" parses to 57727 and opens that
                        // port. A value of "0", a negative number or non-numeric text fails this
                        // test, and only a trace is written.
                        if (uint.TryParse(loggerPort, out portnumber) && portnumber > 0)
                        {
                            OpenPort((int)portnumber, "LoggerPort");
                        }
                        else
                        {
                            Trace.WriteLine("Invalid Value given for port number", TraceEventType.Error.ToString());
                        }
                        if (!string.IsNullOrEmpty(LoggerInstallPath))
                        {
                            // The allow rule is added only when aaLogger.exe exists in the folder
                            // read from the registry.
                            LoggerInstallPath = System.IO.Path.Combine(LoggerInstallPath, LOGGEREXE);

                            if (System.IO.File.Exists(LoggerInstallPath))
                            {
                                GrantAuthorization(LoggerInstallPath, LOGGEREXE);
                            }
                            else
                            {
                                Trace.WriteLine("File " + LoggerInstallPath + " doesn't exists. So, not added to Firewall", TraceEventType.Warning.ToString());
                            }
                        }
                        else
                        {
                            Trace.WriteLine("Install path retreived from logger registry path is empty", TraceEventType.Warning.ToString());
                        }
                    }

                    // Hides the dialog shown above. The same silentInstall test guarantees that
                    // hideWaitDialog was set.
                    if (!silentInstall)
                        hideWaitDialog();

                }
                catch (Exception ex)
                {
                    // Exceptions from the registry reads, the service lookup or a rule removal
                    // land here and are traced. The method still returns true.
                    Trace.WriteLine("Exception occured in objectcall() - " + ex.Message, TraceEventType.Error.ToString());
                }
            }
            else
            {
                Trace.WriteLine("Hash table provided is empty", TraceEventType.Error.ToString());
            }

            return true;
        }

        /// <summary>
        /// Shows the wait dialog and returns the call that hides it. The WPF dialog is touched only
        /// here, so the firewall work above also runs where WPF cannot load.
        /// </summary>
        Action ShowWaitDialog()
        {
            GenericWaitDialog gw = new GenericWaitDialog(props);
            gw.Show();
            // Invoking an empty delegate at Background priority makes the dispatcher first process
            // queued higher-priority work such as rendering. This way the dialog is drawn before
            // the slow firewall calls block the thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
            // Returns the dialog's Hide method bound to this instance, so the caller can close the
            // dialog without holding a reference to it.
            return gw.Hide;
        }

        /// <summary>
        /// Silent  call used for MSi Seelct Attributes
        /// </summary>
        public bool? SilentCall()
        {

            return ObjectCall();
        }

        /// <summary>
        /// Read the port provided by the user during the installation. (or) Retreive the default port if doesn't exists in registry
        /// </summary>
        /// <returns></returns>
        string ReadLoggerPortFromRegistry()
        {
            // Falls back to defaultport when the value is absent. A value that is present is
            // returned as unparsed text, and ObjectCall validates it.
            string portnumber = defaultport;

            // Opened with write access, though the key is only read here.
            Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(LOGGERREGKEY, true);
            using (rKey)
            {
                var value = rKey.GetValue(GRPCPORT);
                if (value != null)
                {
                    portnumber = value.ToString();
                }
            }

            return portnumber;
        }

        /// <summary>
        /// Returns the logger's install folder from the InstallPath value, or an empty string when
        /// the value is absent. ObjectCall treats an empty string as nothing to authorize.
        /// </summary>
        string ReadLoggerInstallFromRegistry()
        {
            string installpath = string.Empty;

            Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(LOGGERREGKEY, true);
            using (rKey)
            {
                var value = rKey.GetValue(LOGGERPATH);
                if (value != null)
                {
                    installpath = value.ToString();
                }
            }

            return installpath;
        }

        private static bool isServiceExist(string serviceName)
        {
            bool doesServiceExist = false;

            // Matches the exact service name, case-sensitive, among the services on the local
            // machine.
            var serviceController = ServiceController.GetServices(Environment.MachineName)
                                                     .FirstOrDefault(s => s.ServiceName == serviceName);

            if (serviceController != null)
            {
                doesServiceExist = true;
            }

            return doesServiceExist;
        }


        /// <summary>  
        /// Open a port through Windows Firewall.  
        /// </summary>  
        /// <param name="portNumber">Portnumber</param>  
        /// <param name="portName">Name of the rule</param>  
        private void OpenPort(int portNumber, string portName)
        {
            try
            {
                var portExists = true;
                // Rules.Item throws when no rule has the given name, so the exception serves as
                // the not-found signal. An existing rule with this name is left unchanged,
                // whatever port it covers.
                try
                {
                    firewallPolicy.Rules.Item(portName);
                }
                catch (Exception )
                {
                    portExists = false;
                }

                if (!portExists)
                {
                    INetFwRule firewallRule = new NetFwRule();
                    firewallRule.Enabled = true;
                    firewallRule.Protocol = 6;   //NET_FW_PROTOCOL_TCP  
                    firewallRule.LocalPorts = portNumber.ToString();
                    firewallRule.Name = portName;
                    // int.MaxValue sets every profile bit, so the port rule applies to all
                    // firewall profiles.
                    firewallRule.Profiles =
                        int.MaxValue;
                    firewallPolicy.Rules.Add(firewallRule);
                    Trace.WriteLine("Successfully opened the port to firewall globally opened ports - " + portNumber.ToString(), TraceEventType.Information.ToString());
                }
                else
                    Trace.WriteLine("Port Already Opened - " + portNumber.ToString(), TraceEventType.Information.ToString());
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Occured while opening the port - " + ex.Message.ToString(), TraceEventType.Error.ToString());
            }
        }

        /// <summary>
        /// Has no try block, so a failed removal is caught and traced by ObjectCall.
        /// </summary>
        private void RemovePort(string portName)
        {
            firewallPolicy.Rules.Remove(portName);
            Trace.WriteLine("Successfully removed port from firewall globally opened ports - " + portName, TraceEventType.Information.ToString());
        }

        private void GrantAuthorization(string installpath, string appname)
        {
            try
            {
                INetFwRule firewallRule = new NetFwRule();

                firewallRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                firewallRule.Description = LOGGEREXE;
                firewallRule.ApplicationName = installpath;
                firewallRule.Enabled = true;
                // 3 combines the domain (1) and private (2) profile bits, so this allow rule does
                // not cover the public profile.
                firewallRule.Profiles = 3;
                firewallRule.Name = appname;
                firewallPolicy.Rules.Add(firewallRule);
                Trace.WriteLine("Successfully added aalogger.exe to firewall allow apps", TraceEventType.Information.ToString());
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Occured while opening the port - " + ex.Message.ToString(), TraceEventType.Error.ToString());
            }
        }

        /// <summary>
        /// As with RemovePort, any failure propagates to ObjectCall's handler.
        /// </summary>
        private void RemoveAuthorization(string appname)
        {
            firewallPolicy.Rules.Remove(appname);
            Trace.WriteLine("Successfully removed app " + appname + " from firewall allow apps", TraceEventType.Information.ToString());
        }
    }
}
