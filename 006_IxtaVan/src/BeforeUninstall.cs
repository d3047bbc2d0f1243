/*
 * Runs the steps that must happen before an uninstall. The constructor reads the shared state
 * Hashtable and either flags the form to be skipped or records silent mode. ObjectCall first runs
 * each registered uninstall program. It then fills FEATURESREMOVEDPERMSI, so that each affected
 * MSI product maps to a list holding "ALL". Last, it launches every program from the
 * before-uninstall event list, showing a wait dialog unless running silently. SilentCall runs the
 * same path as ObjectCall.
 */
namespace IxtaVan
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Security;
    using System.Windows.Forms;

    using IxtaVan.NextGen;

    [SecuritySafeCritical]
    public class BeforeUninstall
    {
        /// <summary>
        /// Shared installer state, passed in by the caller; this class reads its keys and writes
        /// FEATURESREMOVEDPERMSI and SKIPTHISFORM back into it.
        /// </summary>
        private Hashtable MyState = null;
        private bool SilentInstall = false;

        public BeforeUninstall(Hashtable _state)
        {
            MyState = _state;
            // When no uninstall is in progress, the SKIPTHISFORM entry is set and SilentInstall
            // keeps its default of false.
            if (Helper.DoingUnInstall(MyState) == false)
            {
                MyState[StateConstants.SKIPTHISFORM] = 1;
            }
            else
            {
                SilentInstall = Helper.SilentRunning(MyState);
            }
        }

        /// <summary>
        /// Marks products whose features are all removed. Each componentProductGuid entry maps a
        /// feature key to a product GUID. If the component being uninstalled is the main product,
        /// or equals that product GUID ignoring case, then any LISTMSIPRODUCTGUIDS entry equal to
        /// the feature key gets "ALL" appended. The result is written back to state, which may be
        /// null if nothing matched and none existed before.
        /// </summary>
        private void CreateUninstallProgramList()
        {
            SortedList<string, ArrayList> featuresRemovedForMsi = MyState[StateConstants.FEATURESREMOVEDPERMSI] as SortedList<string, ArrayList>;

            List<string> productsInThisInstaller = MyState[StateConstants.LISTMSIPRODUCTGUIDS] as List<string>;
            SortedList<string, string> componentProductGuid = MyState[StateConstants.COMPONENTMSIGUIDS] as SortedList<string, string>;
            // A missing COMPONENTPRODUCTGUID becomes an empty string, so the comparisons below
            // still run.
            string componentToUninstall = MyState[StateConstants.COMPONENTPRODUCTGUID] != null ? MyState[StateConstants.COMPONENTPRODUCTGUID].ToString() : string.Empty;
            if (componentProductGuid != null && componentProductGuid.Count > 0)
            {
                foreach (var item in componentProductGuid)
                {
                    var ProductGuid = item.Value;
                    var feature = item.Key;
                    // The main-product test compares exactly, while the product GUID test ignores
                    // case. When the main-product test holds, every component entry matches.
                    if (componentToUninstall.ToString() == MyState[StateConstants.MAINPRODUCTGUID].ToString() || componentToUninstall.ToLower().CompareTo(ProductGuid.ToLower()) == 0)
                    {
                        foreach (string productToUnRemove in productsInThisInstaller)
                        {
                            if (productToUnRemove.ToLower().CompareTo(feature.ToLower()) == 0)
                            {
                                if (featuresRemovedForMsi == null)
                                    featuresRemovedForMsi = new SortedList<string, ArrayList>();
                                // The key is created only once, but each matching entry appends
                                // another "ALL" to the same list.
                                if (!featuresRemovedForMsi.ContainsKey(productToUnRemove))
                                    featuresRemovedForMsi.Add(productToUnRemove, new ArrayList());
                                featuresRemovedForMsi[productToUnRemove].Add("ALL");
                                Trace.WriteLine("CUPL adding all features removed for " + productToUnRemove, TraceEventType.Information.ToString());
                            }
                        }
                    }
                }
            }

            MyState[StateConstants.FEATURESREMOVEDPERMSI] = featuresRemovedForMsi;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public bool? ObjectCall()
        {
            UninstallOptions unin;

            // Each key is read as "guid:exe". Splitting "{guid}:setup.exe" on ':' gives ["{guid}",
            // "setup.exe"], and only index 1 is passed as the program. Keys with no ':' are
            // skipped.
            Hashtable uninstallNameProgHash = MyState[StateConstants.UNINSTALLNAMEPROGMAP] as Hashtable;
            if (uninstallNameProgHash != null)
            {
                foreach (DictionaryEntry uninEntry in uninstallNameProgHash)
                {
                    // A fresh UninstallOptions is created for each entry, so no loaded program
                    // carries over to the next run.
                    unin = new UninstallOptions(MyState);

                    // The key is the fullguid:uninstallexe.
                    String tempKey = uninEntry.Key.ToString();
                    String[] splitData = tempKey.Split(':');
                    if (splitData.Length >= 2)
                    {
                        unin.LoadUninstallProgramtoRun(splitData[1], uninEntry.Value.ToString());
                        // This will actually uninstall
                        unin.RunUninstProgram();
                    }
                }
            }

            Trace.WriteLine("Looking for events to run before uninstall", TraceEventType.Information.ToString());
            this.CreateUninstallProgramList();

            SortedList<string, ArrayList> featuresRemovedForMsi = MyState[StateConstants.FEATURESREMOVEDPERMSI] as SortedList<string, ArrayList>;
            // If no product was marked, every product in this installer defaults to full removal
            // (["ALL"]). Duplicate GUIDs in the list are added only once.
            if (featuresRemovedForMsi == null || featuresRemovedForMsi.Count == 0)
            {
                featuresRemovedForMsi = new SortedList<string, ArrayList>();
                // LISTMSIPRODUCTGUIDS must be present here, because the foreach below enumerates
                // it directly.
                List<string> productsInThisInstaller = MyState[StateConstants.LISTMSIPRODUCTGUIDS] as List<string>;
                foreach (string msi in productsInThisInstaller)
                {
                    ArrayList valueDummy = new ArrayList();
                    valueDummy.Add("ALL");
                    if (!featuresRemovedForMsi.ContainsKey(msi))
                        featuresRemovedForMsi.Add(msi, valueDummy);
                }

                MyState[StateConstants.FEATURESREMOVEDPERMSI] = featuresRemovedForMsi;
            }

            InstallEvents events = new InstallEvents(MyState, InstallEvents.InstallEventType.EventUninstall, InstallEvents.InstallEventTime.BeforeEvent);

            List<MsiProgramToRun> listprogram = events.CreateProgramList();
            string programToRun;
            string param = "";
            string myevent = null;

            {
                if (listprogram != null)
                {
                    // One wait dialog is shared by all programs. It is hidden after each run, even
                    // when it was never shown.
                    NextGen.GenericWaitDialog waitForm = new NextGen.GenericWaitDialog(MyState);
                    foreach (MsiProgramToRun temp in listprogram)
                    {
                        programToRun = temp.ProgramPath;
                        // A null ProgramPath is treated as "not installed": the entry is logged as
                        // a warning and skipped.
                        if (programToRun == null)
                        {
                            Trace.WriteLine("Error Program " + temp.Guids + " is not installed", TraceEventType.Warning.ToString());
                        }
                        else
                        {
                            Trace.WriteLine("Running " + programToRun + " " + temp.CommandLine, TraceEventType.Information.ToString());
                            if (SilentInstall == false && temp.ShowWait == true)
                            {
                                waitForm.Show();
                                // DoEvents lets the dialog paint before the program starts.
                                Application.DoEvents();
                            }

                            if (temp.Program() == "Configurator")
                            {
                                // Example: CommandLine "/x", culture en-US and INSTALLACTION 2
                                // give "/x /culture=en-US /InstallAction=2". INSTALLACTION must
                                // hold a boxed int for this cast.
                                myevent = ((int)MyState[StateConstants.INSTALLACTION]).ToString();
                                param = temp.CommandLine;
                                param += " /culture=" + System.Globalization.CultureInfo.CurrentUICulture.Name;
                                param += " /InstallAction=" + myevent;
                            }  
							else
							{
								 param = temp.CommandLine;
								// This match ignores case, unlike the exact "Configurator" test
								// above; it adds only the culture.
								if (string.Compare(temp.Program(), "SILanucher", StringComparison.OrdinalIgnoreCase) == 0)
								{
									param += " /culture=" + System.Globalization.CultureInfo.CurrentUICulture.Name;
								}
							}
							
                            RunProgram _RunProgram = null;
                            _RunProgram = new RunProgram(programToRun, param, temp.WaitForIt);
                            _RunProgram.RunIt();
                            waitForm.Hide();
                        }
                    }
                }
            }

            // The result is always true, whatever happened to the individual programs.
            return true;
        }

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public bool? SilentCall()
        {
            return ObjectCall();
        }
    }
}
