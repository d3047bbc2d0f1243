namespace IxtaVan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Xml;
    using QUAVIRA.MSI.Interop;
    using IxtaVan.ViewModels;

    /// <summary>
    /// Container for the Help Files node from setup.xml
    /// </summary>
    public class HelpFileNode
    {
        /// <summary>
        /// The key name used for the HelpFile element node
        /// </summary>
        public static string KEY = "Key";

        /// <summary>
        /// The "FileName" attribute name of the help file element node
        /// </summary>
        public static string FILENAME = "FileName";

        /// <summary>
        /// The "FilePath" attribute name of the help file element node
        /// </summary>
        public static string FILEPATH = "FilePath";

        /// <summary>
        /// HelpFiles XML node name as specified in setup.xml
        /// </summary>
        public static string HELPFILENODENAME = "helpfiles";

        /// <summary>
        /// HelpFiles node that contains a dictionary list of its contents
        /// </summary>
        public static Dictionary<string, HelpFileNode> m_helpFileNode = null;

        /// <summary>
        /// The value of the Key attribute for a help file element node i.e. InstallGuide or ReadMe
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The file name value of the help file node attribute
        /// </summary>
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// The file path value of the help file node attribute
        /// </summary>
        public string FilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Parses the Help Files section of the setup.xml
        /// </summary>
        /// <param name="helpFileNodeList">XmlNode from setup.xml</param>
        public static void ProcessHelpFileSection(XmlNode helpFileNodeList)
        {
            // The parsed entries go into one static dictionary shared across the process. A second
            // call merges into it instead of replacing it.
            foreach (XmlNode xnode in helpFileNodeList)
            {
                if (xnode.NodeType != XmlNodeType.Comment)
                {
                    // The dictionary is created on the first non-comment node, so a section
                    // holding only comments leaves it null.
                    if (m_helpFileNode == null)
                    {
                        m_helpFileNode = new Dictionary<string, HelpFileNode>();
                    }

                    // Process the help file node
                    XmlAttributeCollection attribute = xnode.Attributes;
                    // Key and FileName are required, and a node missing either throws. For a
                    // duplicate Key the first entry wins and later ones are ignored. Keys compare
                    // case-sensitively.
                    if (!m_helpFileNode.ContainsKey(attribute.GetNamedItem(KEY).Value))
                    {
                        HelpFileNode helpFileNode = new HelpFileNode();
                        helpFileNode.Key = attribute.GetNamedItem(KEY).Value;
                        helpFileNode.FileName = attribute.GetNamedItem(FILENAME).Value;
                        // FilePath is optional and stays null when absent.
                        if (attribute.GetNamedItem(FILEPATH) != null)
                        {
                            helpFileNode.FilePath = attribute.GetNamedItem(FILEPATH).Value;
                        }

                        m_helpFileNode.Add(helpFileNode.Key, helpFileNode);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the HelpFileNode via its Help File node Key
        /// </summary>
        /// <param name="keyName">key for the element node</param>
        /// <returns>HelpFileNode or null if the key is not found</returns>
        public static HelpFileNode GetHelpFileNodeByKey(string keyName)
        {
            // This covers both a section that was never parsed and a missing key.
            if (m_helpFileNode == null || !m_helpFileNode.ContainsKey(keyName))
            {
                return null;
            }

            return m_helpFileNode[keyName];
        }

        /// <summary>
        /// Return true or false if we are doing maintenance mode
        /// </summary>
        /// <param name="props">hash of properties</param>
        /// <returns>true if modify repair remove</returns>
        private static bool IsMaintenanceMode(Hashtable props)
        {
            bool isMaintenanceMode = false;
            // The MAINTMODE entry must exist in props or ToString throws. It matches "yes" in any
            // case. A modify, repair or uninstall also counts as maintenance.
            if (props[StateConstants.MAINTMODE].ToString().ToLower() == "yes"
                || Helper.DoingModify(props) || Helper.DoingRepair(props) || Helper.DoingUnInstall(props))
            {
                isMaintenanceMode = true;
            }

            return isMaintenanceMode;
        }

        /// <summary>
        /// Displays the install guide for a product.
        /// </summary>
        public static void DisplayInstallGuide(string basePath, CInstallOptions MyOpts, Hashtable props)
        {
            string path = null;

            try
            {
                StringBuilder fileName = new StringBuilder();                
                // The file name comes from the options when set, otherwise from the built-in
                // default.
                HelpFileNode helpFileNode = GetHelpFileNodeByKey("ASPInstallGuide");

                if (MyOpts.Contains(CInstallOptions.Options.InstallGuideName))
                {
                    fileName.Append(MyOpts.GuideName);
                }
                else
                {
                    fileName.Append("ASP_Install_Guide.chm");
                }

                if (helpFileNode != null)
                {
                    // Make sure that the setup.xml HelpFile node has the same fileName as what's being passed.
                    if (helpFileNode.FileName.ToLower() != fileName.ToString().ToLower())
                    {
                        path = Path.Combine(basePath, fileName.ToString());
                    }
                    else
                    {                    
                        // Get the installguide location regardless if base setup was downloaded
                        // via the WOI or ISO.  setup.xml will reflect the path of the guide regardless
                        if (IsMaintenanceMode(props))
                        {
                            path = Path.Combine(basePath, helpFileNode.FileName);
                        }
                        else
                        {
                            path = DeriveFilePath(basePath, helpFileNode);
                        }
                    }
                }
                else
                {
                    // GetFullPath normalizes any ".." segments in the guide name.
                    path = Path.GetFullPath(Path.Combine(basePath, fileName.ToString()));
                }

                StartProcess(path);
            }
            catch (Exception exception)
            {
                // Failures are only traced, so the caller never sees an exception.
                System.Diagnostics.Trace.WriteLine("Exception showing install guide " + path + " " + exception.Message, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// Returns the full file path that should be derived from the specific setup.xml value
        /// For example:
        /// install guide could be ..\TDA_Install_Guide.chm but we're not including install guides inside each base setup
        /// </summary>
        /// <param name="basePath">base folder</param>
        /// <param name="helpFileNode">help file node to derive the file path</param>
        /// <returns>absolute path of the help file</returns>
        private static string DeriveFilePath(string basePath, HelpFileNode helpFileNode)
        {
            string path = null;
            if (!string.IsNullOrEmpty(helpFileNode.FilePath))
            {
                // A FilePath of ".." with basePath "C:\Setup\Base" and FileName "G.chm" gives
                // "C:\Setup\G.chm". An absolute FilePath survives Path.Combine unchanged. Any
                // other relative FilePath lands under basePath.
                path = Path.Combine(helpFileNode.FilePath, helpFileNode.FileName);
                // Only a leading ".." triggers normalization, and other relative paths are left as
                // combined.
                if (path.StartsWith(".."))
                {
                    path = Path.GetFullPath(Path.Combine(basePath, path));
                }
                else
                {
                    path = Path.Combine(basePath, path);
                }
            }
            else
            {
                path = Path.Combine(basePath, helpFileNode.FileName);
            }

            return path;
        }

        /// <summary>
        /// Displays the Readme help file
        /// </summary>
        /// <param name="basePath">The base setup folder.</param>
        public static void DisplayReadMe(string basePath)
        {
            try
            {
                HelpFileNode helpFileNode = GetHelpFileNodeByKey("ReadMe");
                string path = null;
                if (helpFileNode != null)
                {
                    path = DeriveFilePath(basePath, helpFileNode);
                }
                else
                {
                    // The parent folder is tried first. The basePath fallback is used without
                    // checking that the file exists.
                    path = Path.GetFullPath(Path.Combine(basePath, "..\\Readme.html"));
                    if (!File.Exists(path))
                    {
                        path = Path.Combine(basePath, "Readme.html");
                    }
                }
                
                StartProcess(path, true);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine("HelpFileNode: Error opening readme " + exception.Message, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// StartProcess is a wrapper to Process.Start method
        /// </summary>
        /// <param name="filePath">File path of the readme html for example</param>
        /// <param name="isReadMe">Determines if the file path to be shown is of a Readme</param>
        private static void StartProcess(string filePath, bool isReadMe = false)
        {
            // This is the Win32 error raised when no application is associated with the file type.
            const int NativeErrorCodeNoAppAssociatedWithHtml = 1155;
            LocalizationSupport ls = LocalizationSupport.GetLocalizationSupportInstance();
            string captionTitle = string.Empty;

            // Each caption uses the localized text when present and falls back to the built-in
            // resource.
            if (isReadMe)
            {
                captionTitle = ls.GetLocalizedString("IDS_MESSAGE_README_CAPTION");
                if (string.IsNullOrEmpty(captionTitle))
                {
                    captionTitle = IxtaVan.Properties.Resources.IDS_MESSAGE_README_CAPTION;
                }
            }
            else
            {
                captionTitle = ls.GetLocalizedString("IDS_MESSAGE_CAPTION");
                if (string.IsNullOrEmpty(captionTitle))
                {
                    captionTitle = IxtaVan.Properties.Resources.IDS_MESSAGE_CAPTION;
                }
            }

            string message;
            try
            {
                // Disposing the Process object releases only its handle, and the opened
                // application keeps running.
                using (Process proc = new Process())
                {
                    ProcessStartInfo procStartInfo = new ProcessStartInfo(filePath);
                    procStartInfo.Verb = "open";
                    // Shell execute opens the file in whatever application is registered for its
                    // type.
                    procStartInfo.UseShellExecute = true;
                    proc.StartInfo = procStartInfo;
                    proc.Start();
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                if (ex.NativeErrorCode == NativeErrorCodeNoAppAssociatedWithHtml)
                {
                    message = ls.GetLocalizedString("IDS_MESSAGE_CONTENT");
                    if (string.IsNullOrEmpty(message))
                    {
                        message = IxtaVan.Properties.Resources.IDS_MESSAGE_CONTENT;
                    }
                }
                else
                {
                    message = ex.Message.ToString();
                }

                // Start errors are shown to the user, and nothing propagates to the caller.
                DisplayMessageBox.Show(message, captionTitle);
            }
            catch (Exception ex)
            {
                message = ex.Message.ToString();
                DisplayMessageBox.Show(message, captionTitle);
            }
        }
    }
}
