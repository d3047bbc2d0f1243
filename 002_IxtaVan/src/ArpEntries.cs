using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace IxtaVan
{
    /// <summary>
    /// The Add/Remove Programs entries of the installed products (HKLM Uninstall\&lt;product guid&gt;,
    /// with MediaPath and AlternateMediaPath for maintenance), and the setup's own keys under
    /// HKLM SOFTWARE\Galleto\Installs: ReadMSIInMaintMode\&lt;guid&gt;, Localization\&lt;guid&gt;,
    /// Theme\&lt;guid&gt;, IndependentComponents and the per-upgrade-code key.
    /// </summary>
    public class ArpEntries
    {
        const string ESTIMATEDSIZE = "EstimatedSize";
        const string UNINSTALLSTRING = "UninstallString";
        const string SYSTEMCOMPONENT = "SystemComponent";

        readonly Hashtable state;

        public ArpEntries(Hashtable state)
        {
            this.state = state;
        }

        /// <summary>
        /// The product code of the main product before an upgrade (setup.xml oldproductguid).
        /// </summary>
        public string OldMainProductId
        {
            get { return state[StateConstants.OLDMAINPRODUCTID] as string; }
        }

        string MainGuid
        {
            get { return state[StateConstants.MAINPRODUCTGUID] as string; }
        }

        static string UninstallKey(string guid)
        {
            return ProductKey(StateConstants.MAINGUID_REGISTRY_PATH, guid);
        }

        /// <summary>
        /// The key of one product under the given path; a product guid is required, so that no
        /// value is written to or deleted from the parent key itself.
        /// </summary>
        static string ProductKey(string path, string guid)
        {
            if (string.IsNullOrEmpty(guid))
                throw new ArgumentException("No product guid given for " + path, "guid");
            return path + "\\" + guid;
        }

        /// <summary>
        /// A value of the product's Add/Remove Programs entry (e.g. MediaPath), or null.
        /// </summary>
        public static string GetInstallFolder(string guid, string valueName)
        {
            if (string.IsNullOrEmpty(guid))
                return null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey(guid)))
            {
                return key == null ? null : key.GetValue(valueName) as string;
            }
        }

        /// <summary>
        /// Writes the main product's full entry from the shared state.
        /// </summary>
        public void CreateEntries()
        {
            CreateEntries(MainEntry());
        }

        /// <summary>
        /// Writes an entry from a table as GetComponentARPEntries returns it: id (the key), DisplayName,
        /// Publisher, Displayversion, Helplink, arpsizefolder (folders whose size is shown).
        /// </summary>
        public void CreateEntries(Hashtable entry)
        {
            string guid = entry[StateConstants.ID] as string;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey(guid)))
            {
                SetIfAny(key, StateConstants.DISPLAY_NAME, entry[StateConstants.DISPLAY_NAME]);
                SetIfAny(key, StateConstants.PUBLISHER, entry[StateConstants.PUBLISHER]);
                SetIfAny(key, "DisplayVersion", entry[StateConstants.DISPLAYVERSION]);
                SetIfAny(key, "HelpLink", entry[StateConstants.HELPLINK]);
                SetIfAny(key, UNINSTALLSTRING, entry[UNINSTALLSTRING]);
                string sizeFolders = entry[StateConstants.ARPSIZEFOLDER] as string;
                if (!string.IsNullOrEmpty(sizeFolders))
                {
                    key.SetValue(StateConstants.ARPSIZEFOLDER, sizeFolders);
                    key.SetValue(ESTIMATEDSIZE, FolderSizeKB(sizeFolders), RegistryValueKind.DWord);
                }
            }
            Trace.WriteLine("Created Add/Remove Programs entry for " + guid, TraceEventType.Information.ToString());
        }

        /// <summary>
        /// Entry for a product whose setup.xml sets ARPEntry to other than "yes": name and uninstall
        /// command only, hidden from the programs list.
        /// </summary>
        public void CreateMinimalEntries()
        {
            Hashtable entry = MainEntry();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey(MainGuid)))
            {
                SetIfAny(key, StateConstants.DISPLAY_NAME, entry[StateConstants.DISPLAY_NAME]);
                SetIfAny(key, UNINSTALLSTRING, entry[UNINSTALLSTRING]);
                key.SetValue(SYSTEMCOMPONENT, 1, RegistryValueKind.DWord);
            }
        }

        Hashtable MainEntry()
        {
            Hashtable entry = new Hashtable();
            entry[StateConstants.ID] = MainGuid;
            entry[StateConstants.DISPLAY_NAME] = state[StateConstants.MAINPRODUCTNAME];
            entry[StateConstants.PUBLISHER] = state[StateConstants.PUBLISHER];
            entry[StateConstants.DISPLAYVERSION] = state[StateConstants.DISPLAYVERSION];
            entry[StateConstants.HELPLINK] = state[StateConstants.HELPLINK];
            string infoDir = state[StateConstants.INSTALLINFODIR] as string;
            if (!string.IsNullOrEmpty(infoDir))
                entry[UNINSTALLSTRING] = CommonUtil.EnsureQuoted(Path.Combine(infoDir, StateConstants.SETUPEXENAME));
            return entry;
        }

        /// <summary>
        /// The entry of a component product, read from the mainproduct node of the component's
        /// setup.xml (StateConstants.COMPONENTARPENTRYXMLFILES).
        /// </summary>
        public Hashtable GetComponentARPEntries(string productGuid)
        {
            Hashtable entry = new Hashtable();
            entry[StateConstants.ID] = productGuid;
            SortedList<string, string> files = state[StateConstants.COMPONENTARPENTRYXMLFILES] as SortedList<string, string>;
            if (files == null)
                return entry;
            foreach (KeyValuePair<string, string> file in files)
            {
                if (string.Compare(file.Key, productGuid, StringComparison.OrdinalIgnoreCase) != 0)
                    continue;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(file.Value);
                XmlNode product = doc.SelectSingleNode("mainproduct");
                if (product == null)
                    break;
                entry[StateConstants.ID] = Attribute(product, StateConstants.ID) ?? productGuid;
                entry[StateConstants.DISPLAY_NAME] = Attribute(product, "name");
                entry[StateConstants.PUBLISHER] = Attribute(product, "publisher");
                entry[StateConstants.DISPLAYVERSION] = Attribute(product, "displayversion");
                entry[StateConstants.HELPLINK] = Attribute(product, StateConstants.HELPLINK_ATTRIBUTE);
                break;
            }
            return entry;
        }

        /// <summary>
        /// After a modify, the size shown for the product is worked out again from its size folders.
        /// </summary>
        public static void TweakSizeOnModify(string guid)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey(guid), true))
            {
                string sizeFolders = key == null ? null : key.GetValue(StateConstants.ARPSIZEFOLDER) as string;
                if (!string.IsNullOrEmpty(sizeFolders))
                    key.SetValue(ESTIMATEDSIZE, FolderSizeKB(sizeFolders), RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Records where the install media is: the install-files folder the user browsed to, else the
        /// folder of setup.xml; and the alternate media path when the state holds one.
        /// </summary>
        public void SetMediaInstalaltionPath()
        {
            string media = state[StateConstants.INSTALLFILESDIRECTORYPATH] as string;
            if (string.IsNullOrEmpty(media) && state[StateConstants.XMLFILE] is string)
                media = Path.GetDirectoryName((string)state[StateConstants.XMLFILE]);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey(MainGuid)))
            {
                SetIfAny(key, StateConstants.INSTALL_MEDIA_PATH, media);
                SetIfAny(key, StateConstants.ALTERNATE_INSTALL_MEDIA_PATH, state[StateConstants.ALTERNATE_INSTALL_MEDIA_PATH]);
            }
        }

        /// <summary>
        /// Removes the product's Add/Remove Programs entry; true when there was one.
        /// </summary>
        public bool RemoveAddRemProgramsEntries(string guid)
        {
            return DeleteKey(UninstallKey(guid));
        }

        /// <summary>
        /// Removes the setup's own key of the product (SOFTWARE\Galleto\Installs\&lt;guid&gt;).
        /// </summary>
        public void RemoveWWInstallEntries(string guid)
        {
            DeleteKey(ProductKey(StateConstants.INSTALL_REGPATH, guid));
        }

        /// <summary>
        /// Deletes what the setup keeps in the product's install-info folder (logs still open stay).
        /// </summary>
        public void DeleteGuidFolderFiles()
        {
            string dir = state[StateConstants.INSTALLINFODIR] as string;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                return;
            foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                try { File.Delete(file); }
                catch (Exception e) { Trace.WriteLine("Could not delete " + file + ": " + e.Message, TraceEventType.Warning.ToString()); }
            }
            try { Directory.Delete(dir, true); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public void SetReadMSIInMaintModeDetails(string guid)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey(StateConstants.READMSIINMAINT_REGPATH, guid)))
            {
                key.SetValue(StateConstants.READMSI, "true");
            }
        }

        /// <summary>
        /// "true" when the product's MSIs are to be read again in maintenance mode, else null.
        /// </summary>
        public string GetReadMSIInMaintModeDetails(string guid)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKey(StateConstants.READMSIINMAINT_REGPATH, guid)))
            {
                return key == null ? null : key.GetValue(StateConstants.READMSI) as string;
            }
        }

        /// <summary>
        /// Keeps the language the product was installed in.
        /// </summary>
        public void SetLocalizationDetails()
        {
            SetProductValue(StateConstants.LOCALIZATION_REGPATH, StateConstants.LOCALIZATION_LANGUAGE, state[StateConstants.INSTALLLOCALIZEDLANGUAGE]);
        }

        public void DeleteLocalizationDetails()
        {
            DeleteKey(ProductKey(StateConstants.LOCALIZATION_REGPATH, MainGuid));
        }

        /// <summary>
        /// Keeps the theme the product was installed with.
        /// </summary>
        public void StoreThemeDetailsInregistry()
        {
            SetProductValue(StateConstants.THEME_REGPATH, StateConstants.THEME, state[StateConstants.THEMENAME]);
        }

        public void DeleteThemeDetailsFromRegistry()
        {
            DeleteKey(ProductKey(StateConstants.THEME_REGPATH, MainGuid));
        }

        /// <summary>
        /// True when the product is registered as an independent component (a subkey or value named
        /// after it under SOFTWARE\Galleto\Installs\IndependentComponents).
        /// </summary>
        public bool IsIndependentComponentGUIDPresentInRegistry(string guid)
        {
            if (string.IsNullOrEmpty(guid))
                return false;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StateConstants.INDEPENDENT_COMPONENT_REGPATH))
            {
                if (key == null)
                    return false;
                foreach (string name in key.GetSubKeyNames())
                    if (string.Compare(name, guid, StringComparison.OrdinalIgnoreCase) == 0)
                        return true;
                foreach (string name in key.GetValueNames())
                    if (string.Compare(name, guid, StringComparison.OrdinalIgnoreCase) == 0)
                        return true;
            }
            return false;
        }

        void SetProductValue(string path, string valueName, object value)
        {
            if (value == null)
                return;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey(path, MainGuid)))
            {
                key.SetValue(valueName, value.ToString());
            }
        }

        static void SetIfAny(RegistryKey key, string name, object value)
        {
            if (value != null && value.ToString().Length > 0)
                key.SetValue(name, value.ToString());
        }

        static string Attribute(XmlNode node, string name)
        {
            XmlAttribute a = node.Attributes[name];
            return a == null ? null : a.Value;
        }

        static bool DeleteKey(string path)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                if (key == null)
                    return false;
            }
            Registry.LocalMachine.DeleteSubKeyTree(path);
            Trace.WriteLine("Removed registry key HKLM\\" + path, TraceEventType.Information.ToString());
            return true;
        }

        /// <summary>
        /// Size in KB of the ';'-separated folders.
        /// </summary>
        static int FolderSizeKB(string folders)
        {
            long bytes = 0;
            foreach (string folder in folders.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Directory.Exists(folder))
                    continue;
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    bytes += new FileInfo(file).Length;
            }
            return (int)Math.Min(int.MaxValue, bytes / 1024);
        }
    }
}
