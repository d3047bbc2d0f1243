using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using QUAVIRA.MSI;

namespace IxtaVan.NextGen
{
    /// <summary>
    /// The plain progress page. The engine shows it in place of NGProgressForm in silent and
    /// minimal-GUI runs and when there are no slideshow images; NGProgressForm uses its install
    /// methods.
    /// </summary>
    public partial class ProgressForm : Window
    {
        private Hashtable props;
        private BackgroundWorker InstallWorker = new BackgroundWorker();
        private MsiResult lastResult;
        private MinGuiForm minGuiForm;

        public ProgressForm()
        {
            InitializeComponent();
        }

        public ProgressForm(Hashtable _props)
        {
            props = _props;
            InitializeComponent();
            this.MouseLeftButtonDown += new MouseButtonEventHandler((s, e) => DragMove());
            // Repairs run from the Add/Remove Programs page, as for NGProgressForm.
            if (Helper.DoingRepair(props))
            {
                props[StateConstants.SKIPTHISFORM] = 1;
                return;
            }
            // As in NGProgressForm: the installer log, and the feature data complete before the
            // install starts.
            ReportErrors.SetupMsiLogging(props[StateConstants.INSTALLINFODIR] as string);
            CollectFeatureData collector = props[StateConstants.FEATUREDATACOLLECTOR] as CollectFeatureData;
            if (collector.NeedToWait)
                collector.EndCollectingMsiFeatureData();
            LocalizedStrings lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
            if (lss != null)
                this.Title = lss.LocalizedFormTitle;
            SetText(InstructionText, Properties.Resources.IDS_ProgressForm_InstructionText);
            SetText(FeaturesInstallingLabel, Properties.Resources.IDS_ProgressForm_FeaturesInstallingLabel);
            InstallWorker.DoWork += new DoWorkEventHandler(DoInstalls);
            InstallWorker.ProgressChanged += new ProgressChangedEventHandler(SetProgress);
            InstallWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, e) =>
            {
                this.Cursor = Cursors.Arrow;
                Complete(e.Result as MsiResult);
                DialogResult = !IsCanceled(lastResult);
            });
        }

        private static void SetText(System.Windows.Controls.TextBlock tb, string text)
        {
            if (!string.IsNullOrEmpty(text))
                tb.Text = text;
        }

        /// <summary>
        /// Silent run: installs on this thread (in a minimal-GUI run on the worker, behind the
        /// MinGuiForm window) and does the same follow-up work as on screen. A cancelled install
        /// gives false.
        /// </summary>
        public bool? SilentCall()
        {
            CreateInstalledFeatureListForConfigurator();
            CreateAfterInstallProgramsList();
            DoWorkEventArgs args = new DoWorkEventArgs(null);
            minGuiForm = props[StateConstants.MINGUIINSTANCE] as MinGuiForm;
            if (minGuiForm != null)
                InstallBehindMinGui(args);
            else
                DoInstalls(null, args);
            Complete(args.Result as MsiResult);
            return !IsCanceled(lastResult);
        }

        /// <summary>
        /// Minimal GUI, as NGProgressForm does: the install runs on a worker whose reports feed
        /// the MinGuiForm window (SetProgress), its label shows the product name, and this
        /// thread's dispatcher runs until the install ends, so the window is drawn and updated.
        /// </summary>
        private void InstallBehindMinGui(DoWorkEventArgs args)
        {
            BackgroundWorker worker = new BackgroundWorker();
            DispatcherFrame frame = new DispatcherFrame();
            worker.DoWork += new DoWorkEventHandler(DoInstalls);
            worker.ProgressChanged += new ProgressChangedEventHandler(SetProgress);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, e) =>
            {
                args.Result = e.Result;
                frame.Continue = false;
            });
            minGuiForm.UpdateLabel(props[StateConstants.MAINPRODUCTNAME] as string);
            worker.RunWorkerAsync();
            Dispatcher.PushFrame(frame);
        }

        private static bool IsCanceled(MsiResult res)
        {
            return res != null && res.Result == 1602;
        }

        private void ProgressForm_Load(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            InstallWorker.RunWorkerAsync();
            try
            {
                CreateInstalledFeatureListForConfigurator();
                CreateAfterInstallProgramsList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception caught in ProgressForm Load event" + ex.Message + ex.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        private void ProgressForm_FormClosing(object sender, CancelEventArgs e)
        {
            // The page cannot be closed while the install runs.
            if (InstallWorker.IsBusy)
                e.Cancel = true;
        }

        private void SetProgress(object sender, ProgressChangedEventArgs ee)
        {
            if (ee.ProgressPercentage > 0)
            {
                PBar.Value = ee.ProgressPercentage;
                if (minGuiForm != null)
                    minGuiForm.UpdateProgressBar(ee.ProgressPercentage);
            }
            string text = ee.UserState as string;
            if (text != null)
            {
                ProgressText.Text = text;
                if (minGuiForm != null)
                    minGuiForm.UpdateProgressLabel(text);
            }
        }

        /// <summary>
        /// Worker body: uninstalls, applies the modify changes (PRODUCTCHANGES from DoModify) or
        /// installs each package that has selected features. e.Result gets the MsiResult: the
        /// first failure, else 3010 when a reboot is needed, else 0; a cancel (1602) stops.
        /// </summary>
        public void DoInstalls(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            uint result = 0;
            if (Helper.DoingUnInstall(props))
            {
                List<string> guids = props[StateConstants.LISTMSIPRODUCTGUIDS] as List<string>;
                ForProgress sendp = new ForProgress(worker, guids == null ? 1 : guids.Count);
                result = (uint)new Uninstall(props).StartUninstall(sendp);
            }
            else if (Helper.DoingModify(props))
            {
                Dictionary<string, MsiChange> changes = props[StateConstants.PRODUCTCHANGES] as Dictionary<string, MsiChange>;
                if (changes != null)
                {
                    ForProgress sendp = new ForProgress(worker, changes.Count);
                    foreach (MsiChange mc in changes.Values)
                    {
                        uint r = new InstallMsi(props).DoChange(sendp.SendProg, mc);
                        sendp.IncrementFileCount();
                        result = Combine(result, r);
                        if (r == 1602)
                            break;
                    }
                }
            }
            else
            {
                MsiCollection msis = props[StateConstants.LISTMSIS] as MsiCollection;
                SortedList<string, ArrayList> added = FeaturesAddedPerMsi();
                List<MsiForInstall> toInstall = new List<MsiForInstall>();
                for (MsiForInstall msi = msis.GetFirstMsi(); msi != null; msi = msis.GetNextMsi(msi))
                {
                    // An upgrade also reinstalls the features the old product had.
                    if (added.ContainsKey(msi.MSIProductGuid) || (Helper.DoingUpgrade(props) && msi.GetUpgradeFeatureList() != null))
                        toInstall.Add(msi);
                }
                ForProgress sendp = new ForProgress(worker, toInstall.Count);
                foreach (MsiForInstall msi in toInstall)
                {
                    msi.InstallCommandLine = BuildCommandLine(msi, added.ContainsKey(msi.MSIProductGuid) ? new ArrayList(added[msi.MSIProductGuid]) : new ArrayList());
                    Trace.WriteLine("Installing " + msi.PathTo + " with " + msi.InstallCommandLine, TraceEventType.Information.ToString());
                    uint r = new InstallMsi(msi.PathTo, msi.InstallCommandLine, props, IntPtr.Zero).Run(sendp.SendProg);
                    sendp.IncrementFileCount();
                    result = Combine(result, r);
                    if (r == 1602)
                        break;
                }
            }
            Trace.WriteLine("DoInstalls result " + result, TraceEventType.Information.ToString());
            e.Result = new MsiResult(result);
        }

        private static uint Combine(uint sofar, uint r)
        {
            if ((sofar != 0 && sofar != 3010) || r == 0)
                return sofar;
            return r;
        }

        /// <summary>
        /// Features to add per product: FEATURESADDEDPERMSI as the feature page stored it, else
        /// the checked feature nodes (then stored there). The worker and the page both ask.
        /// </summary>
        private SortedList<string, ArrayList> FeaturesAddedPerMsi()
        {
            lock (props.SyncRoot)
            {
                SortedList<string, ArrayList> added = props[StateConstants.FEATURESADDEDPERMSI] as SortedList<string, ArrayList>;
                if (added != null)
                    return added;
                added = new SortedList<string, ArrayList>(StringComparer.OrdinalIgnoreCase);
                FeatureCollection feats = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
                if (feats != null)
                {
                    foreach (FeatureNode fn in feats)
                    {
                        if (fn.MSIProdGuid == null || fn.SelectedState != FeatureNode.SelectedStates.CheckedForInstall)
                            continue;
                        if (!added.ContainsKey(fn.MSIProdGuid))
                            added.Add(fn.MSIProdGuid, new ArrayList());
                        added[fn.MSIProdGuid].Add(fn.FeatureName);
                    }
                }
                props[StateConstants.FEATURESADDEDPERMSI] = added;
                return added;
            }
        }

        /// <summary>
        /// The package's command line, its install folder, REBOOT=ReallySuppress and ADDLOCAL with
        /// the chosen features, the package's required ones and, on upgrade, those upgraded.
        /// </summary>
        private string BuildCommandLine(MsiForInstall msi, ArrayList features)
        {
            StringBuilder cmd = new StringBuilder(msi.MsiCommandString ?? string.Empty);
            cmd.Append(" REBOOT=ReallySuppress LAUNCHFROMEXE=True");
            if (msi.SetInstallDir && !string.IsNullOrEmpty(msi.InstallDirProperty))
            {
                string dir = msi.CustomPathDirectory;
                string main = props[StateConstants.MAININSTALLFOLDER] as string;
                if (string.IsNullOrEmpty(dir) && !string.IsNullOrEmpty(main))
                    dir = string.IsNullOrEmpty(msi.LocalDirectory) ? main : Path.Combine(main, msi.LocalDirectory);
                if (!string.IsNullOrEmpty(dir))
                    cmd.Append(" " + msi.InstallDirProperty + "=\"" + dir + "\"");
            }
            List<string> more = new List<string>(msi.GetAddLocal() ?? new string[0]);
            if (Helper.DoingUpgrade(props) && msi.GetUpgradeFeatureList() != null)
                more.AddRange(msi.GetUpgradeFeatureList().Split(','));
            foreach (string f in more)
            {
                if (!features.Contains(f))
                    features.Add(f);
            }
            cmd.Append(" ADDLOCAL=" + string.Join(",", (string[])features.ToArray(typeof(string))));
            return cmd.ToString().Trim();
        }

        /// <summary>
        /// Counts the products of this setup that are installed now.
        /// </summary>
        public int CheckForInstalledProducts()
        {
            int count = 0;
            MsiCollection msis = props[StateConstants.LISTMSIS] as MsiCollection;
            for (MsiForInstall msi = msis.GetFirstMsi(); msi != null; msi = msis.GetNextMsi(msi))
            {
                InstallState st = Installer.QueryProductState(msi.MSIProductGuid);
                if (st == InstallState.Default || st == InstallState.Local)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Hands the size folders ARPSIZEFOLDERS names for a component to its programs-list entry,
        /// which ArpEntries sizes from them.
        /// </summary>
        public void FillArpHashTable(SortedList<string, string> arpSizeFolders, string compGuid, Hashtable htTemp)
        {
            foreach (KeyValuePair<string, string> p in arpSizeFolders)
            {
                if (string.Compare(p.Key, compGuid, StringComparison.OrdinalIgnoreCase) == 0)
                    htTemp[StateConstants.ARPSIZEFOLDER] = p.Value;
            }
        }

        /// <summary>
        /// After an upgrade that replaced the main product, the old product's configuration file
        /// (CommonProgramFiles\ArchestrA\conf_{guid}.xml) goes.
        /// </summary>
        public void DeleteConfXMLFiles(Hashtable state)
        {
            try
            {
                string oldId = new ArpEntries(state).OldMainProductId;
                if (!Helper.DoingUpgrade(state) || string.IsNullOrEmpty(oldId) || oldId == state[StateConstants.MAINPRODUCTGUID] as string)
                    return;
                string file = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "ArchestrA"), "conf_" + oldId + ".xml");
                if (File.Exists(file))
                    File.Delete(file);
            }
            catch (IOException ex)
            {
                Trace.WriteLine("Error at DeleteConfXMLFiles: " + ex.Message, TraceEventType.Warning.ToString());
            }
            catch (UnauthorizedAccessException ex)
            {
                Trace.WriteLine("Error at DeleteConfXMLFiles: " + ex.Message, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// Stores the features being installed as Install.FeatureList ("Parent:Feature,...") for
        /// the Configurator, as BeforeModify does for a modify.
        /// </summary>
        public void CreateInstalledFeatureListForConfigurator()
        {
            if (!Helper.DoingInstall(props) && !Helper.DoingUpgrade(props))
                return;
            List<string> list = new List<string>();
            FeatureCollection feats = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
            if (feats != null)
            {
                foreach (FeatureNode fn in feats)
                {
                    if (fn.MSIProdGuid != null && fn.SelectedState == FeatureNode.SelectedStates.CheckedForInstall)
                        list.Add(fn.ConfigParent + ":" + fn.FeatureName);
                }
            }
            ManageInstallProperties mip = props[StateConstants.INSTALLPROPERTYMANAGER] as ManageInstallProperties;
            if (list.Count > 0 && mip != null)
                mip.StoreInstallProperty("Install.FeatureList", string.Join(",", list.ToArray()));
        }

        /// <summary>
        /// Builds the programs AfterInstall runs (LISTMSIPROGRAMSTORUN) and whether the
        /// Configurator is among them (CONFIGURATORWILLRUN, read by the completed pages).
        /// </summary>
        public void CreateAfterInstallProgramsList()
        {
            if (!Helper.DoingInstall(props) && !Helper.DoingUpgrade(props))
                return;
            FeaturesAddedPerMsi();
            InstallEvents events = new InstallEvents(props, InstallEvents.InstallEventType.EventInstall, InstallEvents.InstallEventTime.AfterEvent);
            List<MsiProgramToRun> programs = events.CreateProgramList();
            props[StateConstants.LISTMSIPROGRAMSTORUN] = programs;
            props[StateConstants.CONFIGURATORWILLRUN] = (programs != null && events.AreWeRunningConfigurator(programs)) ? 1 : 0;
        }

        /// <summary>
        /// What NGProgressForm does when its worker completes: records reboot, cancel and errors,
        /// then writes the programs-list entries.
        /// </summary>
        private void Complete(MsiResult res)
        {
            lastResult = res;
            if (res == null)
                return;
            uint result = res.Result;
            bool entries = true;
            if (result == 3010)
            {
                props[StateConstants.REBOOTREQUIRED] = "true";
            }
            else if (result == 1602)
            {
                props[StateConstants.USERCANCELED] = "true";
                entries = false;
            }
            else if (result != 0)
            {
                if (props[StateConstants.MSIERRORS] == null)
                    props[StateConstants.MSIERRORS] = new List<MsiResult>();
                (props[StateConstants.MSIERRORS] as List<MsiResult>).Add(res);
                entries = CheckForInstalledProducts() > 0;
            }
            if (!entries || Helper.DoingUnInstall(props))
                return;

            ArpEntries arp = new ArpEntries(props);
            if (Helper.DoingInstall(props) || Helper.DoingUpgrade(props))
            {
                arp.SetMediaInstalaltionPath();
                string isArp = props[StateConstants.ARPENTRY] as string;
                if (isArp == null || isArp.ToLower() == "yes")
                    arp.CreateEntries();
                else
                    arp.CreateMinimalEntries();
                arp.SetLocalizationDetails();
                arp.StoreThemeDetailsInregistry();
            }
            if (Helper.DoingModify(props) && !string.IsNullOrEmpty(props[StateConstants.INSTALLFILESDIRECTORYPATH] as string))
                arp.SetMediaInstalaltionPath();

            SortedList<string, string> compArpFiles = props[StateConstants.COMPONENTARPENTRYXMLFILES] as SortedList<string, string>;
            SortedList<string, ArrayList> compfeatures = props[StateConstants.FEATURESADDEDPERMSI] as SortedList<string, ArrayList>;
            SortedList<string, string> arpSizeFolders = props[StateConstants.ARPSIZEFOLDERS] as SortedList<string, string>;
            if (compArpFiles != null && compfeatures != null)
            {
                foreach (KeyValuePair<string, string> sl in compArpFiles)
                {
                    foreach (KeyValuePair<string, ArrayList> components in compfeatures)
                    {
                        if (string.Compare(components.Key, sl.Key, StringComparison.OrdinalIgnoreCase) != 0)
                            continue;
                        InstallState st = Installer.QueryProductState(sl.Key.ToLower());
                        if (st == InstallState.Default || st == InstallState.Local)
                        {
                            Hashtable htTemp = arp.GetComponentARPEntries(sl.Key.ToLower());
                            if (arpSizeFolders != null)
                                FillArpHashTable(arpSizeFolders, components.Key, htTemp);
                            arp.CreateEntries(htTemp);
                        }
                    }
                }
                if (!string.IsNullOrEmpty(arp.OldMainProductId) && arp.OldMainProductId != props[StateConstants.MAINPRODUCTGUID].ToString())
                {
                    if (arp.RemoveAddRemProgramsEntries(arp.OldMainProductId))
                        new ArpFileCopyList(props).DeleteTheFiles(arp.OldMainProductId);
                }
            }
            DeleteConfXMLFiles(props);
        }
    }
}
