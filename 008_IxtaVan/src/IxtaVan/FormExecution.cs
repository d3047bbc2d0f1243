/*
 * Runs an installer's wizard from a list of form types kept in a shared state Hashtable.
 * ExecuteForm walks the list by index and creates each type by reflection, passing that table as
 * the only constructor argument. Each form is shown or driven silently, and the index moves
 * forward or back according to the form's result and the BACK entry it leaves in the table. Before
 * the walk, the sequence is checked for the ready-to-install or ready-to-upgrade form that the
 * options call for. Afterwards ProcessRebootDetails either asks for a reboot and records in the
 * registry where to resume, or deletes those restart entries. Construct the object with a filled
 * table, then call ExecuteForm directly or queue it with ExecuteFormThread.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using QUAVIRA.MSI;
using IxtaVan.NextGen;
using IxtaVan.Properties;
using System.Windows.Media.Imaging;
using IxtaVan.ViewModels;
using System.Linq;



namespace IxtaVan
{
    /// <summary>
    /// Keeps no state of its own apart from copies of table entries taken at the start of
    /// ExecuteForm; the table passed to the constructor is the one read and changed throughout, so
    /// forms steer the loop through keys such as SKIPTHISFORM, BACK and USERCANCELED.
    /// </summary>
    public class FormExecution
    {
        #region Global Variable

        /// <summary>
        /// Copied from the MINGUI entry. When true, no reboot dialog is shown, no reboot entries
        /// are written, and the mingui window is closed at the end.
        /// </summary>
        private bool bMinGuiInstall;
        /// <summary>
        /// Position in FormsToCall of the form being processed. The loop ends when it reaches the
        /// list's count, and that count drops whenever a skipped form is removed.
        /// </summary>
        private int FormIx;
        /// <summary>
        /// The same list object as the FORM_TO_CALL entry, so the RemoveAt in ProcessFormNavigation
        /// also shortens the list that the table holds.
        /// </summary>
        private List<Type> FormsToCall;
        private Hashtable aState;
        private XMLHashSerialization SerializeState;
        /// <summary>
        /// Counts forms removed because they set SKIPTHISFORM. It starts at zero for each instance
        /// and is written to the table on every pass and to the registry as NumberOfSkips.
        /// </summary>
        private int numOfSkips;
        private string MainProductGuid;
        /// <summary>
        /// Each key is searched for as a substring of a form's "TypeName:ModuleName" spec; the
        /// paired value is a string searched for product GUIDs to decide whether that form is
        /// shown.
        /// </summary>
        private List<KeyValuePair<string, string>> CustomFormGuids;
        private ManageInstallProperties mips;
        /// <summary>
        /// Compared with the silent sequence names in DisplayForm to choose between invoking a form
        /// silently and showing it.
        /// </summary>
        private string FormSequenceToFollow;
        /// <summary>
        /// Values for form properties, keyed "TypeName.PropertyName", applied only on the silent
        /// install, maintenance and upgrade path.
        /// </summary>
        private Hashtable ResponseFileProperties;
        private ReportErrors re;
        private MinGuiForm mingui;
        /// <summary>
        /// Result code set by this class: 1 when the form sequence check fails, -1 after a silent
        /// cancel or a silent form that gave no result, and 3010 when an install or upgrade ends
        /// needing a reboot; otherwise this class leaves it unchanged.
        /// </summary>
        public int ReturnValue;
        private CInstallOptions myOpts;

        /// <summary>
        /// Cleared when the sequence check fails, so the form loop is skipped while reboot handling
        /// still runs.
        /// </summary>
        private bool needToExecuteTheForms = true;

        /// <summary>
        /// Taken when the object is created and used for the sequence error texts;
        /// SetLocalizationDetails does not reassign this field.
        /// </summary>
        LocalizationSupport support = LocalizationSupport.GetLocalizationSupportInstance();
 
        #endregion

        #region Constructors

        /// <summary>
        /// Only the reference is kept and nothing is read until ExecuteForm, so the table must be
        /// filled before that call.
        /// </summary>
        public FormExecution(ref System.Collections.Hashtable args)
        {
            aState = args;
         }
        #endregion

        #region Execute Form Thread
        /// <summary>
        /// Queues the form execution on the current dispatcher
        /// </summary>
        public void ExecuteFormThread()
        {
            // BeginInvoke returns at once; ExecuteForm runs later, on the calling thread, and only
            // once that thread's dispatcher processes its queue.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                new Action(ExecuteForm)
                );
        }
        #endregion

        #region ExecuteFormMethod

        /// <summary>
        /// Execute Form
        /// </summary>
        public void ExecuteForm()
        {

            // MINGUI and FORM_Ix are unboxed, so a missing entry or a wrong type throws here,
            // while the entries read with "as" just become null.
            this.bMinGuiInstall = (bool)this.aState[StateConstants.MINGUI];
            FormIx = (int)this.aState[StateConstants.FORM_Ix];
            FormsToCall = this.aState[StateConstants.FORM_TO_CALL] as List<Type>;
            SerializeState = this.aState[StateConstants.XML_SERIALIZESTATE] as XMLHashSerialization;
            MainProductGuid = this.aState[StateConstants.MAINPRODUCTGUID] as string;
            CustomFormGuids = this.aState[StateConstants.CUSTOM_FORM_GUID] as List<KeyValuePair<string, string>>;
            mips = this.aState[StateConstants.INSTALLPROPERTYMANAGER] as ManageInstallProperties;
            FormSequenceToFollow = this.aState[StateConstants.FORM_SEQUENCE_TO_FOLLOW] as string;
            ResponseFileProperties = this.aState[StateConstants.RESPONSE_FILE_PROPERTIES] as Hashtable;
            re = this.aState[StateConstants.REPORTERRORS] as ReportErrors;
            // mingui, re and the other "as" reads stay null when their entries are missing; mingui
            // is null-checked before it is closed at the end.
            mingui = this.aState[StateConstants.MINGUIINSTANCE] as MinGuiForm;
            myOpts = this.aState[StateConstants.OPTIONS] as CInstallOptions;
            // tempIx starts equal to FormIx and serves as the restart position. The loop moves it
            // by ref alongside FormIx, and also when a form is removed, and its final value goes
            // to ProcessRebootDetails.
            bool CustomFormBack = false;
            int tempIx = FormIx;
            bool silentBreak = false;

            //for non-iswiaform scenario, while doing install, the sequence of install will not be known,
            //since iswiaform was not triggered so this check will make sure if no iswiaform means repairedflag=s and it should not remove the product
            if (Helper.DoingInstall(this.aState))
            {
              // The SILENTINSTALL entry must be a bool here. Only interactive installs are
              // checked, and a failure stops the run with ReturnValue 1.
              if (!(bool)aState[StateConstants.SILENTINSTALL])
              {
                if (!CheckReadyToInstallPrereqandProdIspresentInFormSequence())
                {
                  // When none of the component MSIs listed in the state is installed, the
                  // product's GUID folder files are removed before giving up.
                  if (IsMaintModeInstalled() == false)
                  {
                    new ArpEntries(this.aState).DeleteGuidFolderFiles();
                  }
                  ReturnValue = 1;
                  needToExecuteTheForms = false;
                }
              }
            }
            
            // Unlike the install check, this runs in silent mode too.
            if(Helper.DoingUpgrade(this.aState))
            {
                if (!CheckReadyToUpgradePrereqandProdIspresentInFormSequence())
                {
                    ReturnValue = 1;
                    needToExecuteTheForms = false;
                }
            }


            if(needToExecuteTheForms)
            DisplayFormsPresentInFormsSection(ref CustomFormBack, ref tempIx, ref silentBreak);

            // Runs after every path out of the loop, including a cancel; ProcessRebootDetails does
            // nothing itself once USERCANCELED is set.
            ProcessRebootDetails(tempIx);
            if (bMinGuiInstall)
            {
              if (mingui != null)
              {
                // Closes the mingui window only after both the forms and the reboot handling are
                // done.
                mingui.Close();
              }
            }
            
        }

        #endregion

        #region Reboot Or Shutdown

        /// <summary>
        /// Outcomes, in order. If USERCANCELED is present, nothing happens. If REBOOTREQUIRED is
        /// absent, the restart entries are deleted. If REBOOTREQUIRED is set during an install or
        /// upgrade, the method returns 3010 and deletes them. In any other mode the user is asked;
        /// acceptance saves the state and restart entries pointing at iRestartForm, then shuts down
        /// when the run is interactive.
        /// </summary>
        private void ProcessRebootDetails(int iRestartForm)
        {
            if (!aState.ContainsKey(StateConstants.USERCANCELED))
            {
                // Created before the branches because both delete paths use it.
                RegistryRun regRun = new RegistryRun(aState);
                if (aState.ContainsKey(StateConstants.REBOOTREQUIRED))
                {
                    if (!Helper.DoingInstall(aState) && !Helper.DoingUpgrade(aState))
                    {
                        // Starts false, so an exception while showing the dialog counts as a
                        // decline.
                        bool? DRBRebootDr = false;
                        if (!bMinGuiInstall)
                        {
                            try
                            {
                                // Repair and modify show the dialog on the current thread. Other
                                // modes, such as uninstall, use a new STA thread, which WPF
                                // windows need. Join blocks until that thread ends, so DRBRebootDr
                                // is set before it is read.
                                if (Helper.DoingRepair(aState) || Helper.DoingModify(aState))
                                {
                                    DRBRebootDr = DisplayRebootDialog();
                                }
                                else
                                {
                                    // The delegate writes the captured local DRBRebootDr, which is
                                    // read only after Join returns.
                                    Thread a = new Thread(delegate()
                                        {
                                            DRBRebootDr = DisplayRebootDialog();

                                        });

                                    a.SetApartmentState(ApartmentState.STA);
                                    // The dialog thread takes the resource culture, so the reboot
                                    // form's texts match the rest of the installer.
                                    a.CurrentUICulture = Resources.Culture;
                                    a.Start();
                                    a.Join();
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure in either display path is logged and leaves the answer
                                // false.
                                System.Diagnostics.Trace.WriteLine("Exception Caught in ProcessRebootDetails with message " + ex.Message, System.Diagnostics.TraceEventType.Warning.ToString());
                            }
                            
                        }
                        else
                        {
                            // Treated as accepted, but the bMinGuiInstall checks below then skip
                            // both the save and the shutdown, so nothing further happens in this
                            // mode.
                            DRBRebootDr = true;
                        }

                        // A pending NOFEATURECHANGE entry overrides the dialog's answer here.
                        bool? Result = GetDialogResult(DRBRebootDr);

                        if (Result == true)
                        {
                            if (!bMinGuiInstall)
                            {
                                // The serializer returns a table that replaces the field, so later
                                // reads see the returned object; the restart entries then record
                                // iRestartForm and the skip count.
                                this.aState = SerializeState.SerializeHashTable(this.aState);
                                SetRebootEntries(this.aState, iRestartForm, this.numOfSkips, this.MainProductGuid);
                            }
                            
                            // A silent run was restarted, or kept from restarting, by RebootInSilent.
                            if (!bMinGuiInstall && !(bool)aState[StateConstants.SILENTINSTALL])
                            {
                                // Interactive shutdown. A silent run already handled its own
                                // restart inside DisplayRebootDialog.
                                CommonUtil.ShutDown(aState[StateConstants.MAINPRODUCTNAME] as string, false);
                            }
                        }
                    }
                    else
                    {
                        // 3010 is the Windows Installer code for success with a reboot required.
                        // An install or upgrade reports that code instead of showing a reboot
                        // prompt.
                        this.ReturnValue = 3010;
                        System.Diagnostics.Trace.WriteLine("Deleting reboot entries ... Error success reboot required.", System.Diagnostics.TraceEventType.Information.ToString());
                        regRun.DeleteRebootEntries();
                    }
                }
                else
                {
                    // Nothing is pending, so the restart entries are removed and setup is not
                    // relaunched after the next boot.
                    System.Diagnostics.Trace.WriteLine("Setup Installation is complete. Delete the Registry entries.", System.Diagnostics.TraceEventType.Information.ToString());
                    System.Diagnostics.Trace.WriteLine("Deleting reboot entries ... Setup Installation is completed.", System.Diagnostics.TraceEventType.Information.ToString());
                    regRun.DeleteRebootEntries();
                }
            }
        }

        /// <summary>
        /// Displays the reboot form
        /// </summary>
        private bool? DisplayRebootDialog()
        {
            // SILENTINSTALL must be a bool entry, or this unboxing throws; the catch below then
            // makes the method return false.
            bool silentInstall = (bool)aState[StateConstants.SILENTINSTALL];

            bool? rebootingdr = false;
            try
            {
                // Gives this thread a dispatcher-backed synchronization context, so work the form
                // posts back lands on this thread's dispatcher.
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
                RebootForm fr = new RebootForm(this.aState);
                // Closing the form shuts this thread's dispatcher down at Background priority,
                // which is what ends the Dispatcher.Run below.
                fr.Closed += new EventHandler((s, e) =>
                    {
                        Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                    });


                // True when the form was created on this thread; the else branch marshals Show to
                // the form's own thread instead.
                if (fr.Dispatcher.CheckAccess())
                {
                    System.Diagnostics.Trace.WriteLine("Displaying Reboot Form with show dialog", System.Diagnostics.TraceEventType.Information.ToString());

                    if (!silentInstall && !bMinGuiInstall)
                    {
                        // Returns the window's DialogResult. Anything other than true is not
                        // acceptance in ProcessRebootDetails.
                        rebootingdr = fr.ShowDialog();

                    }
                    else if (silentInstall && !bMinGuiInstall)
                    {
                        RebootInSilent();
                        // Reported as accepted, so the state and the reboot entries are saved; the
                        // restart itself was RebootInSilent's to do.
                        rebootingdr = true;
                    }
                }
                else
                {
                    // Show returns no result, so on this branch rebootingdr keeps its initial
                    // false unless the silent case runs.
                    System.Diagnostics.Trace.WriteLine("Displaying Reboot Form with show", System.Diagnostics.TraceEventType.Information.ToString());

                    if (!silentInstall && !bMinGuiInstall)
                    {
                        fr.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(fr.Show));
                    }
                    else if (silentInstall && !bMinGuiInstall)
                    {
                        // Same silent handling as in the branch above.
                        RebootInSilent();
                        rebootingdr = true;
                    }
                }
                // Blocks until the dispatcher is shut down; only the Closed handler above requests
                // that, so the loop runs only when the form was shown.
                if (!silentInstall && !bMinGuiInstall)
                    System.Windows.Threading.Dispatcher.Run();
            }
            catch (Exception ex)
            {
                // Any failure is logged together with its stack trace and reported as a decline.
                System.Diagnostics.Trace.WriteLine("Exception caught in DisplayRebootDialog with message " + ex.Message, System.Diagnostics.TraceEventType.Warning.ToString());
                System.Diagnostics.Trace.WriteLine("Exception with stack trace" + ex.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
                rebootingdr = false;
            }
            return rebootingdr;
        }

        /// <summary>
        /// Does the reboot in silent mode
        /// </summary>
        private void RebootInSilent()
        {
            // SILENTINSTALLNOREBOOT is optional; when it is absent, the machine is restarted.
            bool noreboot = false;
            if (aState.ContainsKey(StateConstants.SILENTINSTALLNOREBOOT))
            {
                noreboot = (bool)aState[StateConstants.SILENTINSTALLNOREBOOT];
            }
            if (noreboot == false)
            {
                System.Diagnostics.Trace.WriteLine("Rebooting the machine in silentmode", System.Diagnostics.TraceEventType.Information.ToString());
                    // The second argument is true here and false for the interactive shutdown in
                    // ProcessRebootDetails.
                    CommonUtil.ShutDown(aState[StateConstants.MAINPRODUCTNAME] as string, true);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Supressing reboot as no reboot is requested in silentmode", System.Diagnostics.TraceEventType.Information.ToString());
            }
        }
        #endregion

        #region Display Of Forms

        /// <summary>
        /// To Display the forms present in Form Sequence Section
        /// </summary>
        /// <param name="CustomFormBack"></param>
        /// <param name="iRestartForm"></param>
        /// <param name="silentBreak"></param>
        private void DisplayFormsPresentInFormsSection(ref bool CustomFormBack, ref int iRestartForm, ref bool silentBreak)
        {

            // Ends when FormIx reaches the list count, or earlier: by return on a cancel, on a
            // missing result or on silentBreak, or by break when the return-later option is set.
            while (this.FormIx < this.FormsToCall.Count)
            {

                Type ToCall = this.FormsToCall[this.FormIx];
                // NGProgressForm may be swapped for the plain ProgressForm before anything else
                // sees the type.
                ToCall = NGProgressFormProcessCheck(ToCall);

                // Written before construction, so the form can read its own position from the
                // table.
                this.aState[StateConstants.FORMINDEX] = this.FormIx;
                // Every form type needs a public constructor taking a single Hashtable, otherwise
                // Activator.CreateInstance throws MissingMethodException.
                object[] par = { aState };
                object frm = null;
                Window ToRun = null;
                

                System.Windows.Forms.Form WinformToRun = null;
                bool? dr = false;

                bool DontShow = false;
                bool SkipThisFormOnce = false;
                //By default it is set true
                bool CustomFormShow = true;
                // For a type named "SetupForm" in module "Custom.dll" this gives
                // "SetupForm:Custom.dll", which CustomFormGuids keys are matched against as
                // substrings.
                string spec = ToCall.Name + ":" + ToCall.Assembly.ManifestModule.Name.ToString();

                CustomFormShow = CheckCustomFormDisplay(CustomFormShow, spec);

                // Published on every pass, even for forms that are then skipped, so forms and the
                // reboot code always see the current restart index and skip count.
                aState[StateConstants.ISTARTFORM] = iRestartForm;
                aState[StateConstants.NUMOFSKIPS] = this.numOfSkips;

                
                // A form filtered out by CheckCustomFormDisplay is never created, so frm stays
                // null and both skip flags stay false.
                if (CustomFormShow)
                {

                    SetLocalizationDetails(ToCall.Assembly.GetName().Name);
                    System.Diagnostics.Trace.WriteLine("Creating " + ToCall.Name, System.Diagnostics.TraceEventType.Information.ToString());
                    frm = Activator.CreateInstance(ToCall, par);
                    ToRun = frm as Window;
                    WinformToRun = frm as System.Windows.Forms.Form;

                    // The constructor may add SKIPTHISFORM or "skipthisformonce" to the table;
                    // both are read right after it runs.
                    DontShow = aState.ContainsKey(StateConstants.SKIPTHISFORM);
                    SkipThisFormOnce = aState.ContainsKey("skipthisformonce");
                    System.Diagnostics.Trace.WriteLine(ToCall.Name + " DontShow is " + DontShow.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
                }

                // This flag moves back one form instead of showing this one, and it is removed so
                // it acts once. From FormIx 3 the next pass creates form 2. At FormIx 0 the same
                // form is created again, this time without the flag unless its constructor sets it
                // again.
                if (SkipThisFormOnce)
                {
                    if (FormIx > 0)
                    {
                        FormIx--;
                        iRestartForm--;
                    }
                    aState.Remove("skipthisformonce");

                }
                else if (DontShow || !CustomFormShow)
                {
                    // Hidden forms are not shown. ProcessFormNavigation removes them or steps past
                    // them and returns the new restart index.
                    iRestartForm = ProcessFormNavigation(ref CustomFormBack, iRestartForm, DontShow, CustomFormShow);
                }
                else
                {

                    if (Helper.DoingInstall(aState) || Helper.DoingUpgrade(aState))
                    {
                        if (bMinGuiInstall == false && myOpts != null && myOpts.ReadyToInstallPrereqandProd)
                        {
                            if (string.Compare(ToCall.Name, "NegativePrerequisitesForm", System.StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                //in the case of ReadyToInstallPrereqandProd = true don't update the sequence of navigation because for progress form position will update the form sequence to allow back functionality.
                                aState[StateConstants.ISTARTFORM] = iRestartForm;
                                aState[StateConstants.NUMOFSKIPS] = this.numOfSkips;
                            }
                        }
                    }

                    if (Helper.DoingModify(aState))
                    {
                        if (bMinGuiInstall == false && myOpts != null && myOpts.ReadyToInstallPrereqandProd)
                        {
                            if (string.Compare(ToCall.Name, "FeatureForm", System.StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                //in the case of ReadyToInstallPrereqandProd = true don't update the sequence of navigation because for progress form position will update the form sequence to allow back functionality.
                                aState[StateConstants.ISTARTFORM] = iRestartForm;
                                aState[StateConstants.NUMOFSKIPS] = this.numOfSkips;
                            }
                        }
                    }

                    // Fills dr and may set silentBreak; CustomFormBack is cleared whenever a
                    // window is actually shown.
                    DisplayForm(ref CustomFormBack, ref silentBreak, ToCall, frm, ToRun, ref dr, WinformToRun);

                    // GetDialogResult lets a pending NOFEATURECHANGE entry replace the form's
                    // result, once.
                    bool? Result = GetDialogResult(dr);


                    // False means cancel. In an interactive run USERCANCELED is set, so
                    // ProcessRebootDetails later does nothing, and the cancel form is shown unless
                    // ISRETURNLATER is set. In a silent run USERCANCELED is not set, and the code
                    // is -1.
                    if (Result == false)
                    {
                        if (!(bool)aState[StateConstants.SILENTINSTALL])
                        {
                            aState[StateConstants.USERCANCELED] = "true";
                            if (aState[StateConstants.ISRETURNLATER] != null)     // Do not canncel if return later option is displayed
                            { 
                                // With return later set, the loop is left without the cancel form,
                                // and reboot handling then does nothing because USERCANCELED is
                                // already set.
                                break;
                            }
                            
                            CanceledForm cnfrm = new CanceledForm(this.aState);
                            cnfrm.ShowDialog();
                        }
                        else
                        {
                            // Silent cancel: the code is -1 and no cancel form is shown; reboot
                            // handling still runs normally afterwards.
                            this.ReturnValue = -1;
                        }
                        return;
                    }
                    else if (!dr.HasValue)    // when silentcall return no value
                    {
                        // Reached when the form gave no result, for example when SilentCall
                        // returned null or ObjectCall returned a value that is not a bool. Only
                        // the silentBreak case sets a return code; otherwise the loop just stops.
                        if (silentBreak)
                        {
                            System.Diagnostics.Trace.WriteLine("Returned result is silentBreak.", System.Diagnostics.TraceEventType.Warning.ToString());
                            this.ReturnValue = -1;
                            return;
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("Returned dialog result is ignore", System.Diagnostics.TraceEventType.Warning.ToString());
                            return;
                        }
                    }
                    else
                    {

                        // A form asks to go back by setting BACK to the string "true"; a value
                        // that is not a string makes this cast throw. Going back sets
                        // CustomFormBack, so hidden forms met on the way keep moving backward, and
                        // index 0 stays where it is.
                        if ((string)this.aState[StateConstants.BACK] == "true")
                        {
                            this.aState.Remove(StateConstants.BACK);
                            CustomFormBack = true;
                            if (this.FormIx > 0)
                            {
                                this.FormIx--;
                                iRestartForm--;
                            }

                      
                        }
                        else
                        {                            
                            // Moving forward resets BACK to "false", so a stale "true" cannot send
                            // the next form back.
                            this.FormIx++;
                            iRestartForm++;                                                        

                            this.aState[StateConstants.BACK] = "false";
                        }
                       
                        if (silentBreak)
                        {
                            System.Diagnostics.Trace.WriteLine("Returned result is silentBreak.So setting the return value to -1", System.Diagnostics.TraceEventType.Warning.ToString());
                            this.ReturnValue = -1;
                            return;
                        }

                        // Cleared after the first completed form, so only the form that a restart
                        // resumes at sees RESTARTEDONREBOOT.
                        if (this.aState.ContainsKey(StateConstants.RESTARTEDONREBOOT))
                        {
                            this.aState.Remove(StateConstants.RESTARTEDONREBOOT);
                        }

                    }
                }
            } // while loop

        }
        
        /// <summary>
        /// To set the Localization entries
        /// </summary>
        /// <param name="assemblyName"></param>
        private void SetLocalizationDetails(string assemblyName)
        {
            // OPTIONS must hold a CInstallOptions; this method makes no null check.
            CInstallOptions opt =this.aState[StateConstants.OPTIONS] as CInstallOptions ;
            if (opt.SupportLocalization)
            {
                LocalizationSupport.CloseLocalizationInstance();
                // Points resources at the form's own assembly name, inside the folder of the
                // running assembly, then reopens the localization instance with the installer's
                // language, so each form loads its texts from its own resource set.
                LocalizationSupport.resourceFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName);
                LocalizationSupport.Culture = this.aState[StateConstants.INSTALLLOCALIZEDLANGUAGE] as string;
                LocalizationSupport.AssemblyName = assemblyName;
                LocalizationSupport.GetLocalizationSupportInstance();
            }
        }        

        /// <summary>
        /// Check if msi is installed
        /// </summary>
        /// <param name="msiGuid"></param>
        /// <returns></returns>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private bool CheckIfMsiInstalled(string msiGuid)
        {
            // Only InstallState.Default counts as installed here, while IsProductInstalled also
            // accepts Local.
            return Installer.QueryProductState(msiGuid) == InstallState.Default;
        }

        /// <summary>
        /// Check whether any of the component msi is installed
        /// </summary>
        /// <returns></returns>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private bool IsMaintModeInstalled()
        {
             // A missing list means not installed; Any stops at the first installed product.
             List<string> listMsiProdGuids = this.aState[StateConstants.LISTMSIPRODUCTGUIDS] as List<string>;
             return listMsiProdGuids != null && listMsiProdGuids.Any(guid => CheckIfMsiInstalled(guid));
        }

        /// <summary>
        /// checks whether RTI, RTIWPRODorRTIWPREREQ form present or not
        /// </summary> 
        private bool CheckReadyToInstallPrereqandProdIspresentInFormSequence()
        {
            // With ReadyToInstallPrereqandProd true, the sequence passes only when it holds
            // ReadyToInstallWithPrerequisitesForm and not ReadyToInstallForm. With it false, it
            // passes only when it holds ReadyToInstallForm and not the prerequisites form. Each
            // failing case shows one error box and returns false; with no options object the
            // method returns true.
            bool isNotNegative = true;
            bool bReadyToInstallForm = false;
            bool bReadyToInstallPrereqandProd = false;
            bool bReadyToUpgradeForm = false;
            bool bReadyToUpgradePrereqandProd = false;

            LocalizedStrings l = null;

            l = this.aState[StateConstants.LOCALIZECLASS] as LocalizedStrings;

            CheckWhichFormIsPresent(ref bReadyToInstallForm, ref bReadyToInstallPrereqandProd);
            CheckSetupXmlHasUpgradeForm(ref bReadyToUpgradeForm, ref bReadyToUpgradePrereqandProd);

            if (myOpts != null && myOpts.ReadyToInstallPrereqandProd)
            {
                // Both forms present is caught first. The else-if then reduces to the
                // prerequisites form being absent, because the plain form together with the
                // prerequisites form has already matched here.
                if (bReadyToInstallForm & bReadyToInstallPrereqandProd)
                {
                    string errorString = string.Empty;

                    // The localization instance is asked first; LocalizedStrings is used only when
                    // that text is empty and the object exists.
                    errorString = support.GetLocalizedString("ReadyToInstallErrorBothFormPresent");

                    if (l != null && string.IsNullOrEmpty(errorString))
                    {
                        errorString = l.GetLocalizedTextFor("ReadyToInstallErrorBothFormPresent");
                    }

                    // The message box is given the current localization culture before it is
                    // shown.
                    IxtaVan.ViewModels.DisplayMessageBox.CurrentCulture = LocalizationSupport.Culture;
                    IxtaVan.ViewModels.DisplayMessageBox.Show(
                        errorString, "Installation",
                        IxtaVan.ViewModels.DisplayMessageBoxButton.OK, IxtaVan.ViewModels.DisplayMessageBoxImage.Error);
                    Trace.WriteLine("The ReadyToInstall form should not be included in the form sequence when ReadyToInstallPreReq= true.");
                    isNotNegative = false;
                }
                else if (!bReadyToInstallPrereqandProd || bReadyToInstallForm)
                {
                    string errorString = string.Empty;

                    errorString = support.GetLocalizedString("ReadyToInstallPreReqError");

                    if (l != null && string.IsNullOrEmpty(errorString))
                    {
                        errorString = l.GetLocalizedTextFor("ReadyToInstallPreReqError");
                    }

                    IxtaVan.ViewModels.DisplayMessageBox.CurrentCulture = LocalizationSupport.Culture;
                    IxtaVan.ViewModels.DisplayMessageBox.Show(
                        errorString, "Installation",
                        IxtaVan.ViewModels.DisplayMessageBoxButton.OK, IxtaVan.ViewModels.DisplayMessageBoxImage.Error);
                    isNotNegative = false;
                }
            }
            else if (myOpts != null && !myOpts.ReadyToInstallPrereqandProd)
            {
                // The same rule mirrored: here only the plain form alone is valid, so the else-if
                // fails whenever the plain form is missing or the prerequisites form is present.
                if ((bReadyToInstallForm) & (bReadyToInstallPrereqandProd))
                {
                    string errorString = string.Empty;

                    errorString = support.GetLocalizedString("ReadyToInstallPreReqErrorNotRequired");

                    if (l != null && string.IsNullOrEmpty(errorString))
                    {
                        errorString = l.GetLocalizedTextFor("ReadyToInstallPreReqErrorNotRequired");
                    }

                    IxtaVan.ViewModels.DisplayMessageBox.CurrentCulture = LocalizationSupport.Culture;
                    IxtaVan.ViewModels.DisplayMessageBox.Show(
                        errorString, "Installation",
                        IxtaVan.ViewModels.DisplayMessageBoxButton.OK, IxtaVan.ViewModels.DisplayMessageBoxImage.Error);
                    Trace.WriteLine("The ReadyToInstallPrereq form should not be included in the form sequence when ReadyToInstallPreReq= false.");
                    isNotNegative = false;
                }
                else if (!(bReadyToInstallForm) || (bReadyToInstallPrereqandProd))
                {
                    string errorString = string.Empty;

                    errorString = support.GetLocalizedString("ReadyToInstallError");

                    if (l != null && string.IsNullOrEmpty(errorString))
                    {
                        errorString = l.GetLocalizedTextFor("ReadyToInstallError");
                    }
                    IxtaVan.ViewModels.DisplayMessageBox.CurrentCulture = LocalizationSupport.Culture;
                    IxtaVan.ViewModels.DisplayMessageBox.Show(
                        errorString, "Installation",
                        IxtaVan.ViewModels.DisplayMessageBoxButton.OK, IxtaVan.ViewModels.DisplayMessageBoxImage.Error);
                    isNotNegative = false;
                }
            }
            
            return isNotNegative;
        }

        /// <summary>
        /// Applies the install check's rules to ReadyToUpgradeForm and
        /// ReadyToUpgradeWithPrerequisitesForm. It keys on the same ReadyToInstallPrereqandProd
        /// option, read from the table rather than from the myOpts field.
        /// </summary>
        private bool CheckReadyToUpgradePrereqandProdIspresentInFormSequence()
        {
            CInstallOptions opt = null;
            bool isNotNegative = true;
            bool bReadyToUpgradeForm = false;
            bool bReadyToUpgradePrereqandProd = false;

            opt = this.aState[StateConstants.OPTIONS] as CInstallOptions;

            LocalizedStrings l = null;

            l = this.aState[StateConstants.LOCALIZECLASS] as LocalizedStrings;

            CheckSetupXmlHasUpgradeForm(ref bReadyToUpgradeForm, ref  bReadyToUpgradePrereqandProd);

            if (opt != null && opt.ReadyToInstallPrereqandProd)
            {
                if (bReadyToUpgradeForm & bReadyToUpgradePrereqandProd)
                {
                    string errorString = string.Empty;

                    errorString = support.GetLocalizedString("ReadyToUpgradeErrorBothFormPresent");

                    if (l != null && string.IsNullOrEmpty(errorString))
                    {
                        errorString = l.GetLocalizedTextFor("ReadyToUpgradeErrorBothFormPresent");
                    }

                    IxtaVan.ViewModels.DisplayMessageBox.CurrentCulture = LocalizationSupport.Culture;
                    IxtaVan.ViewModels.DisplayMessageBox.Show(
                        errorString, "Installation",
                        IxtaVan.ViewModels.DisplayMessageBoxButton.OK, IxtaVan.ViewModels.DisplayMessageBoxImage.Error);
                    Trace.WriteLine("The ReadyToUpgrade form should not be included in the form sequence when ReadyToInstallPreReq= true.");
                    isNotNegative = false;
                }
                else if (!bReadyToUpgradePrereqandProd || bReadyToUpgradeForm)
                {
                    string errorString = string.Empty;

                    errorString = support.GetLocalizedString("ReadyToUpgradePreReqError");

                    if (l != null && string.IsNullOrEmpty(errorString))
                    {
                        errorString = l.GetLocalizedTextFor("ReadyToUpgradePreReqError");
                    }

                    IxtaVan.ViewModels.DisplayMessageBox.CurrentCulture = LocalizationSupport.Culture;
                    IxtaVan.ViewModels.DisplayMessageBox.Show(
                        errorString, "Installation",
                        IxtaVan.ViewModels.DisplayMessageBoxButton.OK, IxtaVan.ViewModels.DisplayMessageBoxImage.Error);

                    isNotNegative = false;
                }
            }
            else if (opt != null && !opt.ReadyToInstallPrereqandProd)
            {
                if ((bReadyToUpgradeForm) & (bReadyToUpgradePrereqandProd))
                {
                    string errorString = string.Empty;

                    errorString = support.GetLocalizedString("ReadyToUpgradePreReqErrorNotRequired");

                    if (l != null && string.IsNullOrEmpty(errorString))
                    {
                        errorString = l.GetLocalizedTextFor("ReadyToUpgradePreReqErrorNotRequired");
                    }

                    IxtaVan.ViewModels.DisplayMessageBox.CurrentCulture = LocalizationSupport.Culture;
                    IxtaVan.ViewModels.DisplayMessageBox.Show(
                        errorString, "Installation",
                        IxtaVan.ViewModels.DisplayMessageBoxButton.OK, IxtaVan.ViewModels.DisplayMessageBoxImage.Error);
                    
                    Trace.WriteLine("The ReadyToUpgradePrereq form should not be included in the form sequence when ReadyToInstallPreReq= false.");
                    isNotNegative = false;
                }
                else if (!(bReadyToUpgradeForm) || (bReadyToUpgradePrereqandProd))
                {
                    string errorString = string.Empty;

                    errorString = support.GetLocalizedString("ReadyToUpgradeError");

                    if (l != null && string.IsNullOrEmpty(errorString))
                    {
                        errorString = l.GetLocalizedTextFor("ReadyToUpgradeError");
                    }

                    IxtaVan.ViewModels.DisplayMessageBox.CurrentCulture = LocalizationSupport.Culture;
                    IxtaVan.ViewModels.DisplayMessageBox.Show(
                        errorString, "Installation",
                        IxtaVan.ViewModels.DisplayMessageBoxButton.OK, IxtaVan.ViewModels.DisplayMessageBoxImage.Error);

                    isNotNegative = false;
                }
            }

            return isNotNegative;

        }


        /// <summary>
        /// Matches simple type names case-insensitively and stops once both forms are found. It
        /// only ever sets flags to true, so callers pass them in as false.
        /// </summary>
        private void CheckWhichFormIsPresent(ref bool bReadyToInstallForm, ref bool bReadyToInstallPrereqandProd)
        {
            for (int j = 0; j < this.FormsToCall.Count; j++)
            {
                Type ToCall = this.FormsToCall[j];
                if (string.Compare(ToCall.Name, "ReadyToInstallForm", System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    bReadyToInstallForm = true;
                }
                else if (string.Compare(ToCall.Name, "ReadyToInstallWithPrerequisitesForm", System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    bReadyToInstallPrereqandProd = true;
                }
                if (bReadyToInstallForm & bReadyToInstallPrereqandProd)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The same scan as CheckWhichFormIsPresent, for the two upgrade forms.
        /// </summary>
        private void CheckSetupXmlHasUpgradeForm(ref bool bReadyToUpgradeForm, ref bool bReadyToUpgradePrereqandProd)
        {

            for (int j = 0; j < this.FormsToCall.Count; j++)
            {
                Type ToCall = this.FormsToCall[j];
                if (string.Compare(ToCall.Name, "ReadyToUpgradeForm", System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    bReadyToUpgradeForm = true;
                }
                else if (string.Compare(ToCall.Name, "ReadyToUpgradeWithPrerequisitesForm", System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    bReadyToUpgradePrereqandProd = true;
                }

                if (bReadyToUpgradeForm & bReadyToUpgradePrereqandProd)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Uninstall and repair, modify, and every other mode each have their own rules. In the
        /// default branch, a form whose spec matches a key is hidden unless a feature checked for
        /// install, or a product being upgraded, has a GUID in that key's value. Forms matching no
        /// key keep the incoming value, which the caller passes as true.
        /// </summary>
        private bool CheckCustomFormDisplay(bool CustomFormShow, string customFormName)
        {

            if (Helper.DoingUnInstall(aState) || Helper.DoingRepair(aState))
            {
                CustomFormShow = CheckForCustomFormInUninstallRepair(customFormName);
            }
            else if (Helper.DoingModify(aState))
            {
                CustomFormShow = CheckForCustomFormDuringModify(customFormName);
            }
            else
            {
                foreach (KeyValuePair<string, string> k in this.CustomFormGuids)
                {
                    if (customFormName.Contains(k.Key))
                    {
                        CustomFormShow = false;
                        //Checking the bundles in Featurenodes
                        FeatureCollection fcollection = this.aState[StateConstants.LISTFEATURENODES] as FeatureCollection;
                        // LISTFEATURENODES is read only after a key matches, and it must then hold
                        // a collection.
                        foreach (FeatureNode f in fcollection)
                        {
                            if (f.MSIProdGuid != null && k.Value.ToString().Contains(f.MSIProdGuid) && f.SelectedState == FeatureNode.SelectedStates.CheckedForInstall)
                            {
                                CustomFormShow = true;
                                break;
                            }
                        }

                        if (CustomFormShow == false)
                        {
                            //Checking the bundles in productstobeupgraded
                            if (aState.ContainsKey(StateConstants.PRODUCTSBEINGUPGRADED))
                            {
                                // Products being upgraded also reveal the form when their
                                // upgrading product code appears in the key's value.
                                List<AnInstalledProduct> tmpProductbeinguprgadedList = aState[StateConstants.PRODUCTSBEINGUPGRADED] as List<AnInstalledProduct>;
                                foreach (AnInstalledProduct a in tmpProductbeinguprgadedList)
                                {
                                    string productCode = a.UpgradingProductCode;
                                    if (k.Value.ToString().Contains(productCode))
                                    {
                                        CustomFormShow = true;
                                        break;
                                    }
                                }
                            }

                        }
                        // Stops at the first key that reveals the form; a key that hides it still
                        // lets a later matching key reveal it.
                        if (CustomFormShow)
                        {
                            break;
                        }
                    }
                }
            }
            return CustomFormShow;
        }


        /// <summary>
        /// CheckForCustomFormDuringModify handles the scenario of not showing the custom form for bundles/products that were not selected
        /// </summary>
        /// <param name="customFormName"></param>
        /// <returns></returns>
        public bool CheckForCustomFormDuringModify(string customFormName)
        {
            // In modify mode, a matching form shows only when a feature added or removed in this
            // session has a GUID in the key's value. Added features are checked first, and the
            // removed list may be absent.
            bool CustomFormShow = true;
            FeatureCollection FeatureNodesAdded = this.aState[StateConstants.FEATURENODESADDED] as FeatureCollection;
            FeatureCollection FeatureNodesRemoved = this.aState[StateConstants.FEATURENODESREMOVED] as FeatureCollection;
            System.Diagnostics.Trace.WriteLine("By default, Form :" + customFormName + " has customformshow set to true during modify", System.Diagnostics.TraceEventType.Information.ToString());
            foreach (KeyValuePair<string, string> k in this.CustomFormGuids)
            {
                if (customFormName.Contains(k.Key))
                {
                    System.Diagnostics.Trace.WriteLine("Custom Form " + customFormName + " exists in custom form guids and setting CustomFormShow to false ", System.Diagnostics.TraceEventType.Information.ToString());
                    CustomFormShow = false;
                    //added features to perform install/repair

                    foreach (FeatureNode f in FeatureNodesAdded) // this will remove duplicate forms that are showing up
                    {
                        System.Diagnostics.Trace.WriteLine("Checking for guid " + f.MSIProdGuid + " of feature " + f.FeatureName + " in custom form guids value " + k.Value.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
                        if (f.MSIProdGuid != null && k.Value.ToString().Contains(f.MSIProdGuid))
                        {
                            System.Diagnostics.Trace.WriteLine("guid " + f.MSIProdGuid + " is present in custom form guids value", System.Diagnostics.TraceEventType.Information.ToString());
                            CustomFormShow = true;
                            System.Diagnostics.Trace.WriteLine("customfromshow set to true for the feature : " + f.FeatureName, System.Diagnostics.TraceEventType.Information.ToString());
                            break;
                        }
                    }
                    //removed features to perform uninstall / change state of the feature to Available in modify mode
                    if (!CustomFormShow)
                    {
                        if (FeatureNodesRemoved != null)
                        {
                            foreach (FeatureNode f in FeatureNodesRemoved)
                            {
                                System.Diagnostics.Trace.WriteLine("Checking for guid " + f.MSIProdGuid + " of feature " + f.FeatureName + " in custom form guids value " + k.Value.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
                                if (f.MSIProdGuid != null && k.Value.ToString().Contains(f.MSIProdGuid))
                                {
                                    System.Diagnostics.Trace.WriteLine("guid " + f.MSIProdGuid + " is present in custom form guids value", System.Diagnostics.TraceEventType.Information.ToString());
                                    CustomFormShow = true;
                                    System.Diagnostics.Trace.WriteLine("customfromshow set to true for the feature : " + f.FeatureName, System.Diagnostics.TraceEventType.Information.ToString());
                                    break;
                                }


                            }
                        }
                    }
                    if (CustomFormShow)
                    {
                        break;
                    }
                }
            }
            return CustomFormShow;

        }

        /// <summary>
        /// CheckForCustomFormInUninstallRepair handles the scenario of not showing the custom form for bundles/products that were uninstall or are not installed
        /// </summary>
        /// <param name="customFormName"></param>
        /// <returns></returns>
        public bool CheckForCustomFormInUninstallRepair(string customFormName)
        {
            // For each matching key, the features are scanned for one whose GUID is in the key's
            // value. If the run is for the main product, the form shows when that product is
            // installed. It is hidden again for an independent component unless repairing, and
            // revealed again if the product was uninstalled in this run; the scan then stops. If
            // the run is for the component that owns the feature, the form shows.
            bool CustomFormShow = true;
            ArpEntries a = new ArpEntries(aState);
            string CompProductGuid = aState[StateConstants.COMPONENTPRODUCTGUID] as string;
            FeatureCollection fcolln = this.aState[StateConstants.LISTFEATURENODES] as FeatureCollection;

            System.Diagnostics.Trace.WriteLine("by default Form " + customFormName + " customformshow to true during uninstall", System.Diagnostics.TraceEventType.Information.ToString());
            foreach (KeyValuePair<string, string> k in this.CustomFormGuids)
            {
                if (customFormName.Contains(k.Key))
                {
                    System.Diagnostics.Trace.WriteLine("Custom Form " + customFormName + " exists in custom form guids and setting CustomFormShow to false ", System.Diagnostics.TraceEventType.Information.ToString());
                    CustomFormShow = false;
                    foreach (FeatureNode f in fcolln) // this will remove duplicate forms that are showing up
                    {
                        System.Diagnostics.Trace.WriteLine("Checking for guid " + f.MSIProdGuid + " of feature " + f.FeatureName + " in custom form guids value " + k.Value.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
                        if (f.MSIProdGuid != null && k.Value.ToString().Contains(f.MSIProdGuid))
                        {
                            System.Diagnostics.Trace.WriteLine("Guid " + f.MSIProdGuid + " conatins in custom form guids value", System.Diagnostics.TraceEventType.Information.ToString());
                            // Example: when uninstalling the main product after a feature's MSI is
                            // already gone, IsProductInstalled gives false. If that GUID is listed
                            // in UINSTALLEDPRODUCTGUIDS, the check further down turns the form
                            // back on.
                            if (CompProductGuid != null && CompProductGuid.ToString() == aState[StateConstants.MAINPRODUCTGUID].ToString())
                            {
                                if (IsProductInstalled(f.MSIProdGuid))
                                {
                                    System.Diagnostics.Trace.WriteLine("Component guid " + CompProductGuid.ToString() + " is maniproduct guid so setting customfromshow to true as this product is installed", System.Diagnostics.TraceEventType.Information.ToString());
                                    CustomFormShow = true;
                                }
                                else
                                {
                                    System.Diagnostics.Trace.WriteLine("Product with guid " + f.MSIProdGuid + " is not installed", System.Diagnostics.TraceEventType.Information.ToString());
                                }

                                // Either the feature's own flag or a registry record for its owner
                                // marks it as independent.
                                if (f.IsIndependentComponent || (a.IsIndependentComponentGUIDPresentInRegistry(f.OwnerGuid)))
                                {
                                    if (!(Helper.DoingRepair(aState)))
                                    {
                                        System.Diagnostics.Trace.WriteLine("Guid " + f.MSIProdGuid + " is having independent component to true or it has found an entry in registry so setting customfromshow to false", System.Diagnostics.TraceEventType.Information.ToString());
                                        CustomFormShow = false;
                                    }

                                }

                                if (!CustomFormShow)
                                {
                                    if (CheckForJustNowUninstalledProduct(f.MSIProdGuid))
                                    {
                                        System.Diagnostics.Trace.WriteLine("Guid " + f.MSIProdGuid + " is having just now uninstalled so setting customfromshow to true", System.Diagnostics.TraceEventType.Information.ToString());
                                        CustomFormShow = true;
                                    }

                                }
                                break;
                            }

                            else if (CompProductGuid != null && CompProductGuid.ToString() == f.OwnerGuid)
                            {
                                // Reached only when the GUID matched and the run is not for the
                                // main product; a run for neither the main product nor this owner
                                // passes the feature over and continues the scan.
                                System.Diagnostics.Trace.WriteLine("Component guid " + CompProductGuid.ToString() + " is not maniproduct guid so setting customfromshow to true", System.Diagnostics.TraceEventType.Information.ToString());
                                CustomFormShow = true;
                                break;
                            }

                        }
                    }
                    if (CustomFormShow)
                    {
                        break;
                    }
                }
            }
            return CustomFormShow;

        }

        /// <summary>
        /// Checks whether the product is installed or not
        /// </summary>
        /// <param name="msiGuid"></param>
        /// <returns></returns>
        private bool IsProductInstalled(string msiGuid)
        {
            // Default or Local from Windows Installer counts as installed.
            bool IsProductInstalled = false;
            InstallState productstate = Installer.QueryProductState(msiGuid);
            if (productstate == InstallState.Default || productstate == InstallState.Local)
            {
                IsProductInstalled = true;
            }
            return IsProductInstalled;

        }

        /// <summary>
        /// Check whether the product is uninstalled and product guids present in uninstalledproductguids
        /// </summary>
        /// <param name="msiguid"></param>
        /// <returns></returns>
        private bool CheckForJustNowUninstalledProduct(string msiguid)
        {
            // True only during uninstall, and only for a GUID listed in UINSTALLEDPRODUCTGUIDS.
            bool JustNowUnInstalled = false;
            if (Helper.DoingUnInstall(aState))
            {
                List<string> UninstalledProducts = this.aState[StateConstants.UINSTALLEDPRODUCTGUIDS] as List<string>;
                if (UninstalledProducts != null && UninstalledProducts.Count > 0)
                {
                    foreach (string mpguid in UninstalledProducts)
                    {
                        // string.Compare with two strings is case-sensitive, so GUIDs must match
                        // in letter case as stored.
                        if (string.Compare(msiguid, mpguid) == 0)
                        {
                            System.Diagnostics.Trace.WriteLine("Product guid " + msiguid + " found in uninstalledproductguids.So Setting justnowuninstalled to true", System.Diagnostics.TraceEventType.Information.ToString());
                            JustNowUnInstalled = true;
                            break;
                        }
                    }
                }
            }
            return JustNowUnInstalled;
        }

        /// <summary>
        /// Specifies how the form should be shown
        /// </summary>
        private void DisplayForm(ref bool CustomFormBack, ref bool silentBreak,
            Type ToCall, object frm, Window ToRun, ref bool? dr, System.Windows.Forms.Form WinformToRun = null)
        {
            // Silent when the SilentInstall install property is "true" or the sequence is one of
            // the silent install, maintenance or upgrade sequences. The silent uninstall sequence
            // has its own branch, which skips response properties and silentBreak.
            if (mips.GetInstallProperty("Install.SilentInstall") == "true"
                || FormSequenceToFollow == "silentforms"
                || FormSequenceToFollow == "silentmaintforms"
                || FormSequenceToFollow == "silentupgradeforms"
                || FormSequenceToFollow == "silentinstallupgradeforms")
            {
                // Only public instance properties declared on the form type itself are filled,
                // each with its string value. Example: a response entry "SetupForm.Mode" with
                // value "Full" sets frm.Mode to "Full", so such properties must accept a string.
                foreach (PropertyInfo v in ToCall.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    string p = ToCall.Name + "." + v.Name;
                    Trace.WriteLine("Looking for property " + p, System.Diagnostics.TraceEventType.Information.ToString());
                    object prop = ResponseFileProperties[p];
                    if (prop != null)
                    {
                        string propV = prop.ToString();
                        Trace.WriteLine("Invoking " + v.Name, System.Diagnostics.TraceEventType.Information.ToString());
                        // A value that cannot be assigned makes InvokeMember throw, and nothing in
                        // this method catches it.
                        ToCall.InvokeMember(v.Name, BindingFlags.SetProperty, null, frm, new object[] { propV });
                    }
                }
                Trace.WriteLine("Invoking " + frm.ToString() + " SilentCall ", System.Diagnostics.TraceEventType.Information.ToString());
                // A null from SilentCall sets silentBreak; the loop then returns with ReturnValue
                // -1.
                dr = InvokeSilentCallMethod(ToCall, frm, dr);
                if (dr == null)
                {
                    silentBreak = true;
                    return;
                }
            }
            else if (FormSequenceToFollow == "silentuninstallforms")
            {
                Trace.WriteLine("Invoking Silent Uninstall " + frm.ToString() + " SilentCall ", System.Diagnostics.TraceEventType.Information.ToString());
                // A null here is returned as it is, without silentBreak, so the loop stops with no
                // return code set.
                dr = InvokeSilentCallMethod(ToCall, frm, dr);
            }
            else if (ToRun != null)
            {
                Trace.WriteLine("Showing form " + ToRun.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
                // Cleared when a form really shows, so backward movement over hidden forms stops
                // at a visible one.
                CustomFormBack = false;

                dr = ToRun.ShowDialog();

            }
            else if (WinformToRun != null)
            {

                Trace.WriteLine("Showing WIN form " + WinformToRun.Name, System.Diagnostics.TraceEventType.Information.ToString());
                CustomFormBack = false;


                // OK and Yes map to true, and Cancel and No to false. Any other result leaves dr
                // at the false the caller passed in, so it also ends the run as a cancel.
                System.Windows.Forms.DialogResult wr = WinformToRun.ShowDialog();
                if (wr == System.Windows.Forms.DialogResult.OK || wr == System.Windows.Forms.DialogResult.Yes)
                    dr = true;
                if (wr == System.Windows.Forms.DialogResult.Cancel || wr == System.Windows.Forms.DialogResult.No)
                {
                    dr = false;
                    return;
                }

            }

            else
            {
                try
                {
                    object res = null;
                    Trace.WriteLine("Calling objectCall on " + ToCall.Name, System.Diagnostics.TraceEventType.Information.ToString());
                    // Forms that are neither WPF windows nor WinForms forms must offer an
                    // ObjectCall method. A DialogResult maps OK to true and everything else to
                    // false.
                    res = ToCall.InvokeMember("ObjectCall", System.Reflection.BindingFlags.InvokeMethod,
                        null, frm, null);
                    if (res.GetType().Name.ToString().Equals("DialogResult"))
                    {
                        if ((System.Windows.Forms.DialogResult)res == System.Windows.Forms.DialogResult.OK)
                        {
                            dr = true;
                        }
                        else
                        {
                            dr = false;
                        }
                    }
                    else
                    {
                        // A bool passes through; any other type gives null, which the loop treats
                        // as no result.
                        dr = res as bool?;
                    }
                }

                catch (NullReferenceException ex)
                {
                    // A null ObjectCall result throws at GetType and lands in this list of
                    // catches. Each listed failure is logged and dr stays false, so the caller
                    // treats it as a cancel.
                    Trace.WriteLine("Object call failure " + ex.Message + " " + ex.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
                }
                catch (ArgumentNullException ex)
                {
                    Trace.WriteLine("Object call failure " + ex.Message + " " + ex.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
                }
                catch (ArgumentException ex)
                {
                    Trace.WriteLine("Object call failure " + ex.Message + " " + ex.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
                }
                catch (MethodAccessException ex)
                {
                    Trace.WriteLine("Object call failure " + ex.Message + " " + ex.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
                }
                catch (MissingFieldException ex)
                {
                    Trace.WriteLine("Object call failure " + ex.Message + " " + ex.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
                }
                catch (MissingMethodException ex)
                {
                    Trace.WriteLine("Object call failure " + ex.Message + " " + ex.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
                }
                catch (TargetException ex)
                {
                    Trace.WriteLine("Object call failure " + ex.Message + " " + ex.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
                }
                catch (AmbiguousMatchException ex)
                {
                    Trace.WriteLine("Object call failure " + ex.Message + " " + ex.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
                }
                catch (NotSupportedException ex)
                {
                    Trace.WriteLine("Object call failure " + ex.Message + " " + ex.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
                }
                catch (InvalidOperationException ex)
                {
                    Trace.WriteLine("Object call failure " + ex.Message + " " + ex.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
                }
            }
        }
        /// <summary>
        /// Process Form Navigation based on certain scenarios
        /// </summary>
        /// <param name="CustomFormBack"></param>
        /// <param name="iRestartForm"></param>
        /// <param name="DontShow"></param>
        /// <param name="CustomFormShow"></param>
        private int ProcessFormNavigation(ref bool CustomFormBack, int iRestartForm, bool DontShow, bool CustomFormShow)
        {
            // Removing the current type makes the next form slide into FormIx, so FormIx stays put
            // while iRestartForm and numOfSkips grow; iRestartForm therefore stays equal to FormIx
            // plus numOfSkips. Example: at FormIx 2 with no skips, a removal leaves FormIx 2,
            // iRestartForm 3 and numOfSkips 1.
            if (DontShow)
            {
                FormsToCall.RemoveAt(FormIx);
                if (!bMinGuiInstall)
                {
                    // Recorded at once, with the index and skip count as they were before this
                    // removal is counted.
                    SetRebootEntries(this.aState, this.FormIx, this.numOfSkips, this.MainProductGuid);
                }

                iRestartForm++;
                this.numOfSkips++;
            }

            // While going back, a hidden form means one more step back. Otherwise a form hidden by
            // the custom rules moves forward, and at index 0 back mode ends first. Example:
            // pressing Back from index 1 onto a hidden form 0 leaves FormIx 0, so the forward
            // branch clears CustomFormBack and returns to form 1.
            if (CustomFormBack && FormIx > 0)
            {
                FormIx--;
                iRestartForm--;
            }
            else if (!CustomFormShow)
            {
                if (FormIx <= 0 & CustomFormBack)
                {
                    CustomFormBack = false;
                }
                FormIx++;
                iRestartForm++;

            }
            // Cleared so the flag does not carry over to the next form's pass.
            aState.Remove(StateConstants.SKIPTHISFORM);
            return iRestartForm;
        }
        /// <summary>
        /// Process  functionality for NGProgressForm
        /// </summary>
        private Type NGProgressFormProcessCheck(Type ToCall)
        {
            // The NextGen progress form is used only for interactive runs with at least one image
            // in IMAGECOLLECTION; otherwise ProgressForm replaces it.
            if (ToCall.Name == "NGProgressForm")
            {
                if (!(bool)aState[StateConstants.SILENTINSTALL])
                {
                    List<BitmapImage> icol = this.aState[StateConstants.IMAGECOLLECTION] as List<BitmapImage>;
                    if (icol == null || icol.Count == 0)
                        ToCall = typeof(IxtaVan.NextGen.ProgressForm);
                }
                else
                    ToCall = typeof(IxtaVan.NextGen.ProgressForm);
            }
            return ToCall;
        }

        private static bool? InvokeSilentCallMethod(Type ToCall, object frm, bool? dr)
        {
            // SilentCall may be a public instance or static method. A DialogResult of OK gives
            // true and any other DialogResult false; a bool passes through; any other type, or a
            // null result, gives null. A form without SilentCall counts as accepted.
            if (ToCall.GetMember("SilentCall", MemberTypes.Method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).Length != 0)
            {
                object res = ToCall.InvokeMember("SilentCall", System.Reflection.BindingFlags.InvokeMethod,
                   null, frm, null);
                if (res != null)
                {
                    if (res.GetType().Name.ToString().Equals("DialogResult"))
                    {

                        if ((System.Windows.Forms.DialogResult)res == System.Windows.Forms.DialogResult.OK)
                        {
                            dr = true;
                        }
                        else
                        {
                            dr = false;
                        }

                    }
                    else
                    {
                        dr = res as bool?;
                    }
                    Trace.WriteLine(frm.ToString() + " SilentCall completed Result is " + dr.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
                }
                else
                {
                    dr = null;
                    Trace.WriteLine(frm.ToString() + " SilentCall completed Result is null", System.Diagnostics.TraceEventType.Information.ToString());
                }
            }
            else
            {
                dr = true;
                Trace.WriteLine("SilentCall method is not available in " + frm.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
            }
            return dr;
        }

        /// <summary>
        /// Sets RestartOnReboot, JumpTo, NumberOfSkips and calls registry run to create entries
        /// </summary>
        /// <param name="astate"></param>
        /// <param name="FormNumber"></param>
        /// <param name="NumberOfSkips"></param>
        /// <param name="mainProductGuid"></param>
        private void SetRebootEntries(Hashtable astate, int FormNumber, int NumberOfSkips, string mainProductGuid)
        {
            // Opens the product's key under HKLM for writing; when that fails, a key named by
            // mainProductGuid is created instead.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Galleto\\Installs\\" + mainProductGuid, true);
            if (rk == null)
            {
                rk = Registry.LocalMachine.CreateSubKey("SOFTWARE\\\\Galleto\\\\Installs");
                rk = rk.CreateSubKey(mainProductGuid);
            }

            if (rk != null)
            {
                // Restart values: the flag as the string "True", the form index to resume at, and
                // the skip count.
                rk.SetValue("RestartOnReboot", "True".ToString());
                rk.SetValue("JumpTo", FormNumber);
                rk.SetValue("NumberOfSkips", NumberOfSkips);
                // RegistryRun adds its own entry only after a key has been opened or created.
                new RegistryRun(astate).CreateEntry();
            }
        }
        #endregion

        /// <summary>
        /// Return the dialog result after checking if no feature change is requested during launch in add/remove Programs
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private bool? GetDialogResult(bool? dr)
        {
            // A NOFEATURECHANGE entry wins once. "true" in any letter case gives true, and any
            // other text or a value that is not a string gives false. The entry is then set to
            // null, so later calls go back to mirroring dr. Example: "True" makes the first call
            // return true even if the form returned false.
            if (aState[StateConstants.NOFEATURECHANGE] != null)
            {
                bool returnValue = false;
                bool.TryParse(aState[StateConstants.NOFEATURECHANGE] as string, out returnValue);
                aState[StateConstants.NOFEATURECHANGE] = null;
                return returnValue;
            }
            else
            {
                // Without that entry the method returns dr unchanged: true, false or null.
                if (dr != null && (bool)dr == true)
                {
                    return true;
                }
                else if (dr != null && (bool)dr == false)
                {
                    return false;
                }
            }
            return null;
        }
    }
}
