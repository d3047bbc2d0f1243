/*
 * Drives an installer's wizard by walking a list of form types taken from a shared state
 * Hashtable. Each form is created with that table as its only constructor argument, then shown,
 * run silently, or skipped. Each outcome moves the index forward or back, or ends the walk on a
 * cancel. Hidden forms are either removed from the list and counted as skips, or stepped over.
 * Outside the minimal-GUI mode, the state is serialized before each form and registry values
 * naming the form to resume at are written, so a reboot can continue the sequence. ExecuteForm
 * must run before anything else, since it loads every field except ReturnValue from the table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Linq;
using System.Windows.Controls;
using IxtaVan.NextGen;

namespace IxtaVan
{
    /// <summary>
    /// Holds one pass over the form list; the private methods depend on the fields that ExecuteForm
    /// copies out of the state table.
    /// </summary>
    public class FormExecution
    {
        bool bMinGuiInstall;
        /// <summary>
        /// Current position in FormsToCall; moves by one per navigation step and stays put when the
        /// entry at it is removed.
        /// </summary>
        int FormIx;
        List<Type> FormsToCall;
        /// <summary>
        /// Shared state handed to every form constructor; forms signal back through keys such as
        /// the skip, back and no-feature-change entries.
        /// </summary>
        Hashtable aState;
        XMLHashSerialization SerializeState;
        /// <summary>
        /// Count of forms removed from FormsToCall in this run; starts at zero for each instance
        /// and is written to the registry with the resume position.
        /// </summary>
        int numOfSkips;
        string MainProductGuid;
        /// <summary>
        /// Pairs of a substring matched against "TypeName:ModuleName" and a string that must
        /// contain a selected feature's product GUID or an upgrading product code for the form to
        /// show.
        /// </summary>
        List<KeyValuePair<string,string>> CustomFormGuids;
        ManageInstallProperties mips;
        string FormSequenceToFollow;
        /// <summary>
        /// Values keyed "FormTypeName.PropertyName" that are assigned to form properties before a
        /// silent run.
        /// </summary>
        Hashtable ResponseFileProperties;
        ReportErrors re;
        MinGuiForm mingui;

        /// <summary>
        /// Stays 0 unless a reboot is required during an install or upgrade, when it becomes 3010.
        /// </summary>
        public int ReturnValue;

        public FormExecution(ref Hashtable args)
        {
            aState = args;
        }

        public void ExecuteFormThread()
        {
            // Dispatcher Operation
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            // BeginInvoke returns at once; ExecuteForm runs only when this thread's dispatcher
            // processes its queue.
            dispatcher.BeginInvoke(new Action(() => ExecuteForm()));
        }

        public void ExecuteForm()
        {
            // These unboxing casts throw if the MINGUI or FORM_Ix entries are missing; the
            // as-casts below leave fields null instead.
            bMinGuiInstall = (bool)aState[StateConstants.MINGUI];
            FormIx = (int)aState[StateConstants.FORM_Ix];
            FormsToCall = aState[StateConstants.FORM_TO_CALL] as List<Type>;
            SerializeState = aState[StateConstants.XML_SERIALIZESTATE] as XMLHashSerialization;
            MainProductGuid = aState[StateConstants.MAINPRODUCTGUID] as string;
            CustomFormGuids = aState[StateConstants.CUSTOM_FORM_GUID] as List<KeyValuePair<string, string>>;
            mips = aState[StateConstants.INSTALLPROPERTYMANAGER] as ManageInstallProperties;
            FormSequenceToFollow = aState[StateConstants.FORM_SEQUENCE_TO_FOLLOW] as string;
            ResponseFileProperties = aState[StateConstants.RESPONSE_FILE_PROPERTIES] as Hashtable;
            re = aState[StateConstants.REPORTERRORS] as ReportErrors;
            mingui = aState[StateConstants.MINGUIINSTANCE] as MinGuiForm;

            bool bCustomFormBack = false;
            // Starts equal to FormIx but also counts removed forms, so it follows the position in
            // the list as it was before any removal.
            int iRestartForm = FormIx;
            bool bSilentBreak = false;
            // This sets out if we are going backwards
            DisplayFormsPresentInFormsSection(ref bCustomFormBack, ref iRestartForm, ref bSilentBreak);
            // Runs even after a cancel; the USERCANCELED key set by the loop makes it do nothing
            // in that case.
            ProcessRebootDetails();
            
            if (bMinGuiInstall && mingui != null)
            {
                mingui.Close();
            }
        }

        /// <summary>
        /// Does nothing when the user canceled, leaving the reboot registry entries in place. With
        /// a reboot pending outside an install or upgrade, it asks through RebootForm and shuts
        /// down on a true result. During an install or upgrade it returns 3010 instead of
        /// prompting. With no reboot pending it removes the entries written by SetRebootEntries.
        /// </summary>
        private void ProcessRebootDetails()
        {
            if (!aState.ContainsKey(StateConstants.USERCANCELED))
            {
                RegistryRun rr = new RegistryRun(aState);
                if (aState.ContainsKey(StateConstants.REBOOTREQUIRED))
                {
                    if (!Helper.DoingInstall(aState) && !Helper.DoingUpgrade(aState))
                    {
                        RebootForm rb = new RebootForm(aState);
                        bool? dr_reboot = rb.ShowDialog();
                        // A NOFEATURECHANGE entry left in the state overrides the reboot dialog's
                        // answer as well.
                        bool? dialogResult = GetDialogResult(dr_reboot);
                        if (dialogResult == true)
                        {
                            CommonUtil.ShutDown(aState[StateConstants.MAINPRODUCTNAME] as string);
                        }
                    }
                    else
                    {
                        ReturnValue = 3010;
                        Trace.WriteLine("Deleting reboot entries ... Error success reboot required.",
                            TraceEventType.Information.ToString());
                        rr.DeleteRebootEntries();
                    }
                }
                else
                {
                    Trace.WriteLine("Setup Installation is complete. Delete the Registry entries.", TraceEventType.Information.ToString());
                    
                    Trace.WriteLine("Deleting reboot entries ... Setup Installation is completed.",
                        TraceEventType.Information.ToString());
                    rr.DeleteRebootEntries();
                }
            }
        }

        /// <summary>
        /// Loops until FormIx passes the end of FormsToCall, or until a form result of false shows
        /// CanceledForm and returns, or until silentBreak breaks out. The ref flags carry state
        /// across iterations. CustomFormBack makes hidden forms be stepped over backwards, and
        /// iRestartForm follows the pre-removal position.
        /// </summary>
        private void DisplayFormsPresentInFormsSection(ref bool CustomFormBack, ref int iRestartForm, ref bool silentBreak)
        {
            while (FormIx < FormsToCall.Count)
            {
                Type ToCall = FormsToCall[FormIx];
                ToCall = NGProgressFormProcessCheck(ToCall);
                // Published so the form being constructed can read its own index.
                aState[StateConstants.FORMINDEX] = FormIx;
                if (!bMinGuiInstall)
                {
                    // The table returned by the serializer replaces aState and is the one passed
                    // to the form below.
                    aState = SerializeState.SerializeHashTable(aState);
                    // Save the actual  Form we are about to call.
                    SetRebootEntries(aState, iRestartForm, numOfSkips, MainProductGuid);
                }

                object[] aStateArray = { aState };
                object frm = null;
                Window FormExec = null;
                Form winformExec = null;
                bool? dr = false;
                bool DontShow = false;
                bool silentskip = false;
                bool CustomFormShow = true;
                // Uses the module file name: a type Foo in Bar.dll gives "Foo:Bar.dll", which
                // CheckCustomFormDisplay tests for key substrings.
                string CustomFormName = ToCall.Name + ":" + ToCall.Assembly.ManifestModule.Name.ToString();
                CustomFormShow = CheckCustomFormDisplay(CustomFormShow,
                    CustomFormName);
                if (CustomFormShow)
                {
                    Trace.WriteLine("Creating " + ToCall.Name, TraceEventType.Information.ToString());
                    // Calls the constructor taking the state table; during construction the form
                    // may add the skip keys read just below.
                    frm = Activator.CreateInstance(ToCall, aStateArray);
                    FormExec = frm as Window;
                    winformExec = frm as Form;

                    DontShow = aState.ContainsKey(StateConstants.SKIPTHISFORM);
                    silentskip = aState.ContainsKey("skipthisformonce");
                    Trace.WriteLine(ToCall.Name + " DontShow is " + DontShow.ToString(),
                        TraceEventType.Information.ToString());
                }
                // skipthisformonce steps back one form, or repeats index 0, and is removed so it
                // acts only once.
                if (silentskip)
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
                    // Hidden forms never show, so no dialog result or cancel check applies to
                    // them.
                    iRestartForm = ProcessFormNavigation(CustomFormBack,
                       iRestartForm, DontShow, CustomFormShow);
                }
                else
                {
                    DisplayForm(ref CustomFormBack, ref silentBreak, 
                        ToCall, frm, FormExec, ref dr, winformExec);
                    bool? dialogResult = GetDialogResult(dr);
                    // A false result means cancel: the user-canceled flag is stored, CanceledForm
                    // is shown and later forms are never reached.
                    if ((!bool.Equals(dialogResult, true)) && (dialogResult != null))
                    {
                        aState[StateConstants.USERCANCELED] = "true";
                        CanceledForm cf = new CanceledForm(aState);
                        cf.ShowDialog();
                        return;
                    }
                    else if (dialogResult == null)
                    {
                        Trace.WriteLine("returned dialog result is ignore",
                            TraceEventType.Warning.ToString());
                        // FormIx is unchanged, so the same form type is created and run again on
                        // the next pass.
                        continue;
                    }
                    else
                    {
                        // A form asks to go back by setting BACK to the string "true"; the flag is
                        // consumed here, and CustomFormBack lets ProcessFormNavigation keep
                        // stepping back over hidden forms.
                        if (((string)aState[StateConstants.BACK]) == "true")
                        {
                            aState.Remove(StateConstants.BACK);
                            CustomFormBack = true;
                            // At index 0 a back request runs the first form again.
                            if (FormIx > 0)
                            {
                                FormIx--;
                                iRestartForm--;
                            }
                        }
                        else
                        {
                            FormIx++;
                            iRestartForm++;
                            // Resets BACK so the next form starts in a forward state.
                            aState[StateConstants.BACK] = "false";
                        }
                        // Once a silent SilentCall has returned null, silentBreak is never
                        // cleared, so the loop ends after the next form that completes with a true
                        // result.
                        if (silentBreak)
                        {
                            break;
                        }
                        else
                        {
                            // The restarted-on-reboot marker is cleared after the first completed
                            // form, so only the resumed form sees it.
                            if (aState.ContainsKey(StateConstants.RESTARTEDONREBOOT))
                            {
                                aState.Remove(StateConstants.RESTARTEDONREBOOT);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the incoming value, true from the caller, when no key is a substring of the
        /// name. For a matching key the form is hidden unless an INCLUDED feature's MSIProdGuid, or
        /// the code of a product being upgraded, appears in that entry's value. The first key that
        /// allows showing ends the search, but a key that hides does not stop a later key from
        /// allowing it. Example: name "EulaForm:Extra.dll", key "Extra.dll", value holding GUID G
        /// shows the form only when a selected feature has MSIProdGuid G.
        /// </summary>
        private bool CheckCustomFormDisplay(bool CustomFormShow, string customFormName)
        {
            foreach (KeyValuePair<string, string> KV in CustomFormGuids)
            {
                if (customFormName.Contains(KV.Key))
                {
                    CustomFormShow = false;
                    // A matching key expects the LISTFEATURENODES entry to be present.
                    FeatureCollection fnc = aState[StateConstants.LISTFEATURENODES] as FeatureCollection;
                    foreach (FeatureNode fn in fnc)
                    {
                        if ((fn.MSIProdGuid != null) && (KV.Value.ToString().Contains(fn.MSIProdGuid)) &&
                            (fn.SelectedState == FeatureNode.SelectedStates.INCLUDED))
                        {
                            CustomFormShow = true;
                            break;
                        }
                    }
                    // Products being upgraded are checked only when no selected feature matched.
                    if ((!CustomFormShow) && (aState.ContainsKey(StateConstants.PRODUCTSBEINGUPGRADED)))
                    {
                       List<AnInstalledProduct> Prods = aState[StateConstants.PRODUCTSBEINGUPGRADED] as List<AnInstalledProduct>;
                       foreach (AnInstalledProduct ai in Prods)
                       {
                           string upgradingprodCode = ai.UpgradingProductCode;
                           if (KV.Value.ToString().Contains(upgradingprodCode))
                           {
                               CustomFormShow = true;
                               break;
                           }
                       }
                    }
                    if (CustomFormShow == true)
                    {
                        break;
                    }
                }
            }
            return CustomFormShow;
        }

        /// <summary>
        /// Runs the created form and reports its outcome through dr: true continues, false cancels,
        /// null is ignored. Silent install modes fill properties from the response file and call
        /// SilentCall. Silent uninstall calls SilentCall alone. Otherwise a WPF Window or WinForms
        /// Form is shown modally, and any other object has a parameterless ObjectCall method
        /// invoked.
        /// </summary>
        private void DisplayForm(ref bool CustomFormBack, ref bool silentBreak,  
            Type ToCall, object frm, Window ToRun, ref bool? dr, Form WinformToRun=null)
        {

            // Any one of these makes the run silent; silentuninstallforms is handled below and
            // skips the response-file step.
            if (mips.GetInstallProperty("Install.SilentInstall") == "true" ||
                FormSequenceToFollow == "silentforms" ||
                FormSequenceToFollow == "silentmaintforms" ||
                FormSequenceToFollow == "silentupgradeforms")
            {
                // DeclaredOnly limits this to properties declared on the form type itself, so
                // inherited properties are not set from the response file.
                PropertyInfo[] info = ToCall.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                foreach (PropertyInfo pi in info)
                {
                    string propName = ToCall.Name + "." + pi.Name;
                    Trace.WriteLine("Looking for property " + propName, TraceEventType.Information.ToString());
                    // Example: for form type Setup and property Path the key looked up is
                    // "Setup.Path"; a missing key leaves the property untouched.
                    object ppropValue = ResponseFileProperties[propName];
                    if (ppropValue != null)
                    {
                        string propValue = ppropValue.ToString();
                        Trace.WriteLine("Invoking " + pi.Name, TraceEventType.Information.ToString());
                        // The value is always passed as a string.
                        _ = ToCall.InvokeMember(pi.Name, BindingFlags.SetProperty, null, frm, new object[] { propValue });
                    }
                }
                Trace.WriteLine("Invoking " + frm.ToString() + " SilentCall ",
                    TraceEventType.Information.ToString());
                dr = InvokeSilentCallMethod(ToCall, frm, dr);
                // A null SilentCall result sets silentBreak, which the caller uses to end its
                // loop.
                if (dr == null)
                {
                    silentBreak = true;
                    return;
                }

            }
            else
            {
                if (FormSequenceToFollow == "silentuninstallforms")
                {
                    Trace.WriteLine("Invoking Silent Uninstall " + frm.ToString() + " SilentCall ",
                            TraceEventType.Information.ToString());
                    dr = InvokeSilentCallMethod(ToCall, frm, dr);
                    // A null result here does not set silentBreak; the caller then treats it as
                    // ignore and runs the form again.
                    return;
                }
                else
                {
                    if (ToRun != null)
                    {
                        Trace.WriteLine("Showing form " + ToRun.Name, TraceEventType.Information.ToString());
                        // Showing a form interactively clears the backward flag, so stepping back
                        // over hidden forms stops at the first visible one.
                        CustomFormBack = false;
                        dr = ToRun.ShowDialog();
                    }
                    else
                    {
                        if (WinformToRun != null)
                        {
                            Trace.WriteLine("Showing WIN form " + WinformToRun.Name, TraceEventType.Information.ToString());
                            CustomFormBack = false;
                            DialogResult drform = WinformToRun.ShowDialog();
                            // Results other than OK, Yes, Cancel or No leave dr at the false it
                            // had on entry, which the caller treats as cancel.
                            if (drform == System.Windows.Forms.DialogResult.OK ||
                                drform == System.Windows.Forms.DialogResult.Yes)
                            {
                                dr = true;
                            }
                            if (drform == System.Windows.Forms.DialogResult.Cancel ||
                                drform == System.Windows.Forms.DialogResult.No)
                            {
                                dr = false;
                            }
                        }
                        else
                        {
                            try
                            {
                                object runresult = null;
                                Trace.WriteLine("Calling objectCall on " + ToCall.Name,
                                    TraceEventType.Information.ToString());
                                runresult = ToCall.InvokeMember("ObjectCall",
                                    BindingFlags.InvokeMethod, null, frm, null);
                                Type runresulttype = runresult.GetType();
                                // The result type is matched by name: a DialogResult gives true
                                // only for OK, and any other return is read as bool?, which gives
                                // null for a non-bool value.
                                if (runresulttype.Name.ToString().Equals("DialogResult"))
                                {
                                    System.Windows.Forms.DialogResult DoResult =
                                            (System.Windows.Forms.DialogResult)runresult;
                                    if (DoResult == System.Windows.Forms.DialogResult.OK)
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
                                    dr = runresult as bool?;
                                }
                            }
                            catch (NullReferenceException ex)
                            {
                                // Each failure is only logged and dr keeps its incoming false, so
                                // the caller treats it as cancel; a null return also ends here,
                                // through GetType on null.
                                Trace.WriteLine("Object call failure " + ex.Message + " " +
                                    ex.StackTrace,
                                    TraceEventType.Warning.ToString());
                            }
                            catch (ArgumentNullException ex)
                            {
                                Trace.WriteLine("Object call failure " + ex.Message + " " +
                                    ex.StackTrace,
                                    TraceEventType.Warning.ToString());
                            }
                            catch (ArgumentException ex)
                            {
                                Trace.WriteLine("Object call failure " + ex.Message + " " +
                                    ex.StackTrace,
                                    TraceEventType.Warning.ToString());
                            }
                            catch (MethodAccessException ex)
                            {
                                Trace.WriteLine("Object call failure " + ex.Message + " " +
                                    ex.StackTrace,
                                    TraceEventType.Warning.ToString());
                            }
                            catch (MissingFieldException ex)
                            {
                                Trace.WriteLine("Object call failure " + ex.Message + " " +
                                    ex.StackTrace,
                                    TraceEventType.Warning.ToString());
                            }
                            catch (MissingMethodException ex)
                            {
                                Trace.WriteLine("Object call failure " + ex.Message + " " +
                                    ex.StackTrace,
                                    TraceEventType.Warning.ToString());
                            }
                            catch (TargetException ex)
                            {
                                Trace.WriteLine("Object call failure " + ex.Message + " " +
                                    ex.StackTrace,
                                    TraceEventType.Warning.ToString());
                            }
                            catch (AmbiguousMatchException ex)
                            {
                                Trace.WriteLine("Object call failure " + ex.Message + " " +
                                    ex.StackTrace,
                                    TraceEventType.Warning.ToString());
                            }
                            catch (NotSupportedException ex)
                            {
                                Trace.WriteLine("Object call failure " + ex.Message + " " +
                                    ex.StackTrace,
                                    TraceEventType.Warning.ToString());
                            }
                            catch (InvalidOperationException ex)
                            {
                                Trace.WriteLine("Object call failure " + ex.Message + " " +
                                    ex.StackTrace,
                                    TraceEventType.Warning.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With DontShow, the form's type is removed from FormsToCall, so FormIx already points at
        /// the next form, and iRestartForm and numOfSkips grow by one. Example: list A,B,C at
        /// FormIx 1 with B asking to skip becomes A,C with FormIx 1 (C), iRestartForm 2 and one
        /// skip. When moving backwards the index then drops by one. A form hidden by
        /// CheckCustomFormDisplay stays in the list and is passed by moving forward.
        /// </summary>
        private int ProcessFormNavigation(bool CustomFormBack, int iRestartForm, bool DontShow, bool CustomFormShow)
        {
            if (DontShow)
            {
                FormsToCall.RemoveAt(FormIx);
                // Here JumpTo receives FormIx after the removal, whereas the main loop records
                // iRestartForm.
                if (!bMinGuiInstall)
                {
                    // Save the actual  Form we are about to call.
                    SetRebootEntries(aState, FormIx, numOfSkips, MainProductGuid);
                }
                iRestartForm++; numOfSkips++;
            }
            if (CustomFormBack && FormIx > 0)
            {
                FormIx--;
                iRestartForm--;
            }
            else if (!CustomFormShow)
            {
                FormIx++;
                iRestartForm++;
            }
            // Clears the skip request so it does not carry over into the next form's state.
            aState.Remove(StateConstants.SKIPTHISFORM);
            return iRestartForm;
        }

        /// <summary>
        /// Returns ProgressForm in place of a type named NGProgressForm for silent installs or when
        /// no progress images are loaded; other types come back unchanged.
        /// </summary>
        private Type NGProgressFormProcessCheck(Type ToCall)
        {
            if (ToCall.Name == "NGProgressForm")
            {
                // The unboxing cast requires the SILENTINSTALL entry to be present once an
                // NGProgressForm is reached.
                if ((bool)aState[StateConstants.SILENTINSTALL])
                {
                    // In case of silent install always use the plain progress form
                    ToCall = typeof(IxtaVan.NextGen.ProgressForm);
                }
                else
                {
                    List<BitmapImage> progressimagelist = aState[StateConstants.IMAGECOLLECTION] as List<BitmapImage>;
                    if ((progressimagelist == null) || progressimagelist.Count == 0)
                        ToCall = typeof(IxtaVan.NextGen.ProgressForm);
                }
            }
            return ToCall;
        }

        /// <summary>
        /// Returns true when the type has no SilentCall method and null when SilentCall returns
        /// null. A DialogResult gives true for OK and false for any other value, and any other
        /// result is read as bool?. The incoming dr is overwritten on every path.
        /// </summary>
        private static bool? InvokeSilentCallMethod(Type ToCall, object frm, bool? dr)
        {
            MemberInfo[] minfo = ToCall.GetMember("SilentCall",
                MemberTypes.Method, BindingFlags.Public | BindingFlags.Static 
                | BindingFlags.Instance);
            if (minfo.Length > 0)
            {
                // Invoked on frm with no arguments.
                object runresult = ToCall.InvokeMember("SilentCall",
                    BindingFlags.InvokeMethod, null, frm, null);
                if (runresult != null)
                {
                    Type runresulttype = runresult.GetType();
                    if (runresulttype.Name.ToString().Equals("DialogResult"))
                    {
                        System.Windows.Forms.DialogResult DoResult =
                                (System.Windows.Forms.DialogResult)runresult;
                        if (DoResult == System.Windows.Forms.DialogResult.OK)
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
                        dr = runresult as bool?;
                    }
                    Trace.WriteLine(frm.ToString() + " SilentCall completed Result is " +
                        dr.ToString(),
                        TraceEventType.Information.ToString());
                }
                else
                {
                    dr = null;
                    Trace.WriteLine(frm.ToString() + " SilentCall completed Result is null",
                            TraceEventType.Information.ToString());
                }

            }
            else
            {
                dr = true;
                Trace.WriteLine("SilentCall method is not available in " + frm.ToString(),
                        TraceEventType.Information.ToString());
            }
            return dr;
        }

        /// <summary>
        /// Writes the restart flag, the form position to jump to and the skip count under a key
        /// named by the main product GUID in HKLM, creating the key if it cannot be opened. It then
        /// has RegistryRun create its entry.
        /// </summary>
        private void SetRebootEntries(Hashtable astate, int FormNumber, int NumberOfSkips,
     string mainProductGuid)
        {
            // set our values 
            RegistryKey key = Registry.LocalMachine.OpenSubKey(
                "Software\\Galleto\\Installs\\" + mainProductGuid,
                true);
            if (key == null)
            {
                key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\\\Galleto\\\\Installs");
                key = key.CreateSubKey(mainProductGuid);
            }
            if (key != null)
            {
                // Need these values for reboot processing.
                key.SetValue("RestartOnReboot", "True".ToString());
                // Where Did we leave off prior to the reboot.
                key.SetValue("JumpTo", FormNumber);
                // We need to remove the number of portions that were skipped.
                key.SetValue("NumberOfSkips", NumberOfSkips);
                RegistryRun rr = new RegistryRun(astate);

                rr.CreateEntry();
            }

        }

        /// <summary>
        /// Applies a one-shot override: a non-null NOFEATURECHANGE entry is parsed as bool and
        /// returned in place of dr. Example: "True" gives true even if the form returned false; a
        /// value that does not parse, or is not a string, gives false. Without the entry, dr is
        /// returned unchanged.
        /// </summary>
        private bool? GetDialogResult(bool? dr)
        {
            if (aState[StateConstants.NOFEATURECHANGE] != null)
            {
                bool value = false;
                bool.TryParse(aState[StateConstants.NOFEATURECHANGE] as string, out value);
                // Setting null keeps the key but makes the null test fail on the next call, so the
                // override applies once.
                aState[StateConstants.NOFEATURECHANGE] = null;
                return value;
            }
            else if (dr.HasValue && dr.Value)
            {
                return true;
            }
            else if (dr.HasValue && !dr.Value)
            {
                return false;
            }
            else
            {
                return null;
            }
        }
        
    }
}
