/*
 * Models one installable feature as a node in a tree, with its descriptive fields, a set of
 * feature-state flags and a three-way check mark that spreads through the tree. Setting IsChecked
 * pushes the value down to the children through SetIsChecked, then each parent recomputes its own
 * mark from its children through VerifyCheckState, becoming null when they disagree. IsEnabled
 * spreads the same way through SetIsEnabled and VerifyIsEnabled. The flags steer checking:
 * DisallowedPrereq forces a node unchecked and DisallowToUncheck keeps a checked node checked.
 * Initialize must run once Children is filled, since upward updates follow the _parent links it
 * sets.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace IxtaVan
{


    /// <summary>
    /// IsReference makes the DataContract serializer write repeated objects as references, so the
    /// Parent and Children links, which point at each other, serialize as a graph instead of
    /// recursing.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(StateConstants))]
    [KnownType(typeof(FeatureNode))]
    [KnownType(typeof(FeatureNode.DefaultCheckState))]
    [KnownType(typeof(FeatureNode.FeatureStates))]
    [KnownType(typeof(FeatureNode.SelectedStates))]
    public class FeatureNode : ICloneable, INotifyPropertyChanged
    {
        #region Private Variables

        /// <summary>
        /// Backing field for FeatureName; the constructor writes it, and the property offers no way
        /// to change it.
        /// </summary>
        [DataMember]
        public string featurename;
        [DataMember]
        public string configparent;
        [DataMember]
        public string OwnerGuid;
        [DataMember]
        public string QPParent;
        [DataMember]
        public string FeatureParent;
        [DataMember]
        public string Prerequisite;
        [DataMember]
        public string MSIProdGuid;
        [DataMember]
        public string FeatureComment;
        [DataMember]
        public string FeatureTitle;
        [DataMember]
        public bool MsiRequires;
        [DataMember]
        public bool UpgradeRequires;
        [DataMember]
        public string DisallowReason;
        [DataMember]
        public string preinstallfeatures;
        [DataMember]
        public string IniFilePath;
        [DataMember]
        public string RelativePath;
        [DataMember]
        public bool ProductFeatureNode;
        [DataMember]
        public string displaytitle;
        [DataMember]
        public string selectedLists = null;
        [DataMember]
        public string quickPickItem = null;
        [DataMember]
        public bool IsMultipleInstall;
        [DataMember]
        public bool IsOverrideMultipleInstall;
        [DataMember]
        public bool IsCustomPathDisabled;
	[DataMember]
	    public string CustomLocalDirectory;
	[DataMember]
	    public string LocalDirectory;
	[DataMember]private
            bool ischanged;
        [DataMember]
        public StringBuilder QPParentList = null;
        [DataMember]
        public List<string> QPParentListSerialisation = new List<string>();
        [DataMember]
        public bool IsIndependentComponent;
        [DataMember]
        public bool isOlderOrHigherVersionInstalled;
        [DataMember]
        public bool isProductUpgradeInModify;
        [DataMember]
        public bool isHigherVersionInstalled;
        public bool isSameVersionInstalled;
        [DataMember]
        public string DisplayVersion;
        [DataMember]
        public string UpgradeId;
        [DataMember]
        public bool overridetodefaultdesc;
        [DataMember]
        public string FeatureDefaultDesc;
        [DataMember]
        public bool disableinDisallowPrereq;
        [DataMember]
        public bool enableIConModify;
        [DataMember]
        public bool UseSiblingPath = true;
        /// <summary>
        /// Flag set, changed here through AddFeatureState and the two RemoveFeatureState overloads;
        /// the CurrentFeatureState setter leaves it as it is.
        /// </summary>
        [DataMember]
        private FeatureStates currentfeaturestate;
        [DataMember]
        public long Cost;

        #endregion


        #region Public Enums

        /// <summary>
        /// Default check state of feature used only for quickpickitem selection
        /// </summary>
        public enum DefaultCheckState
        {
            CheckedByDefault,
            NotCheckedByDefault,
            UnSpecified,
        }

        /// <summary>
        /// Widened from byte for fsFutureConfigFeature, a config feature kept for later
        /// (BeforeModify leaves it out of Install.FeatureList).
        /// </summary>
        [FlagsAttribute]
        public enum FeatureStates : ushort
        {
            None = 0,
            MsiRequiredForInstall = 1,
            UserRequiredForInstall = 2,
            MsiRequiredForUpgrade = 4,
            UserRequiredForUpgrade = 8,
            DisallowedPrereq = 16,
            RequiredByAnotherFeature = 32,
            HiddenInUI = 64,
            DisallowToUncheck = 128,
            fsFutureConfigFeature = 256
        }
        #endregion

        #region Public Variables

        [DataMember]
        private DefaultCheckState featurecheckdefaultstate;

        /// <summary>
        /// GreyChecked is 0, so a default(SelectedStates) would be GreyChecked; the SelectedState
        /// field starts at NotSet instead.
        /// </summary>
        public enum SelectedStates
        {
            GreyChecked = 0,
            NotCheckedForInstall,
            CheckedForInstall,
            NotSet,
            InstalledPreviously,
        }

        [DataMember]
        public SelectedStates SelectedState = SelectedStates.NotSet;

        #endregion

        #region Private Properties

        /// <summary>
        /// Read-only in effect: assigning a value has no effect, so flags have to change through
        /// AddFeatureState or RemoveFeatureState.
        /// </summary>
        [DataMember]
        public FeatureStates CurrentFeatureState
        {
            get
            {
                return currentfeaturestate;
            }
            set
            {
            }
        }

        #endregion

        #region Public Properties

        [DataMember]
        public bool IsProductQP
        {
            get
            {
                return ProductFeatureNode;
            }
            set
            {
                ProductFeatureNode = value;
            }
        }

        [DataMember]
        public string SelectedLists
        {
            get
            {
                return selectedLists;
            }
            set
            {
                selectedLists = value;
            }
        }
        [DataMember]
        public string QuickPickItem
        {
            get
            {
                return quickPickItem;
            }
            set
            {
                quickPickItem = value;
            }
        }

        [DataMember]
        public DefaultCheckState FeatureDefaultCheckState
        {
            get
            {
                return featurecheckdefaultstate;
            }
                set
                {
                    featurecheckdefaultstate = value;
            }

        }

        /// <summary>
        /// True when every bit of tst is set. With state 5 (MsiRequiredForInstall and
        /// MsiRequiredForUpgrade), tst 1 gives 5 &amp; 1 = 1, true; tst 3 gives 5 &amp; 3 = 1, not
        /// 3, false. Passing None is always true, since 0 &amp; x is 0.
        /// </summary>
        public bool ContainsFeatureState(FeatureStates tst)
        {

            if ((tst & currentfeaturestate) == tst)
                return true;

            return false;
        }
        /// <summary>
        /// FeatureNodeComparer matches nodes on this name; assigning to it leaves featurename as
        /// the constructor set it.
        /// </summary>
        [DataMember]
        public string FeatureName
        {
            get
            {
                return featurename;
            }
            set
            {

            }
        }

        [DataMember]
        public string ConfigParent
        {
            get
            {
                return configparent;
            }
            set
            {
            }
        }

        /// <summary>
        /// Clears every flag at once and returns None; unlike the overload, it writes no trace
        /// line.
        /// </summary>
        public FeatureStates RemoveFeatureState()
        {
            currentfeaturestate = FeatureStates.None;
            return currentfeaturestate;
        }

        [DataMember]
        public bool IsChanged
        {
            get
            {
                return ischanged;
            }
            set
            {
                ischanged = value;
            }
        }

        /// <summary>
        /// Clears the flags in val and leaves the others. For example, state 3 with val 2 gives
        /// 1, and state 1 with val 2 stays 1.
        /// </summary>
        public FeatureStates RemoveFeatureState(FeatureStates val)
        {
            System.Diagnostics.Trace.WriteLine("Removing feature state " + this.FeatureName + " in " + this.MSIProdGuid + " to " + val.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
            currentfeaturestate &= ~val;
            return currentfeaturestate;

        }



        /// <summary>
        /// Sets the flags in val and keeps the rest; with state 1, adding 32 gives 33, and adding a
        /// flag already present changes nothing.
        /// </summary>
        public FeatureStates AddFeatureState(FeatureStates val)
        {
            // The message is written before the change; a null FeatureName or MSIProdGuid is
            // concatenated as an empty string.
            System.Diagnostics.Trace.WriteLine("Updating feature " + this.FeatureName + " in " + this.MSIProdGuid + " to " + val.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
            
            currentfeaturestate |= val;
            return currentfeaturestate;


        }
        #endregion

        [DataMember]
        public string FeatureDisallowReason
        {
            get
            {
                return DisallowReason;
            }
            set
            {
                DisallowReason = value;
            }
        }

        /// <summary>
        /// MemberwiseClone copies references, so the clone shares Children and QPParentList with
        /// the original. The followers get a Hashtable of their own.
        /// </summary>
        object ICloneable.Clone()
        {
            // The copy also carries the same _parent and the same PropertyChanged handlers, so
            // events raised on the clone reach the original's subscribers.
            FeatureNode returningObject = this.MemberwiseClone() as FeatureNode;

            if (this.InstallFeaturesThatFollowThisOne != null)
            {
                returningObject.InstallFeaturesThatFollowThisOne = new Hashtable();
                // The values are copied as references into the new table, so adding to or removing
                // from one node's followers does not change the other's.
                foreach (DictionaryEntry item in this.InstallFeaturesThatFollowThisOne)
                {
                    if (!returningObject.InstallFeaturesThatFollowThisOne.ContainsKey(item.Key))
                        returningObject.InstallFeaturesThatFollowThisOne.Add(item.Key, item.Value);
                }
            }

            return returningObject;
        }

        /// <summary>
        /// Splits a comma list and adds each name as both key and value, skipping names already
        /// present; null adds nothing. "A,B,A" adds A and B; no trimming is done, so "A, B" stores
        /// "A" and " B".
        /// </summary>
        public void AddDependentInstallFeatures(string requires)
        {
            if (requires != null)
            {
                string[] reqSplit = requires.Split(',');

                foreach (string str in reqSplit)
                {
                    if (!this.InstallFeaturesThatFollowThisOne.Contains(str))
                        InstallFeaturesThatFollowThisOne.Add(str, str);

                }
            }
        }

        /// <summary>
        /// Keyed by feature name with the same string as value; Hashtable's default comparer is
        /// case-sensitive, so "A" and "a" are kept apart.
        /// </summary>
        [DataMember]
        public Hashtable InstallFeaturesThatFollowThisOne = new Hashtable();
        #region Public Constructor

        /// <summary>
        /// FeatureTitle and Name both start as _name; Children and QPParentList start empty, and
        /// _parent stays null until Initialize or the Parent setter runs.
        /// </summary>
        public FeatureNode(string _name, string _parent, string _prereq, string _msiguid, string _description, string _configparent, bool _ismultipleinstall = false, bool _isoverridemultipleinstall = false, bool _useSiblingPath = true, string _customlocaldirectory = null, bool _isIndependentComponent = false)
        {
            featurename = _name;
            this.FeatureTitle = _name;
            this.FeatureParent = _parent;
            this.Prerequisite = _prereq;
            this.MSIProdGuid = _msiguid;
            this.FeatureComment = _description;
            this.configparent = _configparent;
            this.IsMultipleInstall = _ismultipleinstall;
            this.IsOverrideMultipleInstall = _isoverridemultipleinstall;
            this.CustomLocalDirectory = _customlocaldirectory;

            // Goes through the Name setter, which raises PropertyChanged; no handler can be
            // attached yet, so nothing is notified.
            Name = _name;
            Children = new List<FeatureNode>();

            QPParentList = new StringBuilder();
            IsIndependentComponent = _isIndependentComponent;
            UseSiblingPath = _useSiblingPath;

        }

        /// <summary>
        /// The earlier form of the constructor, without the sibling-path and independent-component
        /// arguments (sibling path on, not independent).
        /// </summary>
        public FeatureNode(string _name, string _parent, string _prereq, string _msiguid, string _description, string _configparent, bool _ismultipleinstall, bool _isoverridemultipleinstall, string _customlocaldirectory)
            : this(_name, _parent, _prereq, _msiguid, _description, _configparent, _ismultipleinstall, _isoverridemultipleinstall, true, _customlocaldirectory)
        {
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Rebuilt by GetFeatureDescription on every read; assignments are ignored.
        /// </summary>
        [DataMember]
        public string FeatureDescription
        {
            get
            {
                return GetFeatureDescription(this);
            }
            set
            {
            }
        }
        [DataMember]
        public List<FeatureNode> Children { get; private set; }

        [DataMember]
        public bool IsInitiallySelected { get; private set; }

        private string name;
        [DataMember]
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
        /// Second property over the CustomLocalDirectory field, differing from it by one letter's
        /// case; writing through this one raises PropertyChanged, writing the field does not.
        /// </summary>
        [DataMember]
        public string CustomlocalDirectory
        {
            get { return CustomLocalDirectory; }
            set
            {
                CustomLocalDirectory = value;
                OnPropertyChanged("CustomlocalDirectory");
            }
        }

        /// <summary>
        /// Null for a root node; SetIsChecked and SetIsEnabled follow it upward to make the parent
        /// re-verify.
        /// </summary>
        private FeatureNode _parent;
        [DataMember]
        public FeatureNode Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// Walks the tree depth first, pointing each child back at its parent; without it every
        /// node behaves as a root and parents never recompute their marks after a child changes.
        /// </summary>
        public void Initialize()
        {
            foreach (FeatureNode child in this.Children)
            {
                child._parent = this;
                child.Initialize();
            }
        }


        /// <summary>
        /// True is checked, false unchecked, null means the children disagree.
        /// </summary>
        [DataMember]
        private bool? _isChecked = false;
        /// <summary>
        /// With EmitDefaultValue false, a null mark is left out of the serialized output.
        /// Assignments are ignored while the node is disabled; otherwise the change spreads both
        /// down and up.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (IsEnabled)
                    SetIsChecked(value, true, true);
            }

        }

        bool _isEnabled = true;
        [DataMember]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            // Every assignment spreads both down to the children and up to the parent, unless
            // DontUpdateChilds holds it back for one call.
            set { SetIsEnabled(value, true, true); }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Starts with an empty line, then the body text, then the disallow reason; the reason
        /// counts only when DisallowedPrereq is set and the reason is non-empty. With comment "C",
        /// no override and reason "R", the result is newline, "C", newline, "R"; without a reason
        /// it is newline then "C".
        /// </summary>
        static string GetFeatureDescription(FeatureNode fn)
        {

            StringBuilder featureDesc = new StringBuilder();
            featureDesc.AppendLine();
            string disallowReason = null;

            if (fn.ContainsFeatureState(FeatureStates.DisallowedPrereq))
            {
                if (fn.FeatureDisallowReason != null)
                    disallowReason = fn.FeatureDisallowReason;
            }

            // A non-empty FeatureComment is replaced by FeatureDefaultDesc only when
            // overridetodefaultdesc is set and the default text is non-empty.
            if (!String.IsNullOrEmpty(fn.FeatureComment))
            {
                // When a reason follows, the body is ended with a newline to separate it;
                // otherwise it is appended bare so the text has no trailing line break.
                if (!String.IsNullOrEmpty(disallowReason))
                {
                    if (fn.overridetodefaultdesc == true && !String.IsNullOrEmpty(fn.FeatureDefaultDesc))
                    {
                        featureDesc.AppendLine(fn.FeatureDefaultDesc);
                    }
                    else
                    {
                        featureDesc.AppendLine(fn.FeatureComment);
                    }
                }
                else
                {
                    if (fn.overridetodefaultdesc == true && !String.IsNullOrEmpty(fn.FeatureDefaultDesc))
                    {
                        featureDesc.Append(fn.FeatureDefaultDesc);
                    }
                    else
                    {
                        featureDesc.Append(fn.FeatureComment);
                    }
                }
            }
            else
            {
                // With no comment the default text is used whether or not overridetodefaultdesc is
                // set; if both are empty only the leading newline and any reason remain.
                if (!String.IsNullOrEmpty(fn.FeatureDefaultDesc))
                    featureDesc.AppendLine(fn.FeatureDefaultDesc);
            }

            if (!String.IsNullOrEmpty(disallowReason))
            {
                featureDesc.Append(disallowReason);

            }


            return featureDesc.ToString();
        }

        /// <summary>
        /// Returns early when the mark is unchanged, when the node is a disabled leaf, or when an
        /// enabled checked node carries DisallowToUncheck, which refuses any change, null included.
        /// A disabled node with children still updates, so parents follow their children.
        /// </summary>
        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {

            if (value == _isChecked)
                return;
            if (!IsEnabled && Children.Count == 0)
                return;

            if (IsEnabled && _isChecked == true && ContainsFeatureState(FeatureStates.DisallowToUncheck))
                return;
            _isChecked = value;

            // May re-enter SetIsChecked with false for a DisallowedPrereq node, so by the next
            // test _isChecked can already be false.
            if ((IsChecked == true) && (IsEnabled))
                SetCheckStateforDisallowPrereq();

            if (IsChecked == false)
            {
                if (IsEnabled)  // only disabled uncheck overrides this
                    this.SelectedState = SelectedStates.NotCheckedForInstall;
            }
            // A null mark is not pushed down, since null only describes children that disagree.
            if (updateChildren && _isChecked.HasValue)
            {
                // While this is false, each child's own VerifyCheckState sees it and skips
                // re-verifying this node; otherwise, with three children, the first updated child
                // would make this node compare new against old marks and go null mid-loop.
                updatedAllChildren = false;
                if (Children != null)
                    Children.ForEach(c => c.SetIsChecked(_isChecked, true, false));
                updatedAllChildren = true;
            }
            VerifyCheckState();

            // Skipped while the parent is itself pushing a value down to its children, so the
            // parent recomputes only after its loop ends.
            if (updateParent && _parent != null && Parent.updatedAllChildren)
                _parent.VerifyCheckState();

            // A root has no parent to re-verify it, so it recomputes from its own children here.
            if (_parent == null)
                VerifyCheckState();
            OnPropertyChanged("IsChecked");
        }


        private void SetCheckStateforDisallowPrereq()
        {
            if (ContainsFeatureState(FeatureStates.DisallowedPrereq))
            {
                // This code gets called to toggle state when a child checked and 
                // parent gets checked due to a quick launch item. hence the parent
                // does not get unchecked as it should since the DisallowPrereqChange
                // flag has not been reset to revert back to a manual check event state 
                if (_parent != null && _parent._parent != null)
                {
                    _parent.DisallowPrereqChanged = true;
                    _parent.DisallowPrereqChanged = false;
                }
                // updateParent is false here, so the enclosing SetIsChecked call is left to
                // re-verify the parent.
                SetIsChecked(false, true, false); // disallow actions
                this.SelectedState = SelectedStates.NotCheckedForInstall;
            }
            else if (ContainsFeatureState(FeatureStates.DisallowToUncheck))
            {
                SetIsChecked(true, true, true);
                this.SelectedState = SelectedStates.CheckedForInstall;
            }
            else
                this.SelectedState = SelectedStates.CheckedForInstall;


        }
        /// <summary>
        /// Takes the first child's mark if every child has the same one, else null; children true,
        /// true, false give null, and true, true give true. A leaf is left alone. The result is
        /// applied without touching the children again but with the parent updated, so the change
        /// climbs to the root.
        /// </summary>
        private void VerifyCheckState()
        {
            bool? state = null;
            for (int i = 0; i < Children.Count; ++i)
            {

                bool? current = Children[i].IsChecked;
                if (i == 0)
                    state = current;
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }

            if (Children.Count > 0)
                SetIsChecked(state, false, true);
        }
        [DataMember]
        bool DisallowPrereqChanged = false;
        /// <summary>
        /// A value equal to the current one returns at once, before DontUpdateChilds is looked at,
        /// so that flag stays set until a call that actually changes the value.
        /// </summary>
        private void SetIsEnabled(bool value, bool updateChildren, bool updateParent)
        {
            if (value == _isEnabled)
                return;
            _isEnabled = value;
            // DontUpdateChilds holds back spreading for a single changing call; it is cleared
            // below so the next change spreads normally.
            if (DontUpdateChilds == false)
            {
                if (updateChildren && Children != null)
                    Children.ForEach(c => c.SetIsEnabled(_isEnabled, true, false));

                if (updateParent && _parent != null)
                    _parent.VerifyIsEnabled();
            }
            if (DontUpdateChilds == true)
            {

                //Setting DontUpdateChilds=false , only after checking click event on check box would
                //cause the check states to behave weirdly hence I have not added an else block.
                DontUpdateChilds = false;
            }
            OnPropertyChanged("IsEnabled");
        }
        [DataMember]
        public bool DontUpdateChilds = false;

        /// <summary>
        /// The parent is enabled only when all its children are; children true and false give
        /// false, and with no children the state stays false. The result is applied upward only, so
        /// it can climb several levels.
        /// </summary>
        private void VerifyIsEnabled()
        {
            bool? state = false;
            for (int i = 0; i < Children.Count; ++i)
            {
                bool current = Children[i].IsEnabled;
                if (i == 0)
                    state = current;
                else if (state != current)
                {
                    state = false;
                    break;
                }
            }

            SetIsEnabled((bool)state, false, true);
        }
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        #endregion

        #region INotifyPropertyChanged Members
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// False only while SetIsChecked is pushing a mark down to this node's children.
        /// </summary>
        [DataMember]
        private bool updatedAllChildren = true;
        #endregion


    }

    /// <summary>
    /// Two nodes are equal when their FeatureName values match ignoring case, so "Setup" and
    /// "SETUP" are one key; the hash uses the same rule to stay consistent. Both nodes and their
    /// names must be non-null, or Equals and GetHashCode throw.
    /// </summary>
    public class FeatureNodeComparer : IEqualityComparer<FeatureNode>
    {
        public bool Equals(FeatureNode fnode1, FeatureNode fnode2)
        {
            return fnode1.FeatureName.Equals(fnode2.FeatureName, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(FeatureNode obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.FeatureName);
        }
    }
}
