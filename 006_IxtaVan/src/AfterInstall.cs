/*
 * Runs the post-install and post-upgrade programs listed in the shared state table, then handles
 * any reboot those programs need. The constructor reads the install action and silent flags from
 * that table, or marks the form to be skipped for any other action. ObjectCall runs ordinary
 * programs at once and defers the ones that need a reboot to numbered RunOnce registry values. It
 * also gathers every Configurator command into one "&&"-joined string, which runs or is deferred
 * once, after the loop. When anything was deferred, it shows a reboot prompt, or in silent mode
 * reboots through RebootInSilent unless SilentInstallNoReboot is set.
 */
using System;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using QUAVIRA.MSI;   
using IxtaVan.NextGen;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Globalization;

namespace IxtaVan
{
    public class AfterInstall
    {
        
        /// <summary>
        /// Shared state table from the caller: flags and the program list are read from it,
        /// SKIPTHISFORM is written to it, and REBOOTREQUIRED is removed from it.
        /// </summary>
        public  Hashtable m_state;
        bool SilentInstall;
        /// <summary>
        /// Stays false when the SILENTINSTALLNOREBOOT key is absent, so a silent install reboots by
        /// default.
        /// </summary>
        bool SilentInstallNoReboot;
        
        public AfterInstall(Hashtable state)
        {
            try
            {
                if (state != null)
                {
                    m_state = state;
                }
                // The install action is stored as a boxed int, so a missing key or another type
                // throws here; the catch below logs that as a warning instead of failing
                // construction.
                switch ((int)m_state[StateConstants.INSTALLACTION])
                {
                    case (int)StateConstants.InstallActions.DoingInstall:
                    case (int)StateConstants.InstallActions.DoingUpgrade:
                
                        SilentInstall = (bool)m_state[StateConstants.SILENTINSTALL];
                        if (m_state.ContainsKey(StateConstants.SILENTINSTALLNOREBOOT))
                        {
                            SilentInstallNoReboot = (bool)m_state[StateConstants.SILENTINSTALLNOREBOOT];
                        }
                        break;
                    default:
                        Trace.WriteLine("Skipping AfterInstall because this is not an install or an upgrade", TraceEventType.Information.ToString());
                        // Any action other than install or upgrade marks the shared state with
                        // SKIPTHISFORM = 1, and the silent flags keep their default false.
                        m_state[StateConstants.SKIPTHISFORM] = 1;
                        break;
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine("AfterInstall constructor fault. Exception - " + e.Message + " Stack trace is " + e.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// Stores one deferred program as a value under a RunOnce subkey of HKEY_CURRENT_USER,
        /// which Windows runs once at the next logon.
        /// </summary>
        public void WriteToRunOnceKey(string path, string commandLine,int programRebootCount)
        {
            String name = "Program";
            // The counter keeps value names distinct: counts 1, 2 and 3 give Program1, Program2
            // and Program3, and reusing a count overwrites the earlier value.
            name += programRebootCount.ToString();
            
            String path1 = CommonUtil.EnsureQuoted(path);

            // write the command to the registry
            RegistryKey key = Registry.CurrentUser;
            key = key.CreateSubKey("Software\\"+ "\\Microsoft\\" +"\\Windows\\"+ "\\CurrentVersion\\" +"\\RunOnce");
            // The stored command is the path as returned by EnsureQuoted, one space, then the
            // arguments.
            String cmdLine = path1 + " " + commandLine;

            //write the path and commandline
            Trace.WriteLine("WriteToRunOnceKey creating " + name.ToString() + " with command " + cmdLine, TraceEventType.Information.ToString());
            key.SetValue(name,cmdLine);
            key.Close();
        }


        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]  // auto-generated
        public Nullable<Boolean> ObjectCall()
        {
            Trace.WriteLine("After install", TraceEventType.Information.ToString());

             // if the user canceled out of UpdateDownload, don't do anything
            if (m_state.ContainsKey(StateConstants.USERCANCELED))
                return false;

            RegistryRun regrun = new RegistryRun(m_state);
            // Runs before any new RunOnce value is written below.
            regrun.DeleteRebootEntries(); 
           
            string formattedConsCmdLine = null;
            string formattedExecPath = null;

            string installAction = null;
            bool bIsReboot = false;
            // bIsReboot triggers the reboot prompt at the end; bIsConfiguratorReboot also defers
            // the consolidated Configurator command instead of running it.
            bool bIsConfiguratorReboot = false;
            // Shared by per-program and Configurator entries: two deferred programs become
            // Program1 and Program2, and the Configurator entry becomes Program3.
            int rebootCounter = 0;
            bool RebootRequired = false;

            //check if reboot is required or not
            if (m_state.ContainsKey(StateConstants.REBOOTREQUIRED) &&
                m_state[StateConstants.REBOOTREQUIRED].ToString().CompareTo("true") == 0)
            {
                RebootRequired = true;
            }


            // The as cast yields null for a missing key or another type; then nothing runs and no
            // reboot is offered.
            List<MsiProgramToRun> programs = m_state[StateConstants.LISTMSIPROGRAMSTORUN] as List<MsiProgramToRun>;
            if (programs != null && programs.Count > 0)
            {
                // One wait dialog serves every program in the loop and the consolidated
                // Configurator run.
                GenericWaitDialog gwd = new GenericWaitDialog(m_state);

                foreach (MsiProgramToRun prog in programs)
                {
                    // Prepare to run the app   
                    String cmdline;
                    int ExitCode;

                    String pth = prog.ProgramPath;
                    if (pth == null)
                    {
                        Trace.WriteLine("Error Program " + prog.Guids + " is not installed", TraceEventType.Warning.ToString());
                        continue;
                    }

                    Trace.WriteLine(" AfterInstall preparing to run " + pth + " " + prog.CommandLine, TraceEventType.Information.ToString());
                    InstallState isProg = Installer.QueryProductState(prog.ProductGuid);
                    // Only products the installer reports as Default or Local are run; any other
                    // state skips the program without a log entry.
                    if (isProg == InstallState.Default || isProg == InstallState.Local)
                    {
                          if (!SilentInstall && prog.ShowWait)
                          {
                               gwd.Show();
                               // Invoking an empty delegate at Background priority lets queued
                               // higher-priority dispatcher work, such as rendering, run first, so
                               // the wait dialog appears before the blocking program run.
                               Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));   
                          }

                          // In silent mode a Configurator component falls to the else branch and
                          // is run individually, like any other program.
                          if ((prog.ComponentGuid == InstallEvents.ConFiguratorComponentGuid) && (!SilentInstall))
                          {
                              installAction = ((int)m_state[StateConstants.INSTALLACTION]).ToString();
                              cmdline = prog.CommandLine;

                              //for config add on the culture and theme if the culture exists
                              if (string.Compare(prog.Program(), "Configurator",StringComparison.OrdinalIgnoreCase) == 0)
                              {

                                  cmdline = cmdline + " /culture=" + CultureInfo.CurrentUICulture.Name;
                                  if (m_state.ContainsKey(StateConstants.THEMENAME))
                                  {
                                      string theme = m_state[StateConstants.THEMENAME] as string;

                                     if (!String.IsNullOrEmpty(theme))
                                     {
                                         cmdline = cmdline + " /theme=" + theme;
                                     }
                                  }
                              }
                              // Example: command line /x, Program() "Configurator", culture en-US,
                              // theme Dark and action value 1 become "/x /culture=en-US
                              // /theme=Dark /InstallAction=1".
                              cmdline = cmdline + " /InstallAction=" + installAction;

                              if (prog.IsRebootRequired)
                              {
                                  if (RebootRequired == true)
                                  {
                                      bIsReboot = true;
                                      // Nothing is written to RunOnce here; the flag defers the
                                      // consolidated command after the loop.
                                      bIsConfiguratorReboot = true;
                                  }
                              }

                              // Only the last Configurator path is kept, and the combined run uses
                              // it.
                              formattedExecPath = pth;
                              // Appending to the initial null gives just the new text, so pieces
                              // "/a /InstallAction=1" and "/b /InstallAction=1" build "/a
                              // /InstallAction=1&&/b /InstallAction=1&&".
                              formattedConsCmdLine = formattedConsCmdLine + cmdline + "&&";
                              Trace.WriteLine("Consolidated command is " + formattedConsCmdLine, TraceEventType.Information.ToString());
                          }
                          else
                          {
                              
                              cmdline = prog.CommandLine;

                              //for silauncher add on the culture and theme if the culture exists
                              if ((!SilentInstall) && (string.Compare(prog.Program(), StateConstants.SILAUNCHER_APP, StringComparison.OrdinalIgnoreCase) == 0))
                              {
                                  cmdline = cmdline + " /culture=" + CultureInfo.CurrentUICulture.Name;
                                  if (m_state.ContainsKey(StateConstants.THEMENAME))
                                  {
                                      string theme = m_state[StateConstants.THEMENAME] as string;

                                      if (!String.IsNullOrEmpty(theme))
                                      {
                                          cmdline = cmdline + " /theme=" + theme;
                                      }
                                  }
                              }

                              if (prog.IsRebootRequired)
                              {
                                  if (RebootRequired == true)
                                  {
                                      bIsReboot = true;
                                      rebootCounter++;
                                      WriteToRunOnceKey(pth, cmdline, rebootCounter);
                                      // The deferred program is not run now.
                                      continue;
                                  }
                              }
                              RunProgram proc = new RunProgram(pth, cmdline, prog.WaitForIt);
                              // With WaitForIt false this returns 0 at once and the program runs
                              // alongside the following ones; the exit code is not checked.
                              ExitCode = proc.RunIt();    //for either string if true wait for it to exit and get exit code
                              gwd.Hide();
                          }
                    }
                }
                if (formattedConsCmdLine != null && "" != formattedConsCmdLine)
                {
                    Trace.WriteLine("Final consolidated command before consolidation is " + formattedConsCmdLine, TraceEventType.Information.ToString());
                    
                    // GenerateConfiguratorCmd turns the joined string into the single command that
                    // is run or deferred.
                    String formattedCmdLine1 = InstallEvents.GenerateConfiguratorCmd(formattedConsCmdLine);

                    if (!formattedCmdLine1.Contains("/InstallAction="))
                    {
                        // installAction is always set when the joined string is non-empty, because
                        // both are assigned in the same branch.
                        formattedCmdLine1 = formattedCmdLine1 + " /InstallAction=" + installAction;
                    }
                    RunProgram proc1;
                    if (bIsConfiguratorReboot)
                    {
                        rebootCounter++;
                        // The deferred value is a leading slash followed by the text returned by
                        // BuildandWriteConfigRebootCommandLine.
                        String RemoveActionFlag1 = "/" + InstallEvents.BuildandWriteConfigRebootCommandLine(formattedCmdLine1);

                        WriteToRunOnceKey(formattedExecPath, RemoveActionFlag1,rebootCounter);
                        
                    }
                    else
                    {
                        // This run always waits for exit, so the reboot prompt below appears only
                        // after it finishes.
                        proc1 = new RunProgram(formattedExecPath, formattedCmdLine1, true);
                        int ExitCode = proc1.RunIt();    //for either string if true wait for it to exit and get exit code
                        gwd.Hide();
                    }
                }

                if (bIsReboot)
                {
                    Trace.WriteLine("After install events initiating Reboot", TraceEventType.Information.ToString());
                    RebootForm rebootform = new RebootForm(m_state);
                    LocalizedStrings lcs = null;
                    lcs = m_state[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                    Thickness buttonMargin;

                    // Hiding Reboot Later leaves Reboot Now, shifted 135 units right, as the only
                    // choice button.
                    rebootform.RebootFormRebootLater.Visibility = Visibility.Hidden;
                    rebootform.buttonPanel.LastChildFill = true;
                    buttonMargin = new Thickness(135, 0, 0, 0);
                    rebootform.RebootFormRebootNow.Margin = buttonMargin;

                    if (m_state.ContainsKey(StateConstants.REBOOTREQUIRED))
                    {
                        // Clears the reboot request from the shared state once it is handled here.
                        m_state.Remove(StateConstants.REBOOTREQUIRED);
                    }

                    //Display the reboot message
                    rebootform.textBox2.Text = "";
                    // lcs comes from an as cast, so this line needs LOCALIZECLASS to hold a
                    // LocalizedStrings instance.
                    rebootform.textBox2.Text = lcs.GetLocalizedTextFor("RebootIfRequired");
                   
                    if (!SilentInstall)
                    {
                        Trace.WriteLine("Reboot Dialog is shown for user acceptance", TraceEventType.Information.ToString());
                        bool? reboot = rebootform.ShowDialog();
                        // Only true shuts down; false or null leaves the machine running.
                        if (reboot == true)
                        {
                            CommonUtil.ShutDown(m_state[StateConstants.MAINPRODUCTNAME] as string);
                        }
                    }
                    else
                    {
                        RebootInSilent();
                    }
                }

            }


        return true;
        }

        /// <summary>
        /// Shuts down without a prompt unless SilentInstallNoReboot was read as true in the
        /// constructor.
        /// </summary>
        private void RebootInSilent()
        {
            //In silent mode the machine is rebooted without asking the user,
            //unless the reboot is suppressed (SilentInstallNoReboot)

            if (!SilentInstallNoReboot)
            {
                Trace.WriteLine("Rebooting the machine in silentmode", TraceEventType.Information.ToString());
                CommonUtil.ShutDown(m_state[StateConstants.MAINPRODUCTNAME] as string); 
            }
            else
            {
                Trace.WriteLine("Supressing reboot as no reboot is requested in silentmode", TraceEventType.Information.ToString());
            }     
        
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]  // auto-generated
        public Nullable<Boolean> SilentCall()
        {
            // The SilentInstall field read in the constructor, not this entry point, decides
            // whether dialogs appear.
            return ObjectCall();
        }

    }
}
