/*
 * Shows a feature-selection window with a destination folder box and a custom-destination
 * checkbox, and passes nearly all feature logic to a FeatureForm built from the same shared props
 * Hashtable. The constructor marks the window as created in props and then builds the FeatureForm.
 * On Load the window clears old child nodes, lets FeatureForm fill the tree, and then sets the
 * destination path and button states. Each handler calls the matching FeatureForm method and
 * copies FeatureForm's flags (bDialogResult, bNextButtonEnableorDisable, bFormClosing,
 * m_TempProgramFiles) back into this window's controls.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxtaVan;

namespace IxtaVan.NextGen
{
    public partial class MultiDirFeatureForm : Window
    {
        #region Declarations
        /// <summary>
        /// Shared state table, handed unchanged to FeatureForm, so keys written here (custom
        /// destination flag, main install folder) are the ones FeatureForm and the caller see.
        /// </summary>
        private Hashtable props;

        /// <summary>
        /// Pass-through to FeatureForm; it works only after the constructor has created
        /// m_featureform.
        /// </summary>
        public string SFeatureList
        {
            get
            {
                return m_featureform.SFeatureList; 
            }
            set
            { m_featureform.SFeatureList = value; }
        }

        public string SExcludeFeatureList
        {
            get { return m_featureform.SExcludeFeatureList; }

            set
            { m_featureform.SExcludeFeatureList = value; }
        }

        /// <summary>
        /// Write-only pass-throughs; the values are stored in FeatureForm, not in this window.
        /// </summary>
        public string SInstallDir
        {
            set
            {
                m_featureform.SInstallDir = value;
            }
        }

        public string SRegInstallDir
        {
            set
            {
                m_featureform.SRegInstallDir = value;
            }
        }

        /// <summary>
        /// Holds the feature state and logic this window shows; it is created in the constructor
        /// and used by every handler.
        /// </summary>
        FeatureForm m_featureform = null;


       
        #endregion Declarations

        /// <summary>
        /// The created flag is written to props before FeatureForm is built, so it is already set
        /// when FeatureForm receives the table.
        /// </summary>
        public MultiDirFeatureForm(Hashtable _props)
        {
            props = _props;

            InitializeComponent();

            // Lets the borderless-style window be dragged by pressing the left button anywhere on
            // it.
            this.MouseLeftButtonDown += delegate { DragMove(); };

            // ensure that Multi Directory feature form show above the settings form
            this.Topmost = true;

            //set property that flags that Multidirectoryform was created
            props[StateConstants.MULTIDIRFEATUREFORMCREATED] = "true";

            m_featureform = new FeatureForm(props);
        }


          

        private void MultiDirFeatureFormBack_Click(object sender, RoutedEventArgs e)
        {
            
            m_featureform.ProcessFeatureForm_BackClick(this);

            // Setting DialogResult closes a modal window, so it is set only when FeatureForm has
            // not already set it.
            if (!m_featureform.bDialogResultSet)
                DialogResult = m_featureform.bDialogResult;
        }


        private void MultiDirFeatureFormViewInstallGuide_Click(object sender, RoutedEventArgs e)
        {

            //ensure that form is not always on top 
            this.Topmost = false;

            m_featureform.FeatureFormViewInstallGuide_Click(sender, e);
        }


        private void MultiDirFeatureFormNext_Click(object sender, RoutedEventArgs e)
        {

            m_featureform.ProcessfeatureForm_NextClick(this);

            // When FeatureForm reports it returned, the text box shows its temp folder.
            if (m_featureform.returnedFromFeatureForm == true)
                BrowseTextBox.Text = m_featureform.m_TempProgramFiles;

            //record state of custom destination checkbox
            if ((CustomDestinatonCheckBox.IsChecked == true) && (CustomDestinatonCheckBox.IsEnabled == true))
                props[StateConstants.FEATUREFORMCUSTOMDESTINATIONCHECK] = "true";
            else
                if (props.ContainsKey(StateConstants.FEATUREFORMCUSTOMDESTINATIONCHECK))
                    props.Remove(StateConstants.FEATUREFORMCUSTOMDESTINATIONCHECK);

            // The dialog closes with FeatureForm's result only when not modifying, not returned
            // from FeatureForm, and no result set yet.
            if ((!Helper.DoingModify(props))&&(!m_featureform.returnedFromFeatureForm)&&(!m_featureform.bDialogResultSet))
                DialogResult = m_featureform.bDialogResult;

        }

        private void MultiDirFeatureFormCancel_Click(object sender, RoutedEventArgs e)
        {
            m_featureform.ProcessFeatureForm_CancelClick(this);
        }

        [ExcludeFromCodeCoverage]
        private void MultiDirFeatureForm_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            m_featureform.FeatureForm_SelectedItemChanged(sender, e);

            FeatureCost.Text = m_featureform.GetFeatureCostText();
            FeatureText.Text = m_featureform.GetFeatureText();

            FeatureCost.Visibility = m_featureform.GetFeatureCostTextVisibility();
        }


        /// <summary>
        /// Public so it can be wired to tree events; FeatureForm recomputes the flag first, then
        /// the Next button mirrors it and the checkbox enablement is rechecked.
        /// </summary>
        public void EnableorDisableNextButton(object sender, RoutedEventArgs e)
        {
            m_featureform.EnableorDisableNextButton(sender, e);
            MultiDirFeatureFormNext.IsEnabled = m_featureform.bNextButtonEnableorDisable;

            EnableDisableCustomDestinationCheckBox();
        }

        private void EnableDisableCustomDestinationCheckBox()
        {
            //changes should only be enabled after a 'maintain features' selection AND ANOTHER CHANGE (diff 1 selected in feature list)
            // enable if changes were made

            if (Helper.DoingModify(props))
            {
                // Checkbox enablement is recomputed only in modify mode; other modes leave it
                // alone.
                FeatureCollection roll = props[StateConstants.LISTFEATURENODES] as FeatureCollection;

                FeatureCollection to_install =  m_featureform.CollectFeatureListToInstall(roll);

                FeatureCollection diff = m_featureform.CompareFeatureChanges(m_featureform.OriginalInstalledFeatureList, to_install);

                // A null diff disables the checkbox; an empty diff leaves its current state
                // unchanged.
                if (diff == null)
                {

                    CustomDestinatonCheckBox.IsEnabled = false;
                    return;
                }

                // Enabled only when some changed node is CheckedForInstall, e.g. a diff of two
                // nodes where one is CheckedForInstall enables it, while a diff of only removals
                // disables it.
                if (diff.Count > 0)
                {
                    bool bChange = false;

                    foreach (FeatureNode f in diff)
                    {
                        if (f.SelectedState == FeatureNode.SelectedStates.CheckedForInstall)
                        {
                            bChange = true;
                            break;
                        }
                    }

                    if (bChange)
                    {

                        CustomDestinatonCheckBox.IsEnabled = true;
                    }
                    else
                        CustomDestinatonCheckBox.IsEnabled = false;
                }
            }

        }


        /// <summary>
        /// Restores prior choices into the controls after FeatureForm fills the tree, then forces
        /// one button-state pass and brings the window forward.
        /// </summary>
        private void MultiDirFeatureForm_Load(object sender, RoutedEventArgs e)
        {
            
            // ensure that when the form first loads it does not always cover the settings form
            this.Topmost = false;


            //clear out all children of the feature nodes so that /modify doesn't keep the previous selections
            FeatureCollection roll = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
            foreach (FeatureNode f in roll)
            {
                if (f.Children != null)
                    f.Children.Clear();
            }


            m_featureform.FeatureForm_Load_Worker(sender, e, FeatureTree, this);
            MultiDirFeatureFormNext.IsEnabled = m_featureform.bNextButtonEnableorDisable;

            MultiDirFeatureFormViewInstallGuide.Visibility = m_featureform.GetViewInstallGuideVisibility();

            // Must run before SetDestinationPath, which writes the checkbox state back to props;
            // reversed, an unchecked box would delete the stored "true" before it was read.
            SetCustomizeDestinationCheckBox();
            SetDestinationPath();

            MultiDirFeatureFormBack.Visibility = m_featureform.GetFeatureFormBackVisibility();

            // Modify and upgrade runs always start with the checkbox cleared and disabled.
            if (Helper.DoingModify(props) || Helper.DoingUpgrade(props))
            {
                CustomDestinatonCheckBox.IsEnabled = false;
                CustomDestinatonCheckBox.IsChecked = false;
            }

            // Placeholder arguments for calling the event handler directly.
            object param0 = new object();
            RoutedEventArgs param1 = new RoutedEventArgs();

            //force initial pass to ensure button state is correct
            EnableorDisableNextButton(param0, param1);


            //bring the form to the front - it should appear on top of the settings window
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new Action(
                    delegate()
                    {
                        // Queued at Background priority so it runs after pending work in the
                        // dispatcher queue; Topmost is set again here after Load turned it off.
                        this.WindowState = WindowState.Normal;
                        this.Activate();
                        this.Focus();
                        this.Topmost = true;
                    }
                ));

        }

        private void SetCustomizeDestinationCheckBox()
        {
            if ((props.ContainsKey(StateConstants.FEATUREFORMCUSTOMDESTINATIONCHECK)) && ((string)props[StateConstants.FEATUREFORMCUSTOMDESTINATIONCHECK] == "true"))
            {
                CustomDestinatonCheckBox.IsChecked = true;
            }
        }


        /// <summary>
        /// Prefers a non-empty "System Base Installation" string and otherwise uses FeatureForm's
        /// temp folder, e.g. key absent or empty gives m_TempProgramFiles.
        /// </summary>
        private void SetDestinationPath()
        {
            string InstallPath;

            if (props["System Base Installation"] != null)
            {
                InstallPath = props["System Base Installation"] as string;

                if (!String.IsNullOrEmpty(InstallPath))
                {
                    BrowseTextBox.Text = InstallPath;
                }
                else
                    BrowseTextBox.Text = m_featureform.m_TempProgramFiles;
            }
            else
                BrowseTextBox.Text = m_featureform.m_TempProgramFiles;

            //record state of custom destination checkbox
            if ((CustomDestinatonCheckBox.IsChecked == true) && (CustomDestinatonCheckBox.IsEnabled == true))
                props[StateConstants.FEATUREFORMCUSTOMDESTINATIONCHECK] = "true";
            else
                if (props.ContainsKey(StateConstants.FEATUREFORMCUSTOMDESTINATIONCHECK))
                    props.Remove(StateConstants.FEATUREFORMCUSTOMDESTINATIONCHECK);

            // Chained assignment stores the shown path both in props and in FeatureForm so both
            // agree.
            props[StateConstants.MAININSTALLFOLDER] = m_featureform.m_TempProgramFiles = BrowseTextBox.Text;
        }

        [ExcludeFromCodeCoverage]
        private void MultiDirFeatureForm_KeyDown(object sender, KeyEventArgs e)
        {
            m_featureform.FeatureForm_KeyDown(sender, e);
            // Copies the closing flag so the closing handler sees FeatureForm's decision.
            bFormClosing = m_featureform.bFormClosing;

            MultiDirFeatureFormNext.IsEnabled = m_featureform.bNextButtonEnableorDisable;
        }


        /// <summary>
        /// Any mouse movement over the window drops Topmost so other windows can come in front.
        /// </summary>
        private void MultiDirFeatureForm_MouseMove(object sender, MouseEventArgs e)
        {
            this.Topmost = false;
        }


        #region Form Closing

        bool bFormClosing;

        [ExcludeFromCodeCoverage]
        private void MultiDirFeatureForm_FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_featureform.FeatureForm_FormClosing(sender, e);

            bFormClosing = m_featureform.bFormClosing;


            // When FeatureForm asks to stop the close, it is cancelled and the flag reset, so a
            // later close goes through unless flagged again.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }

        }

        #endregion Form Closing

        /// <summary>
        /// Runs FeatureForm's silent path without showing this window and returns its nullable
        /// result as is.
        /// </summary>
        public bool? SilentCall()
        {
            bool? ret = m_featureform.SilentCall();

            return ret;
        }



    }
}
