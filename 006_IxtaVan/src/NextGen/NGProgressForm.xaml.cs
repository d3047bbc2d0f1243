/*
 * A WPF window shows install progress while a BackgroundWorker runs the installs off the UI
 * thread, with a fading slideshow of images alongside. The constructor that takes a Hashtable
 * reads shared state from it and hooks the worker's DoWork to the ProgressForm install routine.
 * Load sets up the animation and starts the worker. Progress reports reach SetProgress, are
 * marshalled to the UI thread, and are mirrored to a MinGuiForm when one is in use. On completion,
 * the MSI result code sets flags in the Hashtable, writes add/remove-programs entries and chooses
 * the dialog result, which waits for the slideshow to end when show-all-images is on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using QUAVIRA.MSI;
using QUAVIRA.MSI.Interop;
using IxtaVan;

namespace IxtaVan.NextGen
{
    /// <summary>
    /// Interaction logic for NGProgressForm.xaml
    /// </summary>
    public partial class NGProgressForm : Window
    {  
        private const string INSTALL_MEDIA_PATH = "MediaPath";
        #region Private Variable Declarations
        /// <summary>
        /// Shared state table from the caller, read and written with StateConstants keys; the
        /// completion handler writes REBOOTREQUIRED, USERCANCELED and MSIERRORS back into it for
        /// later forms.
        /// </summary>
        private Hashtable props;
        private IxtaVan.MsiCollection ForInstall;
        private IxtaVan.ReportErrors ForErrors;
        private MinGuiForm minGuiForm;
        private bool bMinGui;
        private IxtaVan.FeatureCollection FeatureList;
        private IntPtr MyFormHandle = IntPtr.Zero;
        private IxtaVan.MsiCollection ActualMsisToInstall = new IxtaVan.MsiCollection();
        private IxtaVan.MSIBrandingInfo msBrandInfo;
        private LocalizedStrings lss;
        /// <summary>
        /// Set by Alt+F4 in KeyDown and read in FormClosing, which cancels that one close attempt
        /// and then clears the flag.
        /// </summary>
        private bool bFormClosing;
        private string browsePath;
        /// <summary>
        /// Created at field initialisation, so whichever constructor runs attaches its handlers to
        /// this same instance before Load starts it.
        /// </summary>
        private BackgroundWorker InstallWorker = new BackgroundWorker();

        /// <summary>
        /// Index of the image now shown; ImageDisplay_Completed sets it to -1 at the end of a cycle
        /// so the pre-increment shows image 0 next.
        /// </summary>
        int nextImageIndex;
        List<BitmapImage> images = new List<BitmapImage>();

        /// <summary>
        /// Both flags come from GetGraphicsInfo and stay false when their keys are absent from
        /// props.
        /// </summary>
        bool bLoopImages;
        bool bShowallImages;

        /// <summary>
        /// Storyboard from the GraphicAnimate resource; da1 fades the image in from 0 to 1 and da2
        /// fades it out from 1 to 0, and both are added to it in GetGraphicsInfo.
        /// </summary>
        Storyboard sb;
        DoubleAnimation da1;
        DoubleAnimation da2;

        /// <summary>
        /// Set instead of DialogResult while bShowallImages is true; ImageDisplay_Completed applies
        /// them once the last image has been shown.
        /// </summary>
        bool bInstallSuccess;
        bool bInstallFailure;

        private ProgressForm progressform;
        #endregion
        private static object Locking = new object();
        #region Constructors
        /// <summary>
        /// Runs a simulated install of about ten seconds: 100 steps of 100 ms each, with a text
        /// update on every fifth step.
        /// </summary>
        public NGProgressForm()
        {
            InitializeComponent();
            this.MouseLeftButtonDown += new MouseButtonEventHandler((s, e) => DragMove());
            progressform = new ProgressForm();
            int MaxCount = 100;
            ForProgress sendp = new ForProgress(InstallWorker, MaxCount);

            InstallWorker.DoWork += new DoWorkEventHandler(
               (sender, e) =>
               {

                   for (int cnt = 0; cnt < MaxCount; cnt++)
                   {
                       Thread.Sleep(100);
                       sendp.IncrementFileCount();
                       // Fires for cnt 0, 5, …, 95, giving 20 messages from "0% completed..." to
                       // "95% completed...".
                       if (cnt % 5 == 0)
                           sendp.SendProg((double)0, (double)0, String.Format("{0}% completed...", cnt));
                   }
                   e.Result = "Done!";
               });
            InstallWorker.ProgressChanged += new ProgressChangedEventHandler(SetProgress);
            InstallWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                (sender, e) =>
                {
                    // Load set the wait cursor, so the cursor is put back here when the work ends.
                    this.Cursor = Cursors.Arrow;
                    if (!(bool)props[StateConstants.SILENTINSTALL])
                    {
                        DialogResult = true;
                    }
                });
        }

        /// <summary>
        /// Any exception in the body below is only traced, so fields after the failing step keep
        /// their defaults and no worker handlers may be attached.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public NGProgressForm(Hashtable _props)
        {
            try
            {
                Trace.WriteLine("Entered NGProgressForm ctor", TraceEventType.Information.ToString());
                props = _props;
                // Logging is set up before anything else so that later failures in this form can
                // be logged.
                ReportErrors.SetupMsiLogging(props[StateConstants.INSTALLINFODIR] as string);
                lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                WindowInteropHelper sw = new WindowInteropHelper(this);
                MyFormHandle = sw.Handle;
                ForErrors = props[StateConstants.REPORTERRORS] as ReportErrors;
                // This list may be null; Load only shows an image when it is not.
                this.images = props[StateConstants.IMAGECOLLECTION] as List<BitmapImage>;

                InitializeComponent();

                this.MouseLeftButtonDown += new MouseButtonEventHandler((s, e) => DragMove());
                progressform = new ProgressForm(props);
                // MINGUI must hold a bool, because the cast throws on any other value, including
                // null; that exception lands in the catch below.
                bMinGui = (bool)props[StateConstants.MINGUI];
                if (bMinGui)
                {
                    minGuiForm = props[StateConstants.MINGUIINSTANCE] as MinGuiForm;
                }
                else
                {
                    minGuiForm = null;
                }

                // For a repair, the form is flagged to be skipped and the constructor returns
                // before any DoWork or completion handler is attached.
                if (Helper.DoingRepair(props))
                {
                    props[StateConstants.SKIPTHISFORM] = 1;
                    return;
                }
                var collector = props[StateConstants.FEATUREDATACOLLECTOR] as CollectFeatureData;
                // Waits for the background feature collection to finish so that LISTFEATURENODES
                // is complete when it is read next.
                if (collector.NeedToWait)
                {
                    collector.EndCollectingMsiFeatureData();
                }

                FeatureList = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
                msBrandInfo = new MSIBrandingInfo(props);

                this.Title = lss.LocalizedFormTitle;
                ForInstall = props[StateConstants.LISTMSIS] as MsiCollection;
                // DoInstalls runs on the worker thread; InstallWorker_RunWorkerCompleted expects
                // its e.Result to be an MsiResult.
                InstallWorker.DoWork += new DoWorkEventHandler(progressform.DoInstalls);
                InstallWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(InstallWorker_RunWorkerCompleted);
                InstallWorker.ProgressChanged += new ProgressChangedEventHandler(SetProgress);

            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception caught in NGProgressForm constructor" + e.Message + e.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        #endregion Constructors
        #region Event Handlers

        /// <summary>
        /// Initialized makes the window topmost so it opens in front; once its content has
        /// rendered, it is released so other windows can cover it.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.Topmost = false;  // important
        }
        private void Window_Initialized(object sender, EventArgs e)
        {
            this.Topmost = true;
        }
        /// <summary>
        /// Handle the RunWorkerCompleted event of the InstallWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private void InstallWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // When the result is not an MsiResult (for example null), all the handling below is
            // skipped and DialogResult is not set here.
            MsiResult res = e.Result as MsiResult;
            if (res != null)
            {
                uint result = res.Result;

                if (e.Error != null)
                {
                    Trace.WriteLine("Worker error " + e.Error.Message, TraceEventType.Warning.ToString());
                }
                else
                {
                    Trace.WriteLine("Worker Completed Result " + result.ToString(), TraceEventType.Information.ToString());
                }
                // In a non-silent run, every code except 1602 closes the dialog with true; for
                // example, both 3010 and 1603 reach this branch.
                if (!(bool)props[StateConstants.SILENTINSTALL] && result != 1602)
                {
                    if (!bShowallImages) //if set, InstallSuccess will set DialogResut when comes here again
                        DialogResult = true;
                    else
                        bInstallSuccess = true;

                }

                // bFail decides whether the registration work below runs: it is true for 0 and
                // 3010, and for other nonzero codes only when CheckForInstalledProducts returns a
                // positive count; 1602 never sets it.
                bool bFail = false;
                if (result == 3010)
                {	// product installed!, but reboot required
                    props[StateConstants.REBOOTREQUIRED] = "true";
                    bFail = true;
                }
                else if (result == 1602)
                {	// product install cancelled by user
                    props[StateConstants.USERCANCELED] = "true";
                    if (!bShowallImages) //if set, InstallFail will set DialogResut when comes here again
                        DialogResult = false;
                    else
                        bInstallFailure = true;
                }
                else if (result != 0)
                {
                    // The error list is created on first use, so results from more than one
                    // completion add up in the same list.
                    if (props[StateConstants.MSIERRORS] == null)
                    {
                        props[StateConstants.MSIERRORS] = new List<MsiResult>();
                    }
                    var listofmsierrors = props[StateConstants.MSIERRORS] as List<MsiResult>;
                    listofmsierrors.Add(res);
                    int fails = progressform.CheckForInstalledProducts();
                    if (fails > 0)
                    {
                        bFail = true;
                    }
                }
                else
                {
                    bFail = true;
                }

                if (bFail)
                {
                    string isArp = null;
                    ArpEntries arp = new ArpEntries(props);

                    // For an install or upgrade, full ARP entries are written when ARPENTRY is
                    // missing or equals "yes" in any case; any other value, such as "No", gives
                    // minimal entries.
                    if (Helper.DoingInstall(props) || Helper.DoingUpgrade(props))
                    {
                        arp.SetMediaInstalaltionPath();
                        if (null != props[StateConstants.ARPENTRY])
                        {
                            isArp = props[StateConstants.ARPENTRY] as string;
                        }
                        if ((isArp == null) || (isArp.ToLower().CompareTo("yes") == 0))
                        {
                            arp.CreateEntries();
                        }
                        else
                        {
                            arp.CreateMinimalEntries();
                        }

                        arp.SetLocalizationDetails();
                        arp.StoreThemeDetailsInregistry();
                    }
                    // A modify only records the media path, and only when
                    // INSTALLFILESDIRECTORYPATH holds a non-empty string.
                    if (Helper.DoingModify(props))
                    {
                        if (!string.IsNullOrEmpty(props[StateConstants.INSTALLFILESDIRECTORYPATH] as string))
                            arp.SetMediaInstalaltionPath();
                    }
                    // Starts empty so the Count check below is false when props has no
                    // COMPONENTARPENTRYXMLFILES entry.
                    SortedList<string, string> compArpFiles = new SortedList<string, string>();
                    if (props[StateConstants.COMPONENTARPENTRYXMLFILES] != null)
                    {
                        compArpFiles = props[StateConstants.COMPONENTARPENTRYXMLFILES] as SortedList<string, string>;
                    }
                    if (compArpFiles.Count > 0)
                    {
                        Trace.WriteLine("Modifying the ARP entries after Upgradation.", TraceEventType.Information.ToString());
                        // For each component product key, the matching key in FEATURESADDEDPERMSI
                        // is found by case-insensitive comparison; if that product now reports
                        // Default or Local state, its ARP data is read, sizes are added from
                        // ARPSIZEFOLDERS when present, and entries are created.
                        foreach (KeyValuePair<string, string> sl in compArpFiles)
                        {
                            SortedList<string, ArrayList> compfeatures = null;
                            compfeatures = props[StateConstants.FEATURESADDEDPERMSI] as SortedList<string, ArrayList>;
                            SortedList<string, string> arpSizeFolders = null;
                            arpSizeFolders = props[StateConstants.ARPSIZEFOLDERS] as SortedList<string, string>;

                            if (compfeatures != null)
                            {
                                foreach (KeyValuePair<string, ArrayList> components in compfeatures)
                                {
                                    string comGuidName = components.Key.ToString();
                                    string prodGuidName = sl.Key.ToString().ToLower();
                                    if (comGuidName.ToLower().CompareTo(prodGuidName.ToLower()) == 0)
                                    {
                                        InstallState productstate = Installer.QueryProductState(prodGuidName);
                                        if ((productstate == InstallState.Default) || (productstate == InstallState.Local))
                                        {
                                            Hashtable htTemp = arp.GetComponentARPEntries(prodGuidName);
                                            Trace.WriteLine("Component Product GUID that is to Install = " + comGuidName, TraceEventType.Information.ToString());
                                            if (arpSizeFolders != null)
                                            {
                                                progressform.FillArpHashTable(arpSizeFolders, comGuidName, htTemp);
                                            }
                                            arp.CreateEntries(htTemp);
                                        }
                                    }
                                }

                            }

                        }


                    }

                    // When an older main product id is recorded and differs from the current
                    // MAINPRODUCTGUID, its ARP entries are removed, and its copied files are
                    // deleted only if that removal returns true.
                    if (!string.IsNullOrEmpty(arp.OldMainProductId))
                    {
                        if (arp.OldMainProductId != props[StateConstants.MAINPRODUCTGUID].ToString())
                        {
                            ArpFileCopyList arpList = new ArpFileCopyList(props);
                            if (arp.RemoveAddRemProgramsEntries(arp.OldMainProductId))
                            {
                                arpList.DeleteTheFiles(arp.OldMainProductId);
                            }
                        }
                    }

                    // The configuration XML files are deleted last, after all the ARP work that
                    // comes before this call.
                    progressform.DeleteConfXMLFiles(props);
                }
            }
            Trace.WriteLine("Exiting Progress Form", TraceEventType.Information.ToString());
        }

        delegate void DSetProgress(Object xx, ProgressChangedEventArgs ee);

        /// <summary>
        /// When called from the worker thread, the method calls itself again through
        /// Dispatcher.Invoke, which blocks the worker until the UI update is done, and then returns
        /// without touching controls.
        /// </summary>
        private void SetProgress(object sender, ProgressChangedEventArgs ee)
        {
            if (PBar.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                DSetProgress del = new DSetProgress(SetProgress);
                object[] paramArray = { sender, ee };
                this.Dispatcher.Invoke(del, paramArray);
                return;
            }

            // A percentage of 0 or less leaves the bar as it is, so text-only reports do not reset
            // it.
            int i = ee.ProgressPercentage;
            if (i > 0)
            {
                PBar.Value = i;
                if (minGuiForm != null)
                {
                    minGuiForm.UpdateProgressBar(i);


                }
                double val = PBar.Value;
                double max = PBar.Maximum;
            }

            Object j = ee.UserState;
            if (j != null)
            {
                // A UserState that is not a string becomes null here and clears the label text.
                string temp = j as string;
                this.ProgressText.Text = temp;
                if (minGuiForm != null)
                {
                    minGuiForm.UpdateProgressLabel(temp);
                }

            }
        }

        /// <summary>
        /// The storyboard and both animations must exist before GetGraphicsInfo, which sets their
        /// durations and adds the animations to the storyboard.
        /// </summary>
        private void NGProgressForm_Load(object sender, RoutedEventArgs e)
        {
            nextImageIndex = 0;
            sb = this.FindResource("GraphicAnimate") as Storyboard;

            da1 = new DoubleAnimation();
            da1.From = 0;
            da1.To = 1;
            da1.AutoReverse = false;

            da2 = new DoubleAnimation();
            da2.From = 1;
            da2.To = 0;
            da2.AutoReverse = false;

            GetGraphicsInfo();
            if (images != null)
                GraphicsImage.Source = images[nextImageIndex];
            this.Cursor = Cursors.Wait;
            if (!(bool)props[StateConstants.SILENTINSTALL])
            {
                this.Activate();
            }
            // The worker starts before the feature and program lists are built, so those lists are
            // built on the UI thread while the install runs; their failures are only traced.
            InstallWorker.RunWorkerAsync();
            try
            {
                progressform.CreateInstalledFeatureListForConfigurator();
                progressform.CreateAfterInstallProgramsList();
                
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception caught in NGProgressForm Load event" + ex.Message + ex.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// Closing is refused while the worker is busy, after an Alt+F4, or while the slideshow
        /// still has to finish; resetting bFormClosing means Alt+F4 blocks only one attempt.
        /// </summary>
        private void NGProgressForm_FormClosing(object sender, CancelEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            if (InstallWorker.IsBusy || bFormClosing || bShowallImages == true)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        private void NGProgressForm_KeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, F4 arrives as a system key, so SystemKey is checked rather than Key.
            if ((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.F4))
            {
                bFormClosing = true;
            }
        }

        /// <summary>
        /// With 3 images the indexes run 0, 1, 2; at 2 the index becomes -1 and the next image is
        /// 0. bShowallImages is cleared before DialogResult is set so that FormClosing does not
        /// cancel that close.
        /// </summary>
        private void ImageDisplay_Completed(object sender, EventArgs e)
        {
            if (nextImageIndex == images.Count - 1)
            {
                nextImageIndex = -1;
                bShowallImages = false;
                if (bInstallSuccess == true)
                {
                    DialogResult = true;
                    sb.Stop();
                    return;
                }
                else if (bInstallFailure == true)
                {
                    DialogResult = false;
                    sb.Stop();
                    return;
                }

                // When looping is off and no result is waiting, the slideshow stops on the last
                // image.
                if (bLoopImages != true) //if stop
                {
                    sb.Stop();
                    return;
                }
            }
            GraphicsImage.Source = images[++nextImageIndex];
            sb.Begin(this);
        }

        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// CYCLETIME is read as whole seconds and made positive, so "-8" gives 8 s; a missing,
        /// empty or non-integer value gives 5 s.
        /// </summary>
        private void GetGraphicsInfo()
        {
            Duration time;
            if (props[StateConstants.CYCLETIME] != null && props[StateConstants.CYCLETIME] != (object)string.Empty)
            {
                int tempInt = -1;
                string tempStr = props[StateConstants.CYCLETIME].ToString();
                if (Int32.TryParse(tempStr, out tempInt))
                {
                    tempInt = Convert.ToInt32(tempStr);
                    tempInt = Math.Abs(tempInt);
                    tempStr = tempInt.ToString();
                    time = new Duration(TimeSpan.FromSeconds(Convert.ToDouble(tempStr)));
                  }
                else
                    time = new Duration(TimeSpan.FromSeconds(Convert.ToDouble("5")));
            }
            else
                time = new Duration(TimeSpan.FromSeconds(Convert.ToDouble("5")));

            sb.Duration = time;
            // Each fade lasts half of the seconds component, using integer division, so a 5 s
            // cycle gives two 2 s fades.
            da1.Duration = da2.Duration = new Duration(TimeSpan.FromSeconds((time.TimeSpan.Seconds) / 2));

            // A Timeline's BeginTime defaults to zero, so da2 starts when da1 ends; with 5 s, the
            // image fades in from 0 to 2 s and out from 2 to 4 s within the 5 s storyboard.
            da2.BeginTime = ((da1.BeginTime == null) ? (TimeSpan?)null : (da1.BeginTime + da1.Duration.TimeSpan));
            sb.Children.Add(da1);
            sb.Children.Add(da2);

            Storyboard.SetTargetName(da1, "GraphicsImage");
            Storyboard.SetTargetName(da2, "GraphicsImage");

            // The value counts as true only when it equals "true" in any case; any other value
            // sets the flag to false.
            if (props[StateConstants.LOOPIMAGES] != null)
            {
                if (props[StateConstants.LOOPIMAGES].ToString().ToLower() == "true")
                    bLoopImages = true;
                else
                    bLoopImages = false;
            }

            if (props[StateConstants.SHOWALLIMAGES] != null)
            {
                if (props[StateConstants.SHOWALLIMAGES].ToString().ToLower() == "true")
                    bShowallImages = true;
                else
                    bShowallImages = false;
            }

        }

        #endregion Private Methods
    }
}
