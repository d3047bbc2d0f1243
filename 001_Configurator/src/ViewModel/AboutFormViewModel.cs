/*
 * Builds the data for the About dialog. The constructor creates an AboutFormModel and fills it
 * once from localized message texts, from attributes and file data of the executing assembly, and
 * from version strings reported by the loaded feature plug-ins. The assembly properties read
 * attributes or file metadata again on every get. The filled model is exposed through
 * AboutForm_Model and Title, and later changes to the plug-in list do not update it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Configurator.Model;
using Configurator.Core;

#endregion //Using Directives

namespace Configurator.ViewModel
{  
    public class AboutFormViewModel : ViewModelBase
    {
        private List<FeaturePluginCollection> m_plugIns;
        private AboutFormModel model;
        /// <summary>
        /// Static and replaced by every constructor call, so all instances share the handler
        /// created most recently.
        /// </summary>
        public static Common.MessageHandler resourceManager;
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutFormViewModel"/> class.
        /// </summary>
        /// <param name="productPlugins">The product plugins.</param>
        public AboutFormViewModel(List<FeaturePluginCollection> productPlugins)
            : base(productPlugins)
        {
            CustomLogger.LogTrace("Constructor AboutFormViewModel Begin");
            resourceManager = new Common.MessageHandler(false);            
            m_plugIns = productPlugins;
            model = new AboutFormModel();
            // resourceManager must exist before this call, because every localized text below is
            // read through it.
            GetAboutFormDetails();
            CustomLogger.LogTrace("Constructor AboutFormViewModel End");
        }

        #endregion //Constructor

        public string Title
        {
            get
            {
                return model.Title;
            }
        }

        public AboutFormModel AboutForm_Model
        {
            get
            {
                return model;
            }
        }

        private void GetAboutFormDetails()
        {
            CustomLogger.LogTrace("Function GetAboutFormDetails Begin");
            string title = resourceManager.GetMessage("AboutBoxTitle");
            // The localized title is followed by the fixed product name: for example, a title text
            // T gives "T Configurator".
            model.Title = string.Format("{0} {1}", title, "Configurator");
            model.ProductName = this.AssemblyProduct;
            model.VersionInfo = this.FileVersion;
            model.CopyrightInfo = this.AssemblyCopyright;
            model.BuildInfo = this.FileBuildDate;
            // Two localized paragraphs, separated by a blank line.
            model.CopyRightString = resourceManager.GetMessage("AboutCopyRightText1") + System.Environment.NewLine + System.Environment.NewLine + resourceManager.GetMessage("AboutCopyRightText2");
            List<string> sl = new List<string>();
            string name = this.AssemblyDescription;
            name += resourceManager.GetMessage("Version") + " ";
            name += this.FileVersion;
            sl.Add(name);
            // A plug-in adds one line only if it is non-null, its ClassObject implements the
            // feature interface, and it returns a non-null "versionstring" attribute. All other
            // plug-ins are skipped silently.
            foreach (FeaturePluginCollection features in m_plugIns)
            {
                foreach (FeaturePlugin plugin in features.m_FeaturePluginList)
                {
                    if (plugin != null)
                    {
                        object feature = plugin.ClassObject;
                        SYTERELPluginInterfaces.SYTERELFeature iwwfeature = feature as SYTERELPluginInterfaces.SYTERELFeature;
                        if (iwwfeature != null)
                        {
                            string versionstr = iwwfeature.GetAttribute("versionstring");
                            if (versionstr != null)
                            {
                                name += System.Environment.NewLine;
                                name += versionstr;
                            }
                        }
                    }
                }
            }
            // The model receives the full text once, after every plug-in has been visited.
            model.PlugInFeatureCollectionStr = name;
            CustomLogger.LogTrace("Function GetAboutFormDetails End");
        }

        /// <summary>
        /// Gets the assembly title.
        /// </summary>
        /// <value>The assembly title.</value>
        public string AssemblyTitle
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(titleAttribute.Title))
                    {
                        return titleAttribute.Title;
                    }
                }

                // When there is no title attribute, or its title is empty, this falls back to the
                // CodeBase file name without its extension.
                return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// Gets the assembly version.
        /// </summary>
        /// <value>The assembly version.</value>
        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Gets the file version.
        /// </summary>
        /// <value>The file version.</value>
        public string FileVersion
        {
            get
            {
                // Reads the file version resource of the assembly file, which can differ from
                // AssemblyVersion.
                FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return fileInfo.FileVersion;
            }
        }

        public string FileBuildDate
        {
            get
            {
                FileInfo fileInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);
                // Formats the file's last access time as a long date in the current culture.
                return fileInfo.LastAccessTime.ToLongDateString();
            }
        }

        /// <summary>
        /// Gets the assembly description.
        /// </summary>
        /// <value>The assembly description.</value>
        public string AssemblyDescription
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // A missing attribute gives an empty string; only the first attribute found is
                // read.
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }

                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        /// <summary>
        /// Gets the assembly product.
        /// </summary>
        /// <value>The assembly product.</value>
        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }

                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        /// <summary>
        /// Gets the assembly copyright.
        /// </summary>
        /// <value>The assembly copyright.</value>
        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }

                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        /// <summary>
        /// Gets the assembly company.
        /// </summary>
        /// <value>The assembly company.</value>
        public string AssemblyCompany
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }

                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
    }
}
