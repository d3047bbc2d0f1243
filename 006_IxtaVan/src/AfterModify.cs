using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using QUAVIRA.MSI;   
using IxtaVan.NextGen;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace IxtaVan
{
    /// <summary>
    /// Runs the after-modify programs for added and then removed features, and merges configurator
    /// calls into one run at the end.
    /// </summary>
    public class AfterModify
    {
        const string INSTALL_MEDIA_PATH = "MediaPath";
        Hashtable props;
        bool SilentInstall;

        public AfterModify(Hashtable properties)
        {
            try
            {
                props = properties;
                // Non-modify actions mark the form skipped and return before SilentInstall is
                // read.
                if ((int)props[StateConstants.INSTALLACTION] != (int)StateConstants.InstallActions.DoingModify)
                {
                    props[StateConstants.SKIPTHISFORM] = 1;
                    return;
                }
                SilentInstall = (bool)props[StateConstants.SILENTINSTALL];

            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception caught in AfterModify constructor. Exception - " + e.Message + " Stack trace is " + e.StackTrace, TraceEventType.Warning.ToString());
            }
        }


        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]  // auto-generated
        public Nullable<Boolean> ObjectCall()
        {
            string MainProductGuid = props[StateConstants.MAINPRODUCTGUID].ToString();

            //Tweak ARP entries if this is in modify mode here
            ArpEntries.TweakSizeOnModify(MainProductGuid);

            string cmdLine = null;
            string formattedConsCmdLine = null;
            string formattedExecPath = null;
            string installAction = null;

            // The added features are processed first, so their configurator calls come first in
            // the merged command. Both passes share the ref accumulators.
            ProcessAddedFeaturesDuringModify(ref cmdLine, ref formattedConsCmdLine, ref formattedExecPath, ref installAction);
            ProcessRemovedFeaturesDuringModiy(ref cmdLine, ref formattedConsCmdLine, ref formattedExecPath,ref installAction);

            // The merged configurator runs once, after both passes, and this code waits for it to
            // finish.
            if (formattedConsCmdLine != null && "" != formattedConsCmdLine)
            {
                String formattedCmdLine = InstallEvents.GenerateConfiguratorCmd(formattedConsCmdLine);
                if (!formattedCmdLine.Contains("/InstallAction="))
                {
                    formattedCmdLine = formattedCmdLine + " /InstallAction=" + installAction;
                }
                RunProgram proc = new RunProgram(formattedExecPath, formattedCmdLine, true);
                int ExitCode = proc.RunIt();    //for either string if true wait for it to exit and get exit code
            }

            return true;
        }

        private void ProcessAddedFeaturesDuringModify(ref string cmdline,ref string consolidateCmd,ref string path,ref string installAction)
        {
            //features can appear in the modify pages for 2 reasons: they were removed during the initial install
            //or they are new features in a new ugpdate (there should be none of this)
            //over here we need to figure out the difference since no install events should be run for features that have 
            //not been installed and only if the feature is being modified from uninstalled to installed
            //confgurator install should only execute if some configurator related features are being selected as part of this 
            //modify of an msp install

            FeatureCollection FeatureNodesAdded = props[StateConstants.FEATURENODESADDED] as FeatureCollection;
            // FEATURENODESADDED must hold a FeatureCollection. A missing value makes the "as" cast
            // null and Count throws.
            if (FeatureNodesAdded.Count > 0)
            {
                Trace.WriteLine("After Modify looking for install events after feature addition", TraceEventType.Information.ToString());
                InstallEvents addiev = new InstallEvents(props, InstallEvents.InstallEventType.EventFeatureAdd, InstallEvents.InstallEventTime.AfterEvent);

                List<MsiProgramToRun> programs = addiev.CreateProgramList();
                if (programs != null)
                {
                    //loop thru and execute each program in the list
                    foreach (MsiProgramToRun prog in programs)
                    {
                        // Prepare to run the app   
                        String pth = prog.ProgramPath;
                        if (pth == null)
                        {
                            Trace.WriteLine("After Modify Error Program " + prog.Guids + " is not installed", TraceEventType.Warning.ToString());
                            continue;
                        }
                        
                        InstallState isProg = Installer.QueryProductState(prog.ProductGuid);
                        if (isProg == InstallState.Default || isProg == InstallState.Local)
                        {
                            Trace.WriteLine("After Modify preparing to run " + pth + " " + prog.CommandLine, TraceEventType.Information.ToString());
                            // A new wait dialog is made per program, and it is hidden on both
                            // paths.
                            GenericWaitDialog gwd = new GenericWaitDialog(props);
                            if (!SilentInstall && prog.ShowWait)
                            {
                                gwd.Show();
                                System.Windows.Forms.Application.DoEvents();
                            }
                            // The configurator is merged only when not silent. A silent
                            // configurator runs directly below with the media-path argument.
                            if ((prog.ComponentGuid == InstallEvents.ConFiguratorComponentGuid) && (!SilentInstall))
                            {
                                installAction = ((int)props[StateConstants.INSTALLACTION]).ToString();
                                cmdline = prog.CommandLine;

                                //for config and silauncher add on the culture and theme if the culture exists
                                if (string.Compare(prog.Program(), "Configurator", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(prog.Program(), "SILanucher", StringComparison.OrdinalIgnoreCase) == 0)
                                {

                                    cmdline = cmdline + " /culture=" + CultureInfo.CurrentUICulture.Name;
                                    if (props.ContainsKey(StateConstants.THEMENAME))
                                    {
                                        string theme = props[StateConstants.THEMENAME] as string;
                                        if (!String.IsNullOrEmpty(theme))
                                        {
                                            cmdline = cmdline + " /theme=" + theme;
                                        }
                                    }
                                }

                                cmdline = cmdline + " /InstallAction=" + installAction;
                                gwd.Hide();
                                path = pth;
                                
                                consolidateCmd = consolidateCmd + cmdline + "&&";
                            }
                            else
                            {

                                cmdline = prog.CommandLine;

                                //for silauncher add on the culture and theme if the culture exists only if this is not a silent installation
                                if (!SilentInstall && (string.Compare(prog.Program(), "SILanucher", StringComparison.OrdinalIgnoreCase) == 0))
                                {
                                    cmdline = cmdline + " /culture=" + CultureInfo.CurrentUICulture.Name;
                                    if (props.ContainsKey(StateConstants.THEMENAME))
                                    {
                                        string theme = props[StateConstants.THEMENAME] as string;

                                        if (!String.IsNullOrEmpty(theme))
                                        {
                                            cmdline = cmdline + " /theme=" + theme;
                                        }
                                    }
                                }

                                // Non-configurator programs added during modify get the install
                                // root as /alternatefolder.
                                cmdline = this.UpdateCmdLineWithInstallMediaPath(cmdline, prog, pth);

                                RunProgram proc = new RunProgram(pth, cmdline, prog.WaitForIt);
                                proc.RunIt();    
                                gwd.Hide();
                            }

                        }
                    }

                }
            }
            else
            {
                Trace.WriteLine("After Modify No feature nodes were added during this modify", TraceEventType.Information.ToString());
            }        
        }

        private void ProcessRemovedFeaturesDuringModiy(ref string cmdline, ref string consolidateCmd, ref string path,ref string installAction)
        {
            //features can appear in the modify pages for 2 reasons: they were removed during the initial install
            //or they are new features in a new ugpdate (there should be none of this)
            //over here we need to figure out the difference since no install events should be run for features that have 
            //not been installed and only if the feature is being modified from uninstalled to installed
            //confgurator install should only execute if some configurator related features are being selected

            FeatureCollection FeatureNodesRemoved = props[StateConstants.FEATURENODESREMOVED] as FeatureCollection;

            // FEATURENODESREMOVED must hold a FeatureCollection, or Count throws.
            if (FeatureNodesRemoved.Count > 0)
            {

                Trace.WriteLine("After Modify Looking for install events after feature removal", TraceEventType.Information.ToString());

                InstallEvents remiev = new InstallEvents(props, InstallEvents.InstallEventType.EventFeatureRemove, InstallEvents.InstallEventTime.AfterEvent);
                List<MsiProgramToRun> programs = remiev.CreateProgramList();
                if (programs != null)
                {
                    //loop thru and execute each program in the list
                    foreach (MsiProgramToRun prog in programs)
                    {
                        // Prepare to run the app   
                        string pth = prog.ProgramPath;
                        if (pth == null)
                        {
                            Trace.WriteLine("After Modify Error Program " + prog.Guids + " is not installed", TraceEventType.Warning.ToString());
                            continue;
                        }

                        // Unlike the add pass, the state is queried with the component GUID rather
                        // than the product GUID.
                        InstallState isProg = Installer.QueryProductState(prog.ComponentGuid);
                        if (isProg == InstallState.Default || isProg == InstallState.Local)
                        {
                            Trace.WriteLine("After Modify preparing to run  " + pth + " " + prog.CommandLine, TraceEventType.Information.ToString());
                            GenericWaitDialog gwd = new GenericWaitDialog(props);
                            if (!SilentInstall && prog.ShowWait)
                            {
                                gwd.Show();
                                System.Windows.Forms.Application.DoEvents();
                            }
                            // Removal merges the configurator even in silent mode and adds no
                            // culture or theme.
                            if (prog.ComponentGuid == InstallEvents.ConFiguratorComponentGuid)
                            {

                                installAction = ((int)props[StateConstants.INSTALLACTION]).ToString();
                                cmdline = prog.CommandLine + " /InstallAction=" + installAction;
                                gwd.Hide();
                                path = pth;
                                consolidateCmd = consolidateCmd + cmdline + "&&";
                            }
                            else
                            {
                                cmdline = prog.CommandLine;
                                RunProgram proc = new RunProgram(pth, cmdline, prog.WaitForIt);
                                proc.RunIt();
                                gwd.Hide();
                            }
                        }
                    }
                }
                
                //remove NG and FD objects but only if this is a modification
                    //get the main msi productguid and this plus the remove msig list to get the right product to remove
                    SortedList<string, string> CompdMsiGuids = props[StateConstants.COMPONENTMSIGUIDS] as SortedList<string, string>;
                    List<string> CompdMsiGuidsToBeRemv = props[StateConstants.COMPONENTMSIGUIDSTOBEREMOVED] as List<string>;
                    // Without both lists there is nothing to match. This returns early and skips
                    // the cleanup below.
                    if (CompdMsiGuids == null || CompdMsiGuidsToBeRemv == null)
                        return;
                    
                    string Value = null;

                    UninstallMsiFiles um = new UninstallMsiFiles(props);
                    foreach (string sRemv in CompdMsiGuidsToBeRemv)
                    {
                        foreach (KeyValuePair<string, string> sCompdMsig in CompdMsiGuids)
                        {
                            Value = sCompdMsig.Value; //component guid for the program to be run
                            // The comparison is ordinal and case-sensitive, so GUIDs must match in
                            // case.
                            if (0 ==String.Compare(Value, sRemv))
                            {
                                //for removing upgrade codes this is needed
                                string UpgradeCode = um.GetUpgradeId(Value);

                                //delete the ARP entries only for components that are being removed
                                um.DeleteARPEntriesAndFiles(Value, UpgradeCode, false);
                                // Stops after the first match, so duplicate values in
                                // CompdMsiGuids are cleaned only once per GUID to remove.
                                break;
                            }
                        }
                    }
            }
            else
            {
                Trace.WriteLine("After Modify No Feature nodes were removed during modify", TraceEventType.Information.ToString());
            }
        }

        /// <summary>
        /// Builds /alternatefolder from the product's MediaPath folder. For a core install it is
        /// narrowed to the first folder of the program's MSI refPathTo.
        /// </summary>
        private string UpdateCmdLineWithInstallMediaPath(string cmdline, MsiProgramToRun prog, string pth)
        {

            string RootPath = string.Empty;
            string tempfilepath = ArpEntries.GetInstallFolder(
                props[StateConstants.MAINPRODUCTGUID] as string,
                AfterModify.INSTALL_MEDIA_PATH);

            RootPath = tempfilepath;

            //if no core install act as before
            if ((props[StateConstants.ISCORESW] != null && props[StateConstants.ISCORESW].ToString().ToLower() != "no"))
            {
                //see if this program is being installed in a location thats different from the core install and update the commandline accordingly

                //loop thru each msi in the MSI collection
                MsiCollection mc = null;
                mc = props[StateConstants.LISTMSIS] as MsiCollection;
                // LISTMSIS must be an MsiCollection. The loop ends with null when no MSI matches
                // the product GUID.
                MsiForInstall msiguid = mc.GetFirstMsi();

                while (null != msiguid)
                {
                    if (prog.ProductGuid.ToLower() == msiguid.MSIProductGuid.ToLower())
                    {
                        //found msi 
                        break;
                    }
                    msiguid = mc.GetNextMsi(msiguid);
                }

                string dfltInstallPath = string.Empty;
                //we have msi guid that has the install path in it.
                if (null != msiguid)
                {
                    dfltInstallPath = msiguid.refPathTo;
                }

                //we got a defaultinstallpath that is not null
                if (!String.IsNullOrEmpty(dfltInstallPath))
                {
                    //dfltInstallPath refpathto is of the form Product\Subfolder
                    //we need to check for the first \ and get the product name out of it before appending it to tempfilepath
                    int pos = dfltInstallPath.IndexOf(System.IO.Path.DirectorySeparatorChar);
                    // Only the part before the first separator is kept, e.g. "Prod\Sub" gives
                    // "Prod". A leading separator (pos 0) keeps the whole string.
                    if (pos > 0)
                    {
                        dfltInstallPath = dfltInstallPath.Substring(0, pos);
                    }
                    RootPath = System.IO.Path.Combine(tempfilepath, dfltInstallPath);
                }
            }

            // Quoting happens before the empty check, so the check never fails and even an empty
            // root gives /alternatefolder="".
            RootPath = "\"" + RootPath + "\"";
            if (!String.IsNullOrEmpty(RootPath))
            {
                cmdline = cmdline + " /alternatefolder=" + RootPath;
            }

            Trace.WriteLine("After Modify preparing to run " + pth + " " + cmdline, TraceEventType.Information.ToString());
            return cmdline;

        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]  // auto-generated
        public Nullable<Boolean> SilentCall()
        {
            return ObjectCall();
        }
    }
}
