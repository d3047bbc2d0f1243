/*
 * Runs the programs registered for before-event feature removal and feature addition during a
 * modify, after first storing the list of added features as an install property. The constructor
 * marks the form to be skipped for any action other than a modify. ObjectCall handles removals
 * first, then additions, and runs ordinary programs at once in list order. Configurator commands
 * from both phases are appended to one "&&"-joined string, which runs once after both phases,
 * waiting for exit. SilentCall takes the same path, and the SilentInstall flag decides whether
 * wait dialogs appear and whether Configurator commands are consolidated.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using QUAVIRA.MSI;   
using IxtaVan.NextGen;
using System.Text;
using System.Windows;
using System.Diagnostics.CodeAnalysis;

namespace IxtaVan
{
    public class BeforeModify 
    {
        /// <summary>
        /// Shared state table: flags, feature collections and the install property manager are read
        /// from it, and SKIPTHISFORM is written to it.
        /// </summary>
        Hashtable props;
        bool SilentInstall;

        public BeforeModify(Hashtable _props)
        {
            props = _props;
            // The action is stored as a boxed int, and there is no catch here, so a missing or
            // non-int value throws to the caller; any action other than a modify leaves
            // SilentInstall false.
            if ((int)props[StateConstants.INSTALLACTION] != (int)StateConstants.InstallActions.DoingModify)
            {
                props[StateConstants.SKIPTHISFORM] = 1; ;
                return;

            }
            SilentInstall = (bool)props[StateConstants.SILENTINSTALL];
        }

        //Added code to populate Feature.FeatureList installproperty for use by ARD in MSI to MSI upgrades and modifies
        private void CreateAddedFeatureList()
        {
            // Collects "Parent:Feature" pairs, separated by commas, from the added feature nodes.
            StringBuilder FeatStr = new StringBuilder();
            FeatureCollection FeatureNodesAdded = props[StateConstants.FEATURENODESADDED] as FeatureCollection;
            foreach (FeatureNode Fn in (System.Collections.IEnumerable)FeatureNodesAdded)
            {
                // Only nodes whose SelectedState is NotCheckedForInstall are listed, and of those
                // only ones not flagged fsFutureConfigFeature and having an MSI product guid.
                if (Fn.SelectedState == FeatureNode.SelectedStates.NotCheckedForInstall)
                {
                    if (!Fn.ContainsFeatureState(FeatureNode.FeatureStates.fsFutureConfigFeature) && Fn.MSIProdGuid != null)
                    {
                        string Parent = Fn.ConfigParent;
                        // Example: features A under P1 and B under P2 give "P1:A,P2:B," here; a
                        // null ConfigParent appends as empty text, giving ":A".
                        FeatStr.Append(Parent + ":" + Fn.FeatureName);
                        FeatStr.Append(",");
                    }
                }
            }
            //remove the last comma
            if (FeatStr.Length > 1)
            {
                // Drops the trailing comma; with no qualifying nodes the builder is empty and
                // nothing is stored.
                FeatStr.Remove(FeatStr.Length - 1, 1);
                Trace.WriteLine("Config before modify feature list is " + FeatStr.ToString(), TraceEventType.Information.ToString());
                ManageInstallProperties Mip = props[StateConstants.INSTALLPROPERTYMANAGER] as ManageInstallProperties;
                // Stored as Install.FeatureList through the manager held in the shared state,
                // before any event program runs.
                Mip.StoreInstallProperty("Install.FeatureList", FeatStr.ToString());
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]  // auto-generated
        public Nullable<Boolean> ObjectCall()
        {
            //Add the feature list to the install properties for ARD in MSI to MSI upgrade and modify
            CreateAddedFeatureList(); // for message to msi upgrades and modifies


            // Both collections are read with as casts and their Count is read directly, so the
            // shared state must hold a FeatureCollection under each key.
            FeatureCollection FeatureNodesRemoved = props[StateConstants.FEATURENODESREMOVED] as FeatureCollection;


            {
                // These locals are shared by both phases, so Configurator commands from removals
                // and additions join the same consolidated string.
                string cmdline;
                string formattedConsCmdLine = null;
                string formattedExecPath = null;
                string installAction = null;

                if (FeatureNodesRemoved.Count > 0)
                {

                    Trace.WriteLine("Before Modify Looking for install events before feature removal", TraceEventType.Information.ToString());

                    // Create the remove event programs                
                    InstallEvents remiev = new InstallEvents(props, InstallEvents.InstallEventType.EventFeatureRemove, InstallEvents.InstallEventTime.BeforeEvent);
                    List<MsiProgramToRun> programs = remiev.CreateProgramList();
                    // The removal phase shares this one dialog across its programs, while the
                    // addition phase below creates a new one per program.
                    GenericWaitDialog gwd = new GenericWaitDialog(props);
                    if (programs != null)
                    {
                        foreach (MsiProgramToRun prog in programs)
                        {
                            // Prepare to run the app   
                            string pth = prog.ProgramPath;
                            if (pth == null)
                            {
                                Trace.WriteLine("BeforeModify  Error Program " + prog.Guids + " is not installed", TraceEventType.Warning.ToString());
                                continue;
                            }

                            Trace.WriteLine("BeforeModify preparing to run " + pth + " " + prog.CommandLine, TraceEventType.Information.ToString());
                            if (!SilentInstall && prog.ShowWait)
                            {
                                gwd.Show();
                                // DoEvents pumps the Windows Forms message queue so the dialog can
                                // paint before a blocking run.
                                System.Windows.Forms.Application.DoEvents();   
                            }
                            // No product-state query gates the run here: a non-null path is
                            // enough, and Configurator commands get only /InstallAction, without
                            // culture or theme.
                            if ((prog.ComponentGuid == InstallEvents.ConFiguratorComponentGuid) && (!SilentInstall))
                            {
                                installAction = ((int)props[StateConstants.INSTALLACTION]).ToString();
                                cmdline = prog.CommandLine + " /InstallAction=" + installAction;
                                formattedExecPath = pth;
                                // Example: removal command /r and addition command /a with action
                                // value 3 end as "/r /InstallAction=3&&/a /InstallAction=3&&", run
                                // from the last Configurator path.
                                formattedConsCmdLine = formattedConsCmdLine + cmdline + "&&";
                                gwd.Hide();
                                Trace.WriteLine("BeforeModify Configurator run cmdline = " + cmdline + " and consolidated command line is " + formattedConsCmdLine, TraceEventType.Information.ToString());
                            }
                            else
                            {
                                cmdline = prog.CommandLine;

                                RunProgram proc = new RunProgram(pth, cmdline, prog.WaitForIt);

                                // Returns 0 at once when WaitForIt is false; the exit code is not
                                // used.
                                int ExitCode = proc.RunIt();    //for either string if true wait for it to exit and get exit code
                                gwd.Hide();
                            }

                        }

                    }
                }


                else
                {
                    Trace.WriteLine("Before Modify No feature nodes were removed during this modify", TraceEventType.Information.ToString());
                }


                // Added-feature programs start only after every removal program has been run or
                // started.
                FeatureCollection FeatureNodesAdded = props[StateConstants.FEATURENODESADDED] as FeatureCollection;

                if (FeatureNodesAdded.Count > 0)
                {
                    Trace.WriteLine("Before Modify looking for install events before feature addition", TraceEventType.Information.ToString());

                    // Create the add event programs                
                    InstallEvents addiev = new InstallEvents(props, InstallEvents.InstallEventType.EventFeatureAdd, InstallEvents.InstallEventTime.BeforeEvent);
                    List<MsiProgramToRun> programs = addiev.CreateProgramList();
                    if (programs != null)
                    {
                        foreach (MsiProgramToRun prog in programs)
                        {
                            // Prepare to run the app   
                            string pth = prog.ProgramPath;
                            if (pth == null)
                            {
                                Trace.WriteLine("Error Program " + prog.Guids + " is not installed", TraceEventType.Warning.ToString());
                                continue;
                            }

                            Trace.WriteLine("Running " + pth + " " + prog.CommandLine, TraceEventType.Information.ToString());
                            GenericWaitDialog gwd = new GenericWaitDialog(props);
                            if (!SilentInstall && prog.ShowWait)
                            {
                                gwd.Show();
                                System.Windows.Forms.Application.DoEvents();   
                            }
                            // In silent mode a Configurator component is run directly, like any
                            // other program, instead of being consolidated.
                            if ((prog.ComponentGuid == InstallEvents.ConFiguratorComponentGuid) && (!SilentInstall))
                            {
                                installAction = ((int)props[StateConstants.INSTALLACTION]).ToString();
                                cmdline = prog.CommandLine + " /InstallAction=" + installAction;
                                formattedExecPath = pth;
                                formattedConsCmdLine = formattedConsCmdLine + cmdline + "&&";
                                gwd.Hide();
                            }
                            else
                            {
                                cmdline = prog.CommandLine;

                                RunProgram proc = new RunProgram(pth, cmdline, prog.WaitForIt);

                                int ExitCode = proc.RunIt();    //for either string if true wait for it to exit and get exit code
                                gwd.Hide();
                            }

                        }
                    }


                }
                else
                {
                    Trace.WriteLine("Before Modify no Feature nodes were added during modify", TraceEventType.Information.ToString());
                }

                // Null or empty when no Configurator program was collected, for instance in silent
                // mode, so no combined run happens.
                if (formattedConsCmdLine != null && "" != formattedConsCmdLine)
                {
                    String formattedCmdLine = InstallEvents.GenerateConfiguratorCmd(formattedConsCmdLine);
                    if (!formattedCmdLine.Contains("/InstallAction="))
                    {
                        // installAction is always set when the string is non-empty, because both
                        // are assigned together.
                        formattedCmdLine = formattedCmdLine + " /InstallAction=" + installAction;
                    }
                    // Waits for the combined command to exit before ObjectCall returns.
                    RunProgram proc = new RunProgram(formattedExecPath, formattedCmdLine, true);
                    int ExitCode = proc.RunIt();    //for either string if true wait for it to exit and get exit code
                }


            }
            // Always true; exit codes of the programs are not reported.
            return true;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]  // auto-generated
        public Nullable<Boolean> SilentCall()
        {
            // Silent callers take the same path; silence comes from the SilentInstall flag read in
            // the constructor.
            return ObjectCall();
        }
    }
}
