/*
 * Holds serializable records for quick picks and their groups, plus two tree node types that bound
 * views can observe. QPGroups and QuickPickDetails keep their data in private DataMember fields,
 * so a data-contract serializer reads and writes them even though the public properties only have
 * getters. QPNode forms a tri-state checkbox tree: setting a check value pushes it down to the
 * descendants, and then each parent recomputes its own state from its children. Enablement follows
 * the same path, with a parent enabled only while all its children are. Initialize must run on the
 * root after Children is filled, because it is the only place parent links are set and the upward
 * steps need them. QPMENode has the same shape, but its check and enable setters only store the
 * value and notify.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Runtime.Serialization;
using Microsoft.Win32;
using System.Windows.Input;

namespace IxtaVan
{
    /// <summary>
    /// Group record with a name, an ArrayList of members, a description and one quick-pick item
    /// string; the fields are fixed once the constructor has set them.
    /// </summary>
    [DataContractAttribute]
    public class QPGroups
    {
        [DataMember] string GroupName;
        [DataMember] ArrayList GroupList;
        [DataMember] string GroupDesc;
        [DataMember] string GroupQuickPickItem;
        /// <summary>
        /// Leaves every field null until deserialization or the four-argument constructor supplies
        /// values.
        /// </summary>
        public QPGroups()
        {
        }
        public QPGroups(string gpname, ArrayList gplist, string gpdesc, string quickpickitem)
        {
            GroupName = gpname;
            GroupList = gplist;
            GroupDesc = gpdesc;
            this.GroupQuickPickItem = quickpickitem;
        }

        public string QPGroupName
        {
            get { return GroupName; }

        }
        /// <summary>
        /// Returns the stored ArrayList itself, so a caller that changes the list changes this
        /// record's contents.
        /// </summary>
        public ArrayList QPGroupList
        {
            get { return GroupList; }

        }
        public string QPGroupDescription
        {
            get { return GroupDesc; }

        }
        public string QPGroupPickItem
        {
            get { return GroupQuickPickItem; }

        }
    }

    /// <summary>
    /// Quick-pick record built the same way: five DataMember fields set once by the constructor,
    /// each exposed by a getter; the product flag and the selected lists are kept as strings and
    /// are not parsed here.
    /// </summary>
    [DataContractAttribute]
    public class QuickPickDetails
    {
        [DataMember] string QuickPickName;
        [DataMember] ArrayList QuickPickFeatureList;
        [DataMember] string QuickPickDesc;
        [DataMember] string IsProductQuickPick;
        [DataMember] string QuickPickSelectedLists;
        public QuickPickDetails()
        {
        }
        public QuickPickDetails(string qpname, ArrayList qpfeaturelist, string qpdesc, string ispquickpick, string qpselectedlists)
        {
            QuickPickName = qpname;
            QuickPickFeatureList = qpfeaturelist;
            QuickPickDesc = qpdesc;
            IsProductQuickPick = ispquickpick;
            this.QuickPickSelectedLists = qpselectedlists;
        }
        public string QPName
        {
            get { return QuickPickName; }

        }
        public ArrayList QPFeatureList
        {
            get { return QuickPickFeatureList; }

        }
        public string QPDescription
        {
            get { return QuickPickDesc; }

        }
        public string IsProductQP
        {
            get { return IsProductQuickPick; }

        }
        public string QPSelectedLists
        {
            get { return QuickPickSelectedLists; }

        }
    }

    /// <summary>
    /// Node of a checkbox tree where IsChecked is true or false when all children agree, and null
    /// when they differ.
    /// </summary>
    public class QPNode : ICloneable, INotifyPropertyChanged
    {
        string name;
        string desc;
        public List<QPNode> Children { get; private set; }
        public Hashtable QPThatFollowThisOne = new Hashtable();
        /// <summary>
        /// Nodes start unchecked and enabled.
        /// </summary>
        bool? _isChecked = false;
        bool _isEnabled = true;
        QPNode _parent;
        /// <summary>
        /// False only while this node is pushing its check value down to its children, so
        /// descendants do not recompute this node partway through the loop.
        /// </summary>
        bool updatedAllChildren = true;
        public QPNode()
        {
            name = string.Empty;
            desc = string.Empty;
            this.Children = new List<QPNode>();
        }
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Desc
        {
            get { return desc; }
            set
            {
                desc = value;
            }
        }
        public QPNode Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }
        /// <summary>
        /// Sets each child's parent to this node, recursively; call it on the root after building
        /// Children, since without these links check and enable changes cannot reach ancestors.
        /// </summary>
        public void Initialize()
        {
            foreach (QPNode subline in this.Children)
            {
                subline._parent = this;
                subline.Initialize();
            }
        }
        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the clone shares the Children list and the
        /// Parent reference with this node.
        /// </summary>
        object ICloneable.Clone()
        {
            QPNode temp = (QPNode)this.MemberwiseClone();
            if (this.QPThatFollowThisOne != null)
            {
                foreach (DictionaryEntry s in this.QPThatFollowThisOne)
                {
                    if (!temp.QPThatFollowThisOne.ContainsKey(s.Key))
                        temp.QPThatFollowThisOne.Add(s.Key, s.Value);
                }
            }
            return temp;
        }
        void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        /// <summary>
        /// Keeps event subscribers out of binary serialization of the node.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #region IsChecked
        public bool? IsChecked
        {
            get { return _isChecked; }
            // Changes are ignored on a disabled node; an accepted change updates the children and
            // then the parent.
            set
            {
                if (this.IsEnabled == true)
                    SetIsChecked(value, true, true);
            }
        }
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetIsEnabled(value, true, true); }
        }
        /// <summary>
        /// Order matters: store the value, cascade it down, recompute from the children, then let
        /// the parent recompute. Example: checking one of two unchecked leaves makes the parent see
        /// true and false, so the parent becomes null.
        /// </summary>
        void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Exiting early on an unchanged value also ends the recursion when a parent recomputes
            // a state it already has.
            if (value == _isChecked)
                return;
            // A disabled leaf keeps its value even when an ancestor cascades; a disabled node that
            // has children still follows them.
            if (this.IsEnabled == false && this.Children.Count == 0)
                return;

            _isChecked = value;

            // A null value is never pushed down, so setting indeterminate leaves the children as
            // they are.
            if (updateChildren && _isChecked.HasValue)
            {
                this.updatedAllChildren = false;
                if (Children != null)
                    this.Children.ForEach(c => c.SetIsChecked(_isChecked, true, false));
                this.updatedAllChildren = true;
            }

            VerifyCheckState();
            if (updateParent && _parent != null && Parent.updatedAllChildren)
                _parent.VerifyCheckState();
            // A root has no parent to recompute it, so it derives its state from its children
            // here.
            if (_parent == null)
                VerifyCheckState();
            OnPropertyChanged("IsChecked");
        }

        /// <summary>
        /// Takes the first child's value and keeps it only if every other child matches, otherwise
        /// null; children true,true give true and true,null give null. A leaf has nothing to derive
        /// and is left alone.
        /// </summary>
        void VerifyCheckState()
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
            // Applies the derived value without cascading down, which would overwrite mixed
            // children, but still lets it climb to this node's parent.
            if (this.Children.Count > 0)
                SetIsChecked(state, false, true);
        }
        /// <summary>
        /// Same pattern as SetIsChecked but without a null case: store the value, push it down,
        /// then ask the parent to recompute.
        /// </summary>
        void SetIsEnabled(bool value, bool updateChildren, bool updateParent)
        {
            if (value == _isEnabled)
                return;

            _isEnabled = value;

            if (updateChildren && Children != null)
                this.Children.ForEach(c => c.SetIsEnabled(_isEnabled, true, false));

            if (updateParent && _parent != null)
                _parent.VerifyIsEnabled();

            OnPropertyChanged("IsEnabled");
        }

        /// <summary>
        /// Enabled only when every child is enabled: children enabled,disabled give false, and all
        /// disabled also give false.
        /// </summary>
        void VerifyIsEnabled()
        {
            bool state = false;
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
            // Applies the result without cascading down, so the children's own settings are kept,
            // then continues upward.
            SetIsEnabled(state, false, true);
        }
        #endregion
    }

    /// <summary>
    /// Same tree shape as QPNode, but its children are in an ObservableCollection so bound views
    /// see items added and removed; each node also carries selected-lists and quick-pick item
    /// strings.
    /// </summary>
    public class QPMENode : ICloneable, INotifyPropertyChanged
    {
        string selectedlists;
        string quickpickitem;
        string name;
        string desc;
        public ObservableCollection<QPMENode> Children { get; private set; }
        public Hashtable QPThatFollowThisOne = new Hashtable();
        bool? _isChecked = false;
        bool _isEnabled = true;
        QPMENode _parent;
        bool updatedAllChildren = true;
        public QPMENode()
        {
            this.name = string.Empty;
            this.selectedlists = string.Empty;
            this.desc = string.Empty;
            this.quickpickitem = string.Empty;
            this.Children = new ObservableCollection<QPMENode>();
        }
        /// <summary>
        /// Selectedlists, Quickpickitem and Desc raise no change notification, so bound views do
        /// not refresh when these are set after binding.
        /// </summary>
        public string Selectedlists
        {
            get { return selectedlists; }
            set
            {
                selectedlists = value;
            }
        }
        public string Quickpickitem
        {
            get { return quickpickitem; }
            set
            {
                quickpickitem = value;
            }
        }
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Desc
        {
            get { return desc; }
            set
            {
                desc = value;
            }
        }
        public QPMENode Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }
        public void Initialize()
        {
            foreach (QPMENode subline in this.Children)
            {
                subline._parent = this;
                subline.Initialize();
            }
        }
        /// <summary>
        /// Shallow copy, so the clone shares Children and Parent with this node.
        /// </summary>
        object ICloneable.Clone()
        {
            QPMENode temp = (QPMENode)this.MemberwiseClone();
            if (this.QPThatFollowThisOne != null)
            {
                foreach (DictionaryEntry s in this.QPThatFollowThisOne)
                {
                    if (!temp.QPThatFollowThisOne.ContainsKey(s.Key))
                        temp.QPThatFollowThisOne.Add(s.Key, s.Value);
                }
            }
            return temp;
        }
        void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #region IsChecked
        /// <summary>
        /// Unlike QPNode, setting this stores the value and notifies without touching the children,
        /// the parent or IsEnabled; callers keep the tree consistent themselves.
        /// </summary>
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {

                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        #endregion
    }
}
