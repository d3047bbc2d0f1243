/*
 * Builds and maintains the configurator's feature tree: one parent node per plug-in collection and
 * one child node per feature plug-in, each holding an icon value cast from eFeatureStatus. The
 * constructor stores the hosting window, builds FeaturePluginInfoList and fills the tree.
 * UpdateParentImage later recomputes each parent's icon from its children, using
 * ProcessFeaturePluginModelIconValue to rank statuses and GetFeaturePlugin to recheck children
 * marked dependent. Children are matched back to plug-ins only by display name.
 */
#region Using Directives

using Configurator.Common;
using Configurator.Core;
using Configurator.Model;
using SYTERELPluginInterfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

#endregion //Using Directives

namespace Configurator.ViewModel
{
    public class ConfiguratorViewModel : ViewModelBase
    {
        #region public and private fields

        /// <summary>
        /// The tree's root nodes, created on first use by PopulateAndSetIconsInPluginTree;
        /// UpdateParentImage walks them afterwards.
        /// </summary>
        internal ObservableCollection<FeaturePluginModel> m_FeaturePluginCollectionList;
        public ObservableCollection<FeaturePlugin> FeaturePluginInfoList { get; set; }
        #endregion
        /// <summary>
        /// Maps feature names to display names. The first display name seen for a key is kept, and
        /// later entries with the same key are ignored.
        /// </summary>
        public System.Collections.Generic.SortedList<string, string> m_FeatureNameDisplay;
        System.Windows.Window m_ConfiguratorWindowHandle;
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfiguratorViewModel"/> class.
        /// </summary>
        /// <param name="ProductPlugins">The product plugins.</param>
        /// <param name="windowHandle">The hosting window.</param>
        public ConfiguratorViewModel(List<FeaturePluginCollection> ProductPlugins, Window windowHandle)
            : base(ProductPlugins)
        {
           CustomLogger.LogTrace("Constructor ConfiguratorViewModel Begin");
           m_ConfiguratorWindowHandle = windowHandle;
           m_FeatureNameDisplay = new SortedList<string, string>();
           FeaturePluginInfoList = GetFeaturePluginList();          
           PopulateAndSetIconsInPluginTree();
           CustomLogger.LogTrace("Constructor ConfiguratorViewModel End");
        }

        #endregion //Constructor

        #region Public Methods

         /// <summary>
         /// Each call appends a full new set of product nodes to m_FeaturePluginCollectionList,
         /// showing the wait cursor while the nodes are built.
         /// </summary>
         public void PopulateAndSetIconsInPluginTree()
        {
            CustomLogger.LogTrace("Function PopulateAndSetIconsInPluginTree Begin");
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            if (m_FeaturePluginCollectionList == null)
            {
                m_FeaturePluginCollectionList = new ObservableCollection<FeaturePluginModel>();
            }
            foreach (FeaturePluginCollection features in m_ProductPlugins)
            {
                FeaturePluginModel featuresmodel = new FeaturePluginModel(features.m_Productname);
                featuresmodel.ProductName = features.m_Productname;
                foreach (var plugin in features.m_FeaturePluginList)
                {
                    if (m_ConfiguratorWindowHandle != null)
                    {
                        // Each plug-in receives the hosting window only when one was supplied.
                        plugin.SetHostingConfiguratorForm = m_ConfiguratorWindowHandle;
                    }

                    if (!m_FeatureNameDisplay.ContainsKey(plugin.NameOfMsiFeature))
                    {
                        m_FeatureNameDisplay.Add(plugin.NameOfMsiFeature, plugin.FeatureNameForDisplay);
                    }
                    var faturepluginmodel = new FeaturePluginModel(plugin.FeatureNameForDisplay);

                    faturepluginmodel.IconValue =(int) plugin.FeatureStatus;
                    // A feature with at least one unconfigured dependency shows the dependent icon
                    // instead of its own status.
                    if (plugin.NotConfgiuredDependecyPlugins().Count > 0)
                    {
                        faturepluginmodel.IconValue = (int)eFeatureStatus.dependent;
                        CustomLogger.LogTrace("Function PopulateAndSetIconsInPluginTree: Icon value set for dependent feature plugins");
                    }
                    featuresmodel.Children.Add(faturepluginmodel);
                    // Within a collection this is overwritten per plug-in, so the parent shows the
                    // last plug-in's status until UpdateParentImage ranks the children. A
                    // collection with no plug-ins keeps the model's default.
                    featuresmodel.IconValue =(int) plugin.FeatureStatus;
                }
                m_FeaturePluginCollectionList.Add(featuresmodel);
            }
            System.Windows.Input.Mouse.OverrideCursor = null;
            CustomLogger.LogTrace("Function PopulateAndSetIconsInPluginTree End");

        }

