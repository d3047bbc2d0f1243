/*
 * Decides whether a feature's tree entry must be checked, must be unchecked or is left open, and
 * paints the entry to match. The two GetCheckedState methods test a feature's state flags in a
 * fixed order, and the first match decides. Some cases fall through to CheckParentState, which
 * reads the parent's tree image when the shared property table asks for MSI removal.
 * SetCheckedAndColor takes one of those methods as a delegate and applies its answer, or the
 * caller's default, to the feature and its tree node. The image indices it writes, 0, 1 and 2, are
 * the same ones CheckParentState reads back from parent nodes.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;

namespace IxtaVan
{
	public class FeatureStates
	{
        /// <summary>
        /// Shared property table, read again on every CheckParentState call, so later changes to it
        /// take effect.
        /// </summary>
        private Hashtable propsData;
        /// <summary>
        /// Null when the table has no feature collection under that key or holds another type
        /// there.
        /// </summary>
        private FeatureCollection Feats;

        public enum FeatureCheckState
        {
            NotSet,
            MustBeChecked,
            MustBeUnchecked
        };

        /// <summary>
        /// Sets the monitored object checked (or not) based on its state.
        /// </summary>
        /// <param name="props">The props.</param>
        public FeatureStates(Hashtable props)
        {
            propsData = props;
            Feats = propsData[StateConstants.LISTFEATURENODES] as FeatureCollection;
        }

        /// <summary>
        /// Gets the state of the checked for install.
        /// </summary>
        /// <param name="TreeView">The tree view.</param>
        /// <param name="ff">The ff.</param>
        /// <returns></returns>
        public FeatureCheckState GetCheckedStateForInstall(TriStateTreeView TreeView, FeatureNode ff)
        {
            // The parent is found through the feature collection, not the tree. A parent carrying
            // DisallowedPrereq forces its child unchecked as well.
            FeatureNode fn = Feats.GetFeatureNode(ff.FeatureParent, null);
            if (fn != null)
            {
                if (fn.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                    return FeatureCheckState.MustBeUnchecked;
            }
            // Order decides precedence: DisallowedPrereq beats both required flags, and
            // MSI-required beats user-required.
            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                return FeatureCheckState.MustBeUnchecked;
            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.MsiRequiredForInstall))
            {
                return CheckParentState(TreeView, ff);
            }
            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.UserRequiredForInstall))
                return FeatureCheckState.MustBeChecked;
            return FeatureCheckState.NotSet;
        }

        /// <summary>
        /// Gets the state of the checked for upgrade.
        /// </summary>
        /// <param name="TreeView">The tree view.</param>
        /// <param name="ff">The ff.</param>
        /// <returns></returns>
        public FeatureCheckState GetCheckedStateForUpgrade(TriStateTreeView TreeView, FeatureNode ff)
        {
            // Unlike the install rules, MSI-required-for-upgrade is tested first and wins over
            // DisallowedPrereq, and the parent's flags are not consulted.
            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.MsiRequiredForUpgrade))
                return FeatureCheckState.MustBeChecked;
            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                return FeatureCheckState.MustBeUnchecked;
            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.MsiRequiredForInstall))
            {
                return CheckParentState(TreeView, ff);
            }
            if (ff.ContainsFeatureState(FeatureNode.FeatureStates.UserRequiredForUpgrade))
                return FeatureCheckState.MustBeChecked;
            return FeatureCheckState.NotSet;
        }

        /// <summary>
        /// Checks the state of the parent.
        /// </summary>
        /// <param name="FeatureTree">The feature tree.</param>
        /// <param name="ff">The ff.</param>
        /// <returns></returns>
        public FeatureCheckState CheckParentState(TriStateTreeView FeatureTree, FeatureNode ff)
        {
            // Without the removal setting, or without a parent, the feature is simply checked.
            if (propsData[StateConstants.REQUIREMSIREMOVE] == null  || ff.FeatureParent == null)
            {
                return FeatureCheckState.MustBeChecked;
            }
            // The comparison ignores case, so "Yes" and "YES" also match; any other value leaves
            // the feature checked.
            if (propsData[StateConstants.REQUIREMSIREMOVE].ToString().ToLower().Equals("yes"))
            {
                // Find matches the node key (Name) against the parent's name at every tree level;
                // only the first match counts.
                TreeNode[] ParentNodes = FeatureTree.Nodes.Find(ff.FeatureParent, true);
                FeatureCheckState state = FeatureCheckState.MustBeChecked;
                if (ParentNodes != null && ParentNodes.GetLength(0) > 0)
                {
                    FeatureNode tag = ParentNodes[0].Tag as FeatureNode;
                    // Image 1 is the unchecked image written by SetCheckedAndColor, so an
                    // unchecked parent leaves the child NotSet. Images 0 and 2, and any other
                    // index, keep the child checked. With no matching node the result stays
                    // MustBeChecked.
                    switch (ParentNodes[0].ImageIndex)
                    {
                        case 0:
                            state = FeatureCheckState.MustBeChecked;
                            break;
                        case 1:
                            state = FeatureCheckState.NotSet;
                            break;
                        default:
                            state = FeatureCheckState.MustBeChecked;
                            break;
                    }
                }
                return state;
            }
            return FeatureCheckState.MustBeChecked;
        }

        /// <summary>
        /// Sets the state of the checked and.
        /// </summary>
        /// <param name="TreeView">The tree view.</param>
        /// <param name="f">The f.</param>
        /// <param name="tn">The tn.</param>
        /// <param name="DefaultState">State of the default.</param>
        /// <param name="SetCheck">The set check.</param>
        /// <returns></returns>
        public FeatureCheckState SetCheckedAndColor(TriStateTreeView TreeView, FeatureNode f, TreeNode tn, FeatureNode.SelectedStates DefaultState, SetCheckedFunction SetCheck)
        {
            // The delegate is normally one of the GetCheckedState methods above, whose signature
            // it matches.
            FeatureCheckState x = SetCheck(TreeView, f);
            // A forced uncheck overrides DefaultState and returns before the trace line.
            if (x == FeatureCheckState.MustBeUnchecked)
            {
                // Both indices are set so the icon does not change when the node is selected.
                tn.ImageIndex = 1;
                tn.SelectedImageIndex = 1;
                f.SelectedState = FeatureNode.SelectedStates.NotCheckedForInstall;
                return x;
            }
            // For MustBeChecked and NotSet alike the default state is applied; the caller tells
            // the two apart by the returned value.
            f.SelectedState = DefaultState;
            switch (DefaultState)
            {
                // CheckedForInstall gives image 2, GreyChecked and InstalledPreviously give 0, and
                // any other state gives 1.
                case FeatureNode.SelectedStates.CheckedForInstall:
                    tn.ImageIndex = 2;
                    tn.SelectedImageIndex = 2;
                    break;
                case FeatureNode.SelectedStates.GreyChecked:
                    tn.ImageIndex = 0;
                    tn.SelectedImageIndex = 0;
                    break;
                case FeatureNode.SelectedStates.InstalledPreviously:
                    tn.ImageIndex = 0;
                    tn.SelectedImageIndex = 0;
                    break;
                default:
                    tn.ImageIndex = 1;
                    tn.SelectedImageIndex = 1;
                    break;
            }
            Trace.WriteLine("SetCheckedAndFeatureState: Feature name " + f.FeatureName + " has feature state " + f.SelectedState.ToString(), TraceEventType.Information.ToString());   
            
            return x;
        }

        public delegate FeatureCheckState SetCheckedFunction(TriStateTreeView TreeView, FeatureNode ff);
	}
}
