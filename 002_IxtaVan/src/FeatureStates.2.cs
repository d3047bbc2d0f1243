/*
 * Decides whether each feature checkbox in a tri-state tree must be checked, must be unchecked or
 * is left alone. It then applies that decision to the feature's selected state and tree icon. The
 * feature list and the remove setting are read from the shared property table given to the
 * constructor. GetCheckedStateForInstall and GetCheckedStateForUpgrade both match
 * SetCheckedFunction and are passed to SetCheckedAndColor, which calls one and sets the node's
 * image index. Both defer to CheckParentState for features the installer requires.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using IxtaVan;

namespace IxtaVan
{
    public class FeatureStates
    {
        #region Declare Variables
        Hashtable propsData;
        FeatureCollection Feats;
        #endregion
        #region Constructor

        public FeatureStates(Hashtable props)
        {
            propsData = props;
            // The as cast gives null when the key is absent or holds another type; the install
            // rule asserts that it is set.
            Feats = propsData[StateConstants.LISTFEATURENODES] as FeatureCollection;
        }
        #endregion

        #region Functions
        /// <summary>
        /// Checks run in priority order: a disallowed parent or a disallowed feature forces
        /// unchecked before any requirement is looked at.
        /// </summary>
        public FeatureCheckState GetCheckedStateForInstall(TriStateTreeView TreeView, FeatureNode ff)
        {
            //Before an product is installed
            //If it is supposed to be disabled, enforce it always...more defensive programming...though it wont happen, but this is here for safety.
            System.Diagnostics.Debug.Assert(Feats != null);
            // The parent is looked up by name in the feature list; if no parent is found, this
            // check is skipped.
            FeatureNode parentFeatureState = Feats.GetFeatureNode(ff.FeatureParent, null);
            if (parentFeatureState != null && parentFeatureState.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                return FeatureCheckState.MustBeUnchecked;

            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                return FeatureCheckState.MustBeUnchecked;

            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.MsiRequiredForInstall))
            {
                return this.CheckParentState(TreeView, ff);
            }
            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.UserRequiredForInstall))
                return FeatureCheckState.MustBeChecked;

            return FeatureCheckState.NotSet;
        }

        /// <summary>
        /// Unlike the install rule, a feature required for upgrade is forced checked even when it
        /// is also marked disallowed, and the parent is not checked for disallowance.
        /// </summary>
        public FeatureCheckState GetCheckedStateForUpgrade(TriStateTreeView TreeView, FeatureNode ff)
        {
            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.MsiRequiredForUpgrade))
                return FeatureCheckState.MustBeChecked;

            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                return FeatureCheckState.MustBeUnchecked;

            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.MsiRequiredForInstall))
            {
                return this.CheckParentState(TreeView, ff);
            }

            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.UserRequiredForUpgrade))
                return FeatureCheckState.MustBeChecked;

            return FeatureCheckState.NotSet;
        }

        /// <summary>
        /// Returns NotSet only when the remove setting reads "yes" in any case and the parent's
        /// tree node shows image 1. A missing setting, no parent, a parent node that is not found,
        /// or any other image gives MustBeChecked.
        /// </summary>
        public FeatureCheckState CheckParentState(TriStateTreeView FeatureTree, FeatureNode ff)
        {
            if (propsData[StateConstants.REQUIREMSIREMOVE] == null || ff.FeatureParent == null)
                return FeatureCheckState.MustBeChecked;

            String mustChecked = propsData[StateConstants.REQUIREMSIREMOVE].ToString();
            mustChecked = mustChecked.ToLower();
            if (mustChecked.Equals("yes"))
            {
                // Find searches the whole tree recursively by node key, and only the first match
                // is used.
                TreeNode[] treenodeResultArray = FeatureTree.Nodes.Find(ff.FeatureParent, true);
                FeatureCheckState returnState = FeatureCheckState.MustBeChecked ;
                if (treenodeResultArray != null && treenodeResultArray.GetLength(0) > 0)
                {
                    TreeNode tnode = treenodeResultArray[0];
                    // Image 1 is the index SetCheckedAndColor assigns to unchecked nodes, so an
                    // unchecked parent lets the feature keep its default.
                    switch (tnode.ImageIndex)
                    {
                        case 0:
                            returnState =  FeatureCheckState.MustBeChecked;
                            break;
                        case 1:
                            returnState = FeatureCheckState.NotSet ;
                            break;
                        default:
                            returnState = FeatureCheckState.MustBeChecked;
                            break;

                    }
                }
                return returnState;
            }
            return FeatureCheckState.MustBeChecked;
        }

        public FeatureCheckState SetCheckedAndColor(TriStateTreeView TreeView, FeatureNode f, TreeNode tn, FeatureNode.SelectedStates DefaultState, SetCheckedFunction SetCheck)
        {
            // The delegate decides the override. Only MustBeUnchecked changes what is shown here;
            // MustBeChecked and NotSet both apply DefaultState and are returned for the caller to
            // act on.
            FeatureCheckState featureState = SetCheck(TreeView, f);
            if (featureState == FeatureCheckState.MustBeUnchecked)
            {
                tn.ImageIndex = 1;
                tn.SelectedImageIndex = 1;
                f.SelectedState = FeatureNode.SelectedStates.NotCheckedForInstall;
                return featureState;
            }

            // Image 2 goes with CheckedForInstall, image 0 with GreyChecked and
            // InstalledPreviously, and image 1 with any other state. Both the normal and selected
            // images are set so the icon stays the same when the node is selected.
            f.SelectedState = DefaultState;
            switch (DefaultState)
            {
                case FeatureNode.SelectedStates.CheckedForInstall:
                    {
                        tn.ImageIndex = 2;
                        tn.SelectedImageIndex = 2;
                        break;
                    }
                case FeatureNode.SelectedStates.GreyChecked:
                    {
                        tn.ImageIndex = 0;
                        tn.SelectedImageIndex = 0;
                        break;
                    }
                case FeatureNode.SelectedStates.InstalledPreviously:
                    {
                        tn.ImageIndex = 0;
                        tn.SelectedImageIndex = 0;
                        break;
                    }
                default:
                    {
                        tn.ImageIndex = 1;
                        tn.SelectedImageIndex = 1;
                        break;
                    }
            }
            // The trace is written only on this path, not for features forced unchecked.
            System.Diagnostics.Trace.WriteLine("SetCheckedAndFeatureState: Feature name " + f.FeatureName + " has feature state " + f.SelectedState.ToString(), TraceEventType.Information.ToString());
            return featureState;
        }
        #endregion

        public enum FeatureCheckState 
        { 
            NotSet, //Essentially not set, Install as originally shown
            MustBeChecked,
            MustBeUnchecked
        }

        /// <summary>
        /// Shared signature of the install and upgrade rules, so SetCheckedAndColor can call either
        /// one.
        /// </summary>
        public delegate FeatureCheckState SetCheckedFunction(TriStateTreeView TreeView, FeatureNode ff);
    }
}
