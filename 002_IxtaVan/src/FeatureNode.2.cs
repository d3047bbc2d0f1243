using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace IxtaVan
{
    /// <summary>
    /// A node in the feature checkbox tree. Checking or enabling a node pushes the value down to
    /// its children and re-derives each parent's state from its children.
    /// </summary>
    [Serializable]
    public class FeatureNode : ICloneable, INotifyPropertyChanged
    {
        #region Fields

        private string featurename;
        private string configparent;

        public string OwnerGuid;

        /// <summary>
        /// QP rule for parent - This is used for determining this nodes parent
        /// </summary>
        public string QPParent;

        /// <summary>
        /// This is the features parent - defined by TW
        /// </summary>
        public string FeatureParent;

        /// <summary>
        /// This is the prereq defined for this feature , in CSV format e.g Prereq_A,Prereq_B. This is a whole rule of prereqs 
        /// </summary>
        public string Prerequisite;

        /// <summary>
        /// This is the prod guid for the parent feature which we get from the MSI - only meant for software dev/engineer/hardware dev.
        /// </summary>
        public string MSIProdGuid;

        public string FeatureComment;

        public string FeatureTitle;

        public bool MsiRequires;
        public bool UpgradeRequires;

        /// <summary>
        /// This is a reason why another feature has become disallowed - probably because this one is installed
        /// </summary>
        private string DisallowReason;

        /// <summary>
        /// These are the list of features which need to be installed BEFORE this one - we dynamically add and subtract from this list dependent on the users choices.
        /// </summary>
        public string preinstallfeatures;

        /// <summary>
        /// This is the filepath we get from the xml/ini to reference
        /// </summary>
        public string IniFilePath;

        /// <summary>
        /// This is the relative filepath - if the patch file for TW is also we store the relative path here. it is used to append to the firstdir var and then work out the full path
        /// </summary>
        public string RelativePath;

        /// <summary>
        /// This is a product feature - which needs ot be rolled back after a failed child feature install - a product feature is one which returns 0 - eg it is the full core product
        /// </summary>
        public bool ProductFeatureNode;
        /// <summary>
        /// Is this feature multipleinstall - read from the xml for the feature/product
        /// </summary>
        public bool IsMultipleInstall;

        /// <summary>
        /// If the product is multiple install - we dont allow this option to be changed in the GUI
        /// </summary>
        public bool IsOverrideMultipleInstall;

        /// <summary>
        /// If the installation is multiple install - we dont allow the use to change the local directory
        /// </summary>
        public bool IsCustomPathDisabled;

        /// <summary>
        /// This is the custom local directory for mult i install featuires
        /// </summary>
        public string CustomLocalDirectory;

        /// <summary>
        /// This is the local directory for WWDefaultDir and child uses
        /// </summary>
        public string LocalDirectory;

        bool ischanged;
        #endregion

        public StringBuilder QPParentList;

        /// <summary>
        /// This is the userspecified State of the Feature
        /// </summary>
        private FeatureStates currentfeaturestate;
        private DefaultCheckState featurecheckdefaultstate;

        /// <summary>
        /// This is the cost used for memory usage and disk usage calculations
        /// </summary>
        public long Cost;

        public FeatureStates CurrentFeatureState
        {
            get { return currentfeaturestate; }
        }

        public bool IsProductQP
        {
            get { return ProductFeatureNode; }
            set { ProductFeatureNode = value; }
        }

        public DefaultCheckState FeatureDefaultCheckState
        {
            get { return featurecheckdefaultstate; }
            set { featurecheckdefaultstate = value; }
        }


        /// <summary>
        /// This method will test if the FeatureNode is in the given featurestate
        /// </summary>
        /// <param name="tst"></param>
        /// <returns></returns>
        public bool ContainsFeatureState(FeatureStates tst)
        {

            // True only when every bit in tst is set. For example, with tst 3
            // (MsiRequiredForInstall and UserRequiredForInstall) and current state 1, the result
            // is false. None (0) always matches.
            if ((((byte)tst & (byte)currentfeaturestate) == (byte)tst)) return true;
            return false;
        }

        public string FeatureName
        {
            get { return featurename; }
        }
        public string ConfigParent
        {
            get { return configparent; }

        }

        /// <summary>
        /// Function to remove all featurestates ie set the state to FeatureNone
        /// </summary>
        /// <returns></returns>
        public FeatureStates RemoveFeatureState() 
        {
            currentfeaturestate = FeatureStates.None;
            return currentfeaturestate;
        }


        public bool IsChanged
        {
            get { return ischanged; }
            set { ischanged = value; }
        }

        /// <summary>
        /// This removes a featurestate from the feature in question.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public FeatureStates RemoveFeatureState(FeatureStates val) 
        {

            Trace.WriteLine("Removing feature state " + FeatureName + " in " + MSIProdGuid + " to " + val.ToString(),TraceEventType.Information.ToString());
            currentfeaturestate = (FeatureStates)((byte)currentfeaturestate & ~(byte)val);

            return currentfeaturestate;
        }
        /// <summary>
        /// This method will Add a featurestate - which is formed by ORing the state.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public FeatureStates AddFeatureState(FeatureStates val)
        {

            Trace.WriteLine("Updating feature " + FeatureName + " in " + MSIProdGuid + " to " + val.ToString(),TraceEventType.Information.ToString());
            // OR-ing is idempotent. For example, current state 1 with 8 added gives 9, and adding
            // 8 again leaves 9.
            currentfeaturestate = (FeatureStates)((byte)currentfeaturestate | (byte)val);

            return currentfeaturestate;

        }

        /// <summary>
        /// This property holds the reason why another feature got disallowed via user interaction
        /// </summary>
        public string FeatureDisallowReason
        {
            get { return DisallowReason; }
            set { DisallowReason = value; }
        }

        /// <summary>
        /// This method clones the FeatureNode
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone()
        {
            var d =  this.MemberwiseClone() as FeatureNode;
            
            if (this.InstallFeaturesThatFollowThisOne != null)
            {
                d.InstallFeaturesThatFollowThisOne = new Hashtable();
                foreach (DictionaryEntry a in this.InstallFeaturesThatFollowThisOne)
                {
                    if (!d.InstallFeaturesThatFollowThisOne.ContainsKey(a.Key))
                        d.InstallFeaturesThatFollowThisOne.Add(a.Key, a.Value);
                }
            }
            return d;
        
        }

        /// <summary>
        /// Adds additional Featurenames which need ot be installed after this one
        /// </summary>
        /// <param name="requires"></param>
        public void AddDependentInstallFeatures(string requires) 
        {
            // A null list adds nothing.
            if (requires != null)
            {
                // Names are split on commas with no trimming, so surrounding spaces stay part of
                // the key. Key and value are the same name, and a repeated name is added once.
                string[] f = requires.Split(',');
                foreach (string g in f)
                {
                    if (!(this.InstallFeaturesThatFollowThisOne.Contains(g)))
                    {
                        this.InstallFeaturesThatFollowThisOne.Add(g, g);
                    }
                }
            }
            
        }


        /// <summary>
        /// This enum holds all possible default states a featurenode can be in
        /// </summary>
        public enum DefaultCheckState
        {

            CheckedByDefault,
            NotCheckedByDefault,
            UnSpecified,

        }

        /// <summary>
        /// This is the state we set in the fnode and set to SelectedStates.CheckedForInstall if we arent disallowed.
        /// A GreyChecked state means that the feature has been checked in the UI but is never checked to be installed as its a prereq of something - or is disallowed.
        /// This is compared in SetupInstaller's GetcheckedFeatureNames method if a feature is checked we look at its
        /// state - if its checked for install it makes it into the installlist
        /// </summary>
        public SelectedStates SelectedState = SelectedStates.NotSet;

        /// <summary>
        /// A dynamic list of all the products which need to be installed well this feature is checked in the gui - maybe renamed to Successors
        /// </summary>
        public Hashtable InstallFeaturesThatFollowThisOne = new Hashtable();

        /// <summary>
        /// Each member is a distinct power of two up to 64, so any combination fits the byte base
        /// type.
        /// </summary>
        [Flags]
        public enum FeatureStates:byte
        {
            /// <summary>
            /// This is the default - no users states
            /// </summary>
            None = 0x00,

            /// <summary>
            /// This is a state where the MSI tells us we need to install this - cant be cancelled
            /// </summary>
            MsiRequiredForInstall = 1,
            /// <summary>
            /// This is a user forced selection - will override any other states 
            /// </summary>
            UserRequiredForInstall = 2,
            /// <summary>
            /// This is a state where the MSI tells us this feature needs to be selected
            /// </summary>
            MsiRequiredForUpgrade = 4,
            /// <summary>
            /// This is our forced selection - for upgrading
            /// </summary>
            UserRequiredForUpgrade = 8,
            /// <summary>
            /// This is a state where an optional prereq has been disallowed by the UI setup too
            /// </summary>
            DisallowedPrereq = 16,
            /// <summary>
            /// This is a hack - overide above - used when someone checks a feature in the UI - then we need to install it
            /// </summary>
            RequiredByAnotherFeature = 32,
            /// <summary>
            /// This is a package feature which needs to be hidden in the UI - it will always install with its package
            /// </summary>
            HiddenInUI = 64,
        }
        /// <summary>
        /// This are the states which are only used in the GUI - and are calculated dynamically by SetChecked etc
        /// </summary>
        public enum SelectedStates
        {
            /// <summary>
            /// Required but not checked state
            /// </summary>
            GreyChecked,
            /// <summary>
            /// Neither required nor checked state
            /// </summary>
            NotCheckedForInstall,
            /// <summary>
            /// This is the default state - which if checked is a product to be installed and missing etc
            /// </summary>
            CheckedForInstall,
            /// <summary>
            /// This is the initial value produced in the setupfile - not trusted state - in the patch area - we never use this now - we must always base our state on
            /// installed state
            /// </summary>
            NotSet,
            /// <summary>
            /// This is a temporary method to deactivate the UI - the product is installed and the previously installed feature will be installed
            /// </summary>
            InstalledPreviously,
           
        }
        #region WPF related
        /// <summary>
        /// New nodes start unchecked and enabled.
        /// </summary>
        private bool? _isChecked = false;
        private bool _isEnabled = true;


        public FeatureNode(string _name, string _parent, string _prereq, string _msiguid, string _description, 
            string _configparent,bool _ismultipleinstall=false,
            bool _isoverridemultipleinstall=false,string _customlocaldirectory=null)
        {
            featurename = _name;
            FeatureTitle = _name;
            FeatureParent = _parent;
            Prerequisite = _prereq;
            MSIProdGuid = _msiguid;
            FeatureComment = _description;
            configparent = _configparent;
            IsMultipleInstall = _ismultipleinstall;
            IsOverrideMultipleInstall = _isoverridemultipleinstall;
            CustomLocalDirectory = _customlocaldirectory;
            // Name and FeatureTitle both start as the feature name. No handlers are attached yet,
            // so this notification goes nowhere.
            Name = _name;
            // Children and QPParentList are always created here. The tree code relies on Children
            // never being null.
            Children = new List<FeatureNode>();
            QPParentList = new StringBuilder();
        }



        public List<FeatureNode> Children { get; private set; }
        public bool IsInitiallySelected { get; private set; }

        private bool updatedAllChildren = true;

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Setting through this property raises a change notification. Writing the
        /// CustomLocalDirectory field directly does not update bound UI.
        /// </summary>
        public string CustomlocalDirectory
        {
            get { return CustomLocalDirectory; }
            set
            {
                CustomLocalDirectory = value;
                OnPropertyChanged("CustomlocalDirectory");
            }
        }

        private FeatureNode _parent = null;
        public FeatureNode Parent { get { return _parent; } set { _parent = value; } }
        /// <summary>
        /// Call this from the base of the tree to initialize the entire tree's parents
        /// </summary>
        public void Initialize()
        {
            // Parent links are only set here. Until this runs from the root, every _parent is null
            // and no check or enable change reaches upward.
            foreach (FeatureNode child in Children)
            {
                child._parent = this;
                child.Initialize();
            }
        }

        /// <summary>
        /// Gets the check state of the node.
        /// If the value is true or false then all children are happen to have the same state, 
        ///   which matches the box value.
        /// If the value is null then the children are different
        /// This property cannot be set tothe value null, set the parent to null to set the children to null
        /// </summary>
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Changes made through the UI are ignored while the node is disabled. The private
                // cascade still reaches disabled children.
                if (IsEnabled)
                {
                    SetIsChecked(value, true, true);
                }
            }
        }

       private bool DisallowPrereqChanged=false;

        /// <summary>
        /// disables the controls e.g. a single install feature or if the user turns off patching
        /// </summary>
        public bool IsEnabled 
        {
            get { return _isEnabled; }
            set { SetIsEnabled(value, true, true); }
        }

       

        /// <summary>
        /// This method is a key part of the feature tree - when a feature is switched on/off we need to explicitly set the feature checkbox on and check all children with it and update the parent as well.
        /// If a feature is on in the gui - it must be shown as Installed and therefore the feature should appear checked
        /// </summary>
        /// <param name="value"></param>
        /// <param name="updateChildren"></param>
        /// <param name="updateParent"></param>
        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Returning when nothing changes is what ends the mutual calls between SetIsChecked
            // and VerifyCheckState up and down the tree.
            if (value == _isChecked)
                return;
            _isChecked = value;
            // A node flagged DisallowedPrereq cannot stay checked. SetCheckStateforDisallowPrereq
            // re-enters SetIsChecked with false, so from here on _isChecked is false and that
            // false is what cascades to the children below.
            if (IsChecked==true)
            {
                // SelectedState is only recomputed for enabled nodes. A disabled node keeps its
                // previous SelectedState.
                if (IsEnabled==true) SetCheckStateforDisallowPrereq();
            }
            if (IsChecked == false)
            {
                if (IsEnabled == true) SelectedState = SelectedStates.NotCheckedForInstall;
            }

            // A null (mixed) value is never pushed down, so children keep their individual states.
            // Only true or false is cascaded.
            if (updateChildren && _isChecked.HasValue)
            {
                // Cleared for the whole cascade. Each child's own VerifyCheckState asks this node
                // to recompute, and this node must wait until every child has its new value.
                updatedAllChildren = false;
                if (Children != null) Children.ForEach(c => c.SetIsChecked(_isChecked, true, false));
                updatedAllChildren = true;
            }
            VerifyCheckState();

            // The guard keeps the parent from recomputing while it is still pushing a new value
            // down to its children, so it never reads a half-updated set of children.
            if (updateParent && _parent != null && Parent.updatedAllChildren == true) { _parent.VerifyCheckState();  }
            // A root has no parent to refresh, so it re-derives its own state from its children
            // instead.
            if (_parent == null)
            {
                VerifyCheckState();
            }
            
            OnPropertyChanged("IsChecked");
        }
        private void SetCheckStateforDisallowPrereq()
        {
            if (this.ContainsFeatureState(IxtaVan.FeatureNode.FeatureStates.DisallowedPrereq))
            {

                if (_parent != null)
                {
                    if (_parent._parent != null)
                    {
                        _parent.DisallowPrereqChanged = true;
                        _parent.DisallowPrereqChanged = false;

                    }
                }
                SetIsChecked(false, true, false);

                this.SelectedState = SelectedStates.NotCheckedForInstall;
                return;
            }
            this.SelectedState = SelectedStates.CheckedForInstall;
        }
        /// <summary>
        /// This method calculates whether the a tripple or normal state checkbox should be used to display the feature
        /// </summary>
        private void VerifyCheckState()
        {
            // Leaves keep whatever value was set on them. Only nodes with children derive their
            // state.
            if (Children.Count==0) return;
            // All children alike gives that shared value. Any difference gives null, the
            // three-state box. For example, children true, true, false give null.
            bool? state = null;
            for (int i = 0; i < Children.Count; ++i)
            {
                bool? current = Children[i].IsChecked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            if (Children.Count > 0)
            SetIsChecked(state, false, true);

        }

        /// <summary>
        /// Internal method for disabling a node
        /// </summary>
        /// <param name="value"></param>
        /// <param name="updateChildren"></param>
        /// <param name="updateParent"></param>
        private void SetIsEnabled(bool value, bool updateChildren, bool updateParent)
        {
            if (value == _isEnabled)
                return;
            _isEnabled = value;

            // When DontUpdateChilds is set, this one change skips both the cascade to children and
            // the recompute of the parent. The flag is then cleared, so it covers a single real
            // change only. If the value is unchanged, the early return leaves the flag set.
            if (!DontUpdateChilds)
            {
                if (updateChildren && Children != null) Children.ForEach(c => c.SetIsEnabled(_isEnabled, true, false));

                if (updateParent && _parent != null) _parent.VerifyIsEnabled();
            }

            if (DontUpdateChilds) DontUpdateChilds = false;
            OnPropertyChanged("IsEnabled");
        }

        public bool DontUpdateChilds = false;

        /// <summary>
        /// This method calculates the state for a node in a tree based on its children if the children are different states then its always disabled
        /// </summary>
        private void VerifyIsEnabled()
        {
            // A parent is enabled only when every child is enabled. Any mix, for example enabled
            // and disabled, disables it. With no children the result is false.
            bool state = false;
            for (int i = 0; i < Children.Count; ++i)
            {
                bool current = Children[i].IsEnabled;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = false;
                    break;
                }
            }
            // Passing updateParent true carries the recomputed state on up to the root.
            SetIsEnabled(state, false, true);
        }

        void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        /// <summary>
        /// The handlers, usually UI bindings, are kept out of serialization. Only the node data is
        /// serialized.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
 
        #endregion
    }

}
