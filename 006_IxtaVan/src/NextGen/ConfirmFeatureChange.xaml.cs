namespace IxtaVan.NextGen
{
    using System;
    using System.Collections;
    using System.Windows;
    using System.Windows.Input;
    using System.Diagnostics;
    using System.Windows.Controls;
    using System.IO;
    using System.Resources;
    #region Confirm Feature Change
    public partial class ConfirmFeatureChange : System.Windows.Window
    {
        #region Private Variable Declaration

        /// <summary>
        /// Read from the shared state table under StateConstants.OPTIONS; it may be null, so the
        /// Loaded handler checks it before use, and the guide button stays hidden when it is null.
        /// </summary>
        private CInstallOptions MyOpts;

        /// <summary>
        /// Feature List That are going to be added.
        /// </summary>
        private FeatureCollection Added;

        /// <summary>
        /// Feature List That are going to be removed.
        /// </summary>
        private FeatureCollection Removed;

        /// <summary>
        /// Hash Table object that stores the state ,file name and other information needed to communicate between windows.
        /// </summary>
        private Hashtable props;

        /// <summary>
        /// Class the has all needed strings ,created to minimize overhead related to localization.
        /// </summary>
        private LocalizedStrings lss;

        /// <summary>
        /// Boolean that checks is the install is going to quit ,usually because a cancel button click.
        /// </summary>
        private bool exitSetup;

        /// <summary>
        /// Boolean set when Alt + F4 is pressed, so that the form does not close through it.
        /// </summary>
        private bool bFormClosing;
        #endregion

        #region Delegated Variable Accessors
        /// <summary>
        /// Property that sets and gets procedural value oof the exitSetup boolean.
        /// </summary>
        public bool ExitSetup
        {
            get
            {
                return this.exitSetup;
            }

            set
            {
                this.exitSetup = value;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor that updates the Tree Views with the newly added and delete features.
        /// </summary>
        /// <param name="_props">Hash Table object that stores the state ,file name and other information needed to communicate between windows</param>
        /// <param name="_added">Feature List That are going to be added.s</param>
        /// <param name="_removed">Feature List That are going to be removed.</param>
        public ConfirmFeatureChange(Hashtable _props, FeatureCollection _added, FeatureCollection _removed)
        {
            // Every failure here is traced and swallowed, so the window can still open half set
            // up, with lss or the trees left unset.
            try
            {
                this.props = _props;
                this.exitSetup = false;
                this.Added = _added;
                this.Removed = _removed;

                InitializeComponent();

                this.MouseLeftButtonDown += delegate
                {
                    DragMove();
                };

                this.Topmost = true;

                // The "as" casts give null, not an exception, when the table holds no entry or one
                // of another type.
                this.MyOpts = this.props[StateConstants.OPTIONS] as CInstallOptions;

                this.lss = this.props[StateConstants.LOCALIZECLASS] as LocalizedStrings;

                // A null lss throws here, the catch takes it, and AddFeatureData is then never
                // run, so both trees stay empty.
                this.Title = this.lss.LocalizedFormTitle;

                AddFeatureData();

            }
            catch (Exception error)
            {
                Trace.WriteLine("Exception caught in ConfirmFeatureChange constructor" + error.Message + error.StackTrace, TraceEventType.Warning.ToString());
            }
        }
        #endregion

        /// <summary>
        /// This method set and populates the Tree View with the new features.
        /// </summary>
        private void AddFeatureData()
        {
            // The full feature list is needed only to turn a child's FeatureParent name into its
            // parent's title and node; it may be null when the table lacks the entry.
            FeatureCollection originalFeatures = props[StateConstants.LISTFEATURENODES] as FeatureCollection;

            TreeViewOperations tvo = new TreeViewOperations();

            // An empty list hides both its tree and its label instead of showing an empty box;
            // Added and Removed must not be null, or Count throws.
            if (this.Added.Count > 0)
            {
                tvo.AddItemsToTreeView(originalFeatures, this.Added, this.TreeViewAdded);
            }
            else
            {
                this.TreeViewAdded.Visibility = Visibility.Hidden;
                this.LabelAdd.Visibility = Visibility.Hidden;
            }

            if (this.Removed.Count > 0)
            {
                tvo.AddItemsToTreeView(originalFeatures, this.Removed, this.TreeViewRemoved);
            }
            else
            {
                this.TreeViewRemoved.Visibility = Visibility.Hidden;
                this.LabelRemove.Visibility = Visibility.Hidden;

            }
        }

        /// <summary>
        /// Event handler that set the Dialog result to false and goes back a window.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmFeatureChangeBack_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Event Handler that sets the Dialog Result to true to confirm the feature changes.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmFeatureChangeModify_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Event handler that closes the install when a cancel button is pressed.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmFeatureChangeCancel_Click(object sender, RoutedEventArgs e)
        {
            // Topmost is dropped before showing another window so the new one is not hidden behind
            // this one.
            this.Topmost = false;

            CancelForm cf = new CancelForm(props);

            bool? isCanceled = cf.ShowDialog();

            // The CancelForm answers false when the user confirms leaving setup; null or true
            // keeps this dialog open.
            if (isCanceled == false)
            {
                // Setting DialogResult closes the dialog, and ExitSetup tells the caller this
                // false means quit, not Back.
                this.DialogResult = false;
                this.ExitSetup = true;
            }
        }

        /// <summary>
        /// Event handler that shows the install guide when the button is clicked
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmFeatureChangeViewInstallGuide_Click(object sender, RoutedEventArgs e)
        {
            // Topmost is turned off so the guide can come to the front, and it stays off for the
            // rest of this window's life.
            this.Topmost = false;

            // The guide is looked up in the folder holding the XMLFILE entry; a null path gives a
            // null folder.
            HelpFileNode.DisplayInstallGuide(Path.GetDirectoryName(props[StateConstants.XMLFILE] as string), MyOpts, props);
        }

        /// <summary>
        /// Event Handler that keeps the form from closing when the alt + f4 buttons were pressed.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmFeatureChange_FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only a close started by Alt+F4 is cancelled; the flag is cleared at once so the next
            // close, for example from a button setting DialogResult, goes through.
            if (bFormClosing)
            {
                e.Cancel = true;
                this.bFormClosing = false;
            }

        }
        /// <summary>
        /// Event Handler that notes when the alt + f4 buttons are pressed.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmFeatureChange_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // WPF reports Alt combinations as Key.System, so F4 is read from SystemKey; Modifiers
            // must be exactly Alt, so Ctrl+Alt+F4 is not caught.
            if ((System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.F4))
            {
                this.bFormClosing = true;
            }
        }

        /// <summary>
        ///  Event Handler that shows the install guide button if it is enabled.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmFeatureChange_Load(object sender, RoutedEventArgs e)
        {
            // The guide button shows only when options exist and enable it; Hidden keeps its place
            // in the layout.
            if (this.MyOpts != null && MyOpts.Contains(CInstallOptions.Options.InstallGuideButton))
            {
                this.ConfirmFeatureChangeViewInstallGuide.Visibility = Visibility.Visible;
            }
            else
            {
                this.ConfirmFeatureChangeViewInstallGuide.Visibility = Visibility.Hidden;
            }
        }
    }
    #endregion

    #region Tree Node Population Operations
    /// <summary>
    /// Class that populates and updates the Tree Nodes
    /// </summary>
    public class TreeViewOperations
    {
        /// <summary>
        /// Method that adds it the two tree views.
        /// </summary>
        /// <param name="feats">Collection of all product features.</param>
        /// <param name="FeatureColl">Collection of the newly selected features.</param>
        /// <param name="treeView">The specific treeview to be populated.</param>
        public void AddItemsToTreeView(FeatureCollection feats, FeatureCollection FeatureColl, TreeView treeView )
        {
            //Goes through all the features that are newly installed or removed.
            foreach (FeatureNode node in FeatureColl)
            {
                // A feature with a parent goes one level under that parent's title; one without a
                // parent becomes a root item. Deeper nesting is not built: a grandchild hangs
                // under its direct parent's title only.
                if (node.FeatureParent != null)
                {
                    // An empty parent stays empty when no feature matches FeatureParent, so no
                    // header then matches it below.
                    string parent = string.Empty;

                    //Checks for extra navigation overhead since it is very possible that a feature could be on child of another.
                    //Goes get the new features root title so it can find it on the tree view.
                    foreach (FeatureNode nodechecker in feats)
                    {
                        // Only the first match is kept; later features with the same name are
                        // ignored.
                        if (String.IsNullOrEmpty(parent) && nodechecker.FeatureName == node.FeatureParent)
                        {
                           parent =  nodechecker.FeatureTitle;
                        }
                    }

                    System.Windows.Controls.TreeViewItem tviparentcheck = null;

                    //Checks if the root already exists on the Tree View.
                    foreach (System.Windows.Controls.TreeViewItem tvichecker in treeView.Items)
                    {
                        // Root items are matched by header text, so two parents with the same
                        // title share one root.
                        if (tviparentcheck == null && tvichecker.Header.ToString() == parent)
                        {
                            tviparentcheck = tvichecker;
                        }
                    }

                    //If it does it updated the Treeview.
                    if (tviparentcheck != null)
                    {
                        System.Windows.Controls.TreeViewItem tvinodeExists = new System.Windows.Controls.TreeViewItem();

                        tvinodeExists.Header = node.FeatureTitle;

                        tvinodeExists.IsExpanded = true;

                        tviparentcheck.Items.Add(tvinodeExists);
                    }
                    //else it goes back and searched for a parent root that does not exist in the treeview.
                    //It then add both feature and root to the Tree View.
                    else
                    {
                        // Reached when no root shows the parent's title yet, for example the first
                        // child of that parent in this list.
                        FeatureNode parentedfeature = null;

                        //Checks for extra navigation overhead since it is very possible that a feature could be on child of another.
                        //Goes through the feature colleciton and sets parent node of the parent of the newly selecte featurel.
                        foreach (FeatureNode nodechecker in feats)
                        {
                            if (parentedfeature == null && nodechecker.FeatureName == node.FeatureParent)
                            {
                                parentedfeature = nodechecker;
                            }
                        }

                        //Parent root is created to add to treeview.
                        System.Windows.Controls.TreeViewItem tviparent = new System.Windows.Controls.TreeViewItem();

                        // If no feature in the full list has the FeatureParent name,
                        // parentedfeature stays null and this line throws a
                        // NullReferenceException.
                        tviparent.Header = parentedfeature.FeatureTitle;

                        tviparent.IsExpanded = true;
                        //Adds the root.
                        treeView.Items.Add(tviparent);
                        //Childed feature that is actually the newly selected feature is created to be added on the treeview under the root.
                        System.Windows.Controls.TreeViewItem tvinode = new System.Windows.Controls.TreeViewItem();

                        tvinode.Header = node.FeatureTitle;

                        tvinode.IsExpanded = true;
                        //Adds the newly selected feature.
                        tviparent.Items.Add(tvinode);

                    }
                }
                //This is ONLY for features that have a root and no child features.
                else
                {
                    //Create the child root and sets it as expanded since it has no children underneath it.
                    System.Windows.Controls.TreeViewItem tvinode = new System.Windows.Controls.TreeViewItem();

                    tvinode.Header = node.FeatureTitle;

                    tvinode.IsExpanded = true;

                    treeView.Items.Add(tvinode);
                }
            }
        }
    }
    #endregion
}