         /// <summary>
         /// For each product node, starts from unknown and folds every child into a running status.
         /// A child marked dependent is looked up again, and if its plug-in now has no unconfigured
         /// dependencies, both the child icon and the running status take that plug-in's current
         /// status.
         /// </summary>
         public void UpdateParentImage()
         {
             CustomLogger.LogTrace("Function UpdateParentImage Begin");

             eFeatureStatus eProductnameNodeStatus ;

             foreach (FeaturePluginModel productnameNode in m_FeaturePluginCollectionList)
             {
                    // Getting the Parent Node Status.

                 eProductnameNodeStatus = eFeatureStatus.unknown;

                 FeaturePluginModel dependendentplugin;
                 foreach (FeaturePluginModel faturepluginmodel in productnameNode.Children)
                 {
                     dependendentplugin = null;
                     ProcessFeaturePluginModelIconValue(ref eProductnameNodeStatus, faturepluginmodel, ref dependendentplugin);

                     if (dependendentplugin != null)
                     {
                         FeaturePlugin ftplugin = GetFeaturePlugin(dependendentplugin.DisplayName);
                         if (ftplugin != null && ftplugin.NotConfgiuredDependecyPlugins().Count == 0)
                         {
                             // This overwrites the running status. For example, a warning child
                             // followed by a resolved dependent child with status configured gives
                             // configured, and later children are ranked against that.
                             eProductnameNodeStatus = ftplugin.FeatureStatus;
                             faturepluginmodel.IconValue =(int) ftplugin.FeatureStatus; 
                         }
                     }
                 }
                 // A product node without children keeps unknown.
                 productnameNode.IconValue =(int) eProductnameNodeStatus;
             }

             CustomLogger.LogTrace("Function UpdateParentImage End");
         }

         /// <summary>
         /// Ranks error &gt; warning &gt; notconfigured &gt; configured &gt; notinstalled &gt;
         /// unknown; a child changes the running status only if that status is not already higher.
         /// dependent always takes over and returns the child for a recheck, and any later child
         /// then replaces it. For example, configured, error, warning gives error.
         /// </summary>
         private static void ProcessFeaturePluginModelIconValue(ref eFeatureStatus eProductnameNodeStatus,  FeaturePluginModel faturepluginmodel, ref FeaturePluginModel dependendentplugin)
         {
             CustomLogger.LogTrace("Function ProcessFeaturePluginModelIconValue Begin");
             switch ((eFeatureStatus)faturepluginmodel.IconValue)
             {
                 case eFeatureStatus.error: eProductnameNodeStatus = eFeatureStatus.error;
                     CustomLogger.LogTrace("Function ProcessFeaturePluginModelIconValue: Feature status is Error");
                     break;
                 case eFeatureStatus.warning:
                     if (eProductnameNodeStatus != eFeatureStatus.error)
                     {
                         eProductnameNodeStatus = eFeatureStatus.warning;
                         CustomLogger.LogTrace("Function ProcessFeaturePluginModelIconValue: Feature status is Warning");
                     }
                     break;
                 case eFeatureStatus.notconfigured:
                     if (eProductnameNodeStatus != eFeatureStatus.error && eProductnameNodeStatus != eFeatureStatus.warning)
                     {
                         eProductnameNodeStatus = eFeatureStatus.notconfigured;
                         CustomLogger.LogTrace("Function ProcessFeaturePluginModelIconValue: Feature status is Not Configured ");
                     }
                     break;
                 case eFeatureStatus.configured:
                     if (eProductnameNodeStatus != eFeatureStatus.error && eProductnameNodeStatus != eFeatureStatus.warning && eProductnameNodeStatus != eFeatureStatus.notconfigured)
                     {
                         eProductnameNodeStatus = eFeatureStatus.configured;
                         CustomLogger.LogTrace("Function ProcessFeaturePluginModelIconValue: Feature status is Configured ");
                     }
                     break;
                 case eFeatureStatus.notinstalled:
                     if (eProductnameNodeStatus != eFeatureStatus.error && eProductnameNodeStatus != eFeatureStatus.warning && eProductnameNodeStatus != eFeatureStatus.notconfigured && eProductnameNodeStatus != eFeatureStatus.configured)
                     {
                         eProductnameNodeStatus = eFeatureStatus.notinstalled;
                         CustomLogger.LogTrace("Function ProcessFeaturePluginModelIconValue: Feature status is Not Installed ");
                     }
                     break;
                 case eFeatureStatus.dependent:     
                     dependendentplugin = faturepluginmodel;
                     eProductnameNodeStatus = eFeatureStatus.dependent;
                     CustomLogger.LogTrace("Function ProcessFeaturePluginModelIconValue: Feature status is dependent Feature");
                     break;
                 case eFeatureStatus.unknown:
                 if (eProductnameNodeStatus != eFeatureStatus.error && eProductnameNodeStatus != eFeatureStatus.warning && eProductnameNodeStatus != eFeatureStatus.notconfigured 
                        && eProductnameNodeStatus != eFeatureStatus.configured && eProductnameNodeStatus != eFeatureStatus.notinstalled)
                     {
                         eProductnameNodeStatus = eFeatureStatus.unknown;
                         CustomLogger.LogTrace("Function ProcessFeaturePluginModelIconValue: Feature status is unknown");
                     }
                     break;
             }
             CustomLogger.LogTrace("Function ProcessFeaturePluginModelIconValue End");
         }        

        /// <summary>
        /// A linear, exact, case-sensitive search by display name. The break leaves only the inner
        /// loop, so a match in a later collection replaces one from an earlier collection. Returns
        /// null when nothing matches.
        /// </summary>
        public FeaturePlugin GetFeaturePlugin(string displayName)
        {
            CustomLogger.LogTrace("Function GetFeaturePlugin Begin");
            FeaturePlugin ftplugin = null;
            foreach (FeaturePluginCollection features in m_ProductPlugins)
            {
                foreach (FeaturePlugin plugin in features.m_FeaturePluginList)
                {
                    if (string.Compare(displayName, plugin.FeatureNameForDisplay) == 0)
                    {
                        ftplugin = plugin; break;
                    }
                }
            }
            CustomLogger.LogTrace("Function GetFeaturePlugin End");
            return ftplugin;
        }
        #endregion
    }
}
