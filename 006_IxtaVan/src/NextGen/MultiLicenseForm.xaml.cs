/*
 * Shows a license-agreement step of an installer wizard: a general license document fills the main
 * viewer, and each product license that applies gets its own tab. The constructor reads shared
 * wizard state from a property Hashtable and may mark the form to be skipped instead of building
 * its UI (repair, uninstall, or every second construction when FORMINDEX is above zero). On load,
 * default licenses are collected first and then licenses for features selected for install, into
 * SelectedFeatureLicenseDictionary, keyed by a relative path built from owner GUIDs and the chosen
 * language; each entry then becomes a tab. The agree checkbox enables the agree button, which
 * closes the dialog with true, while cancel goes through a separate confirmation dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Xps.Packaging;
using QUAVIRA.MSI;
using IxtaVan;

namespace IxtaVan.NextGen
{
    public partial class MultiLicenseForm : Window
    {
        /// <summary>
        /// Maximum number of characters of a display name used as a tab header; a 20-character name
        /// keeps only its first 12.
        /// </summary>
        public const int LICENSETABNAMELENGTH = 12;
        /// <summary>
        /// Shared wizard property table; parmlist is set to the same Hashtable object, so writes
        /// through either are seen by both.
        /// </summary>
        Hashtable props;
        Hashtable parmlist;
        CInstallOptions MyOpts;
        /// <summary>
        /// Set when Alt+F4 is pressed and cleared by the closing handler, which cancels that one
        /// close.
        /// </summary>
        bool bFormClosing = false;
        LocalizedStrings lss;
        /// <summary>
        /// Keys are relative license file paths and values are display names; because keys are
        /// unique, each license file gets one tab and the first display name added for it is kept.
        /// </summary>
        public Dictionary<string, string> SelectedFeatureLicenseDictionary = new Dictionary<string, string>();
        FeatureCollection featureCollection;
        /// <summary>
        /// Maps an MSI product GUID to a language-name to owner-GUID dictionary; the ENGLISH
        /// entry's owner GUID names the folder under which localized owner folders are looked for.
        /// </summary>
        SortedDictionary<string, SortedDictionary<string, string>> LocalizedProdGuidVsLanguagesDict;
        /// <summary>
        /// Language chosen in the wizard; during modify it may be filled in later by
        /// PrepareLocation from the installed product.
        /// </summary>
        string localizedLanguage = string.Empty;

        /// <summary>
        /// Default MultiLicenseForm Constructure
        /// </summary>
        public MultiLicenseForm()
        {
            try
            {
                InitializeComponent();
                // Lets the user move the window by pressing the left mouse button anywhere on it
                // and dragging.
                this.MouseLeftButtonDown += delegate { DragMove(); };
            }
            catch (Exception ex)
            {
                // Construction errors are logged, not rethrown, so the wizard can go on.
                Trace.WriteLine("Exception caught in MultiLicenseForm constructor"
                    + ex.Message + ex.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // Together with Window_Initialized, the window starts topmost so it comes to the front
            // when shown, then drops topmost once its content has rendered so it does not stay
            // above other windows.
            Topmost = false;
        }

        private void Window_Initialized(object sender, System.EventArgs e)
        {
            Topmost = true;
        }

        /// <summary>
        /// Constructure
        /// </summary>
        public MultiLicenseForm(Hashtable _props)
        {
            try
            {
                props = _props;
                // On repair or uninstall the form is flagged to be skipped and returns before
                // InitializeComponent, so no UI is built and the other fields stay unset.
                if (Helper.DoingRepair(_props) || Helper.DoingUnInstall(_props))
                {
                    props[StateConstants.SKIPTHISFORM] = 1;
                    return;
                }

                featureCollection = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
                LocalizedProdGuidVsLanguagesDict = props[StateConstants.LANGUAGE_OWNERGUID_DICTIONARY]
                    as SortedDictionary<string, SortedDictionary<string, string>>;

                if (props[StateConstants.SELECTEDLOCALIZEDLANGUAGE] != null)
                {
                    localizedLanguage = props[StateConstants.SELECTEDLOCALIZEDLANGUAGE] as string;
                }

                MyOpts = props[StateConstants.OPTIONS] as CInstallOptions;
                parmlist = _props;
                // The marker toggles on each construction: the first stores it and builds the UI,
                // the next removes it and skips the form once if FORMINDEX is above zero, the
                // third stores it again, and so on.
                string lStr = props["multilicensefromcreated"] as string;
                if (string.IsNullOrEmpty(lStr))
                {
                    parmlist["multilicensefromcreated"] = "multilicensefromcreated";
                }
                else
                {
                    parmlist.Remove("multilicensefromcreated");
                    // The cast needs FORMINDEX to hold a boxed int; any other value throws and is
                    // logged by the catch below, leaving the UI unbuilt.
                    int lLoopCount = (int)parmlist[StateConstants.FORMINDEX];
                    if (lLoopCount > 0)
                    {
                        parmlist["skipthisformonce"] = "true";
                        return;
                    }
                }

                InitializeComponent();
                this.MouseLeftButtonDown += delegate { DragMove(); };
                // Localized strings are read later by the load handler for the window title.
                lss = parmlist[StateConstants.LOCALIZECLASS] as LocalizedStrings;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception caught in MultiLicenseForm constructor"
                    + ex.Message + ex.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        [ExcludeFromCodeCoverage]
        private void AddTab(string headerName, string xpsFilePath)
        {
            // A missing file is logged and no tab is added; a FileFormatException while opening
            // the package is logged rather than thrown.
            if (File.Exists(xpsFilePath))
            {
                TabItem newtab = new TabItem();
                newtab.Header = headerName;
                DocumentViewer tabDocumentViewer = new DocumentViewer();
                try
                {
                    // The package stays open while the viewer shows its pages. The tab is added
                    // before FitToWidth, so the viewer is in the visual tree when it fits.
                    XpsDocument xpsTabDocument = new XpsDocument(xpsFilePath, FileAccess.Read);
                    tabDocumentViewer.Document = xpsTabDocument.GetFixedDocumentSequence();
                    newtab.Content = tabDocumentViewer;
                    LicenseGeneralTab.Items.Add(newtab);
                    tabDocumentViewer.FitToWidth();
                }
                catch (FileFormatException ex)
                {
                    Trace.WriteLine("Exception occured in loading file - " + xpsFilePath
                            + "- With - " + ex.StackTrace, TraceEventType.Error.ToString());
                }
            }
            else
            {
                Trace.WriteLine("file - " + xpsFilePath + "- Does not exist ",
                                TraceEventType.Error.ToString());
            }
        }

        void CheckForProductsTodisplayLicense()
        {
            // Defaults go in before feature licenses, so a feature license that resolves to the
            // same path as a default one is not added again.
            UpdateDefaultEULAToProductList();

            if (featureCollection != null)
            {
                foreach (FeatureNode featureNode in featureCollection)
                {
                    UpdateProductListForLicense(featureNode);
                }
            }
        }

        void UpdateDefaultEULAToProductList()
        {
            // Default licenses are added whatever features are selected, as long as
            // DefaultShowEULA is set and both a file name and owner GUID are given.
            List<EULAInfo> eulainfoCollection = props[StateConstants.EULAINFO] as List<EULAInfo>;
            if (eulainfoCollection != null)
            {
                string location;
                foreach (EULAInfo info in eulainfoCollection)
                {
                    if (info != null && info.DefaultShowEULA &&
                        !string.IsNullOrEmpty(info.Filename) && !string.IsNullOrEmpty(info.OwnerGuid))
                    {
                        location = string.Empty;
                        //Select Correct Language Owner GUID For Default Eula.
                        location = PrepareLocationForDefaultEULA(info, location);

                        // An empty location means the license belongs to another language's owner
                        // GUID and is dropped.
                        if (!string.IsNullOrWhiteSpace(location) && !SelectedFeatureLicenseDictionary.ContainsKey(location))
                        {
                            SelectedFeatureLicenseDictionary.Add(location, info.DisplayName);
                            Trace.WriteLine("default product selected for license file is " + info.DisplayName + " location is " + location, TraceEventType.Information.ToString());
                        }
                    }
                }
            }
        }

        void UpdateProductListForLicense(FeatureNode featureNode)
        {
            List<EULAInfo> eulainfoCollection = props[StateConstants.EULAINFO] as List<EULAInfo>;
            // Hidden features add nothing; only features in the CheckedForInstall or GreyChecked
            // state are matched against the license list.
            if (eulainfoCollection != null && !featureNode.ContainsFeatureState(FeatureNode.FeatureStates.HiddenInUI))
            {
                if (featureNode.SelectedState == FeatureNode.SelectedStates.CheckedForInstall
                  || featureNode.SelectedState == FeatureNode.SelectedStates.GreyChecked)
                {
                    string list, parentList;
                    // Every license entry is tested: one with a FeatureList is matched against
                    // this feature, otherwise its FeatureParentList is matched against this
                    // feature's parent.
                    foreach (EULAInfo eulainfo in eulainfoCollection)
                    {
                        if (eulainfo != null)
                        {
                            list = eulainfo.FeatureList;
                            parentList = eulainfo.FeatureParentList;
                            //feature List will not be empty if License is specified for single product.
                            if (!string.IsNullOrEmpty(list))
                            {
                                UpdateProductListBasedOnFeatureCheckState(featureNode, eulainfo, list);
                            }
                            else//Parent List will not be empty if license is intended for group of features.
                            {
                                // Features whose FeatureParent names no node in the collection are
                                // skipped for group licenses.
                                FeatureNode lparentNode = FindParent(featureNode);
                                if (lparentNode != null)
                                {
                                    UpdateProductListBasedOnFeatureCheckState(lparentNode, eulainfo, parentList);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first node whose name equals this feature's FeatureParent, ignoring case, or
        /// null when there is none or no collection.
        /// </summary>
        FeatureNode FindParent(FeatureNode featureNode)
        {
            if (featureCollection != null)
            {
                foreach (FeatureNode node in featureCollection)
                {
                    if (string.Compare(node.FeatureName, featureNode.FeatureParent, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The location parameter comes in empty. With a non-English language and a filled
        /// dictionary, a product whose entry for that language equals the owner GUID, and which
        /// also has an ENGLISH entry, yields englishOwner\External\Branding\ownerGuid\file; an
        /// owner GUID found nowhere in the dictionary yields ownerGuid\External\Branding\file; any
        /// other owner GUID yields empty. Without a language, with English, or without a
        /// dictionary, the plain ownerGuid\External\Branding\file form is used.
        /// </summary>
        string PrepareLocationForDefaultEULA(EULAInfo info, string location)
        {
            if (!string.IsNullOrWhiteSpace(localizedLanguage) &&
                string.Compare(localizedLanguage, StateConstants.ENGLISH, StringComparison.OrdinalIgnoreCase) != 0
                && LocalizedProdGuidVsLanguagesDict != null && LocalizedProdGuidVsLanguagesDict.Count > 0)
            {
                foreach (string prodGuid in LocalizedProdGuidVsLanguagesDict.Keys)
                {
                    SortedDictionary<string, string> languageOwnerGUIDPair = LocalizedProdGuidVsLanguagesDict[prodGuid];
                    foreach (string language in languageOwnerGUIDPair.Keys)
                    {
                        if (string.Compare(languageOwnerGUIDPair[language], info.OwnerGuid, StringComparison.OrdinalIgnoreCase) == 0
                            && string.Compare(language, localizedLanguage, StringComparison.OrdinalIgnoreCase) == 0
                            && languageOwnerGUIDPair.ContainsKey(StateConstants.ENGLISH))
                        {
                            location = Path.Combine(languageOwnerGUIDPair[StateConstants.ENGLISH], @"External\Branding");
                            location = Path.Combine(location, info.OwnerGuid);
                            location = Path.Combine(location, info.Filename);
                            // Leaves the language loop; the check below then leaves the product
                            // loop, so the first matching product wins.
                            break;
                        }
                    }
                    //Till the point we found the language specific Owner GUID.
                    if (!string.IsNullOrWhiteSpace(location))
                    {
                        break;
                    }
                }

                // Falls back to the plain path only for owner GUIDs that no language entry claims,
                // so a license owned by a different language stays excluded.
                if (string.IsNullOrWhiteSpace(location) && !IsOwnerGUIDPresent(info.OwnerGuid))
                {
                    location = Path.Combine(Path.Combine(info.OwnerGuid, @"External\Branding"), info.Filename);
                }
            }
            else
            {
                location = Path.Combine(Path.Combine(info.OwnerGuid, @"External\Branding"), info.Filename);
            }
            return location;
        }

        /// <summary>
        /// Scans every language entry of every product, ignoring case, and returns true at the
        /// first match; callers reach it only after checking that the dictionary is non-null.
        /// </summary>
        bool IsOwnerGUIDPresent(string ownderGUID)
        {
            bool lbIsOwnerGUIDPresent = false;
            SortedDictionary<string, string> languageOwnerGUIDPair;
            foreach (string prodGuid in LocalizedProdGuidVsLanguagesDict.Keys)
            {
                languageOwnerGUIDPair = LocalizedProdGuidVsLanguagesDict[prodGuid];
                foreach (string language in languageOwnerGUIDPair.Keys)
                {
                    if (string.Compare(ownderGUID, languageOwnerGUIDPair[language], StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        lbIsOwnerGUIDPresent = true;
                        return lbIsOwnerGUIDPresent;
                    }
                }
            }

            return lbIsOwnerGUIDPresent;
        }

        void UpdateProductListBasedOnFeatureCheckState(FeatureNode featureNode,
                EULAInfo eulainfo, string list)
        {
            if (!string.IsNullOrEmpty(list))
            {
                // The list is comma-separated feature names, each compared with the feature name
                // in upper case so case does not matter.
                string[] features = list.Split(',');

                foreach (string feature in features)
                {
                    if (!string.IsNullOrEmpty(feature)
                        && !string.IsNullOrEmpty(featureNode.FeatureName)
                        && string.Compare(feature.ToUpperInvariant(), featureNode.FeatureName.ToUpperInvariant()) == 0)
                    {
                        // A license with no display name or owner GUID cannot be shown as a tab,
                        // so matching stops for this license.
                        if (string.IsNullOrEmpty(eulainfo.DisplayName) ||
                            string.IsNullOrEmpty(eulainfo.OwnerGuid))
                        {
                            break;
                        }

                        string location = string.Empty;
                        // A feature with no MSI product GUID of its own uses the GUIDs of its
                        // descendants; if none has one, location stays empty, and AddLicenseTabs
                        // later logs and skips that empty key.
                        if (string.IsNullOrWhiteSpace(featureNode.MSIProdGuid))
                        {
                            List<string> MsiGuidList = new List<string>();
                            findChildsProdMsiGuid(featureNode, MsiGuidList);
                            if (MsiGuidList.Count > 0)
                            {
                                location = PrepareLocation(featureNode, eulainfo, location, MsiGuidList);
                            }
                        }
                        else
                        {
                            location = PrepareLocation(featureNode, eulainfo, location);
                        }

                        // A path already recorded keeps its first display name and tab.
                        if (SelectedFeatureLicenseDictionary.ContainsKey(location))
                        {
                            break;
                        }

                        SelectedFeatureLicenseDictionary.Add(location, eulainfo.DisplayName);
                        Trace.WriteLine("product selected for license file is " + eulainfo.DisplayName
                            + " location is " + location, TraceEventType.Information.ToString());
                        // At most one entry is added per call, for the first matching feature
                        // name.
                        return;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Walks children depth-first by matching their FeatureParent to this feature's name,
        /// ignoring case; a child without a product GUID is searched further, a child with one adds
        /// it once, in collection order. For A with child B (no GUID) that has child C (GUID X),
        /// and child D (GUID Y) after B, the list becomes X then Y.
        /// </summary>
        void findChildsProdMsiGuid(FeatureNode featureNode, List<string> MsiGuids)
        {
            foreach (FeatureNode node in featureCollection)
            {
                if (string.Compare(node.FeatureParent, featureNode.FeatureName,
                    StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (string.IsNullOrWhiteSpace(node.MSIProdGuid))
                    {
                        findChildsProdMsiGuid(node, MsiGuids);
                        continue;
                    }
                    else if (!MsiGuids.Contains(node.MSIProdGuid))
                    {
                        MsiGuids.Add(node.MSIProdGuid);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the feature's own product GUID, or else the first GUID in prodGuidList that the
        /// language dictionary knows, asks Installer for that product's language property, and maps
        /// the code to a name through the LANGUAGECODES table; an empty code or an unmapped code
        /// gives an empty string.
        /// </summary>
        string GetInstalledLanguagefromMSI(FeatureNode featureNode, List<string> prodGuidList = null)
        {
            string languageName = "";
            string msiProdGuid = string.Empty;

            if (string.IsNullOrWhiteSpace(featureNode.MSIProdGuid))
            {
                foreach (string prodGuid in prodGuidList)
                {
                    if (LocalizedProdGuidVsLanguagesDict.ContainsKey(prodGuid))
                    {
                        msiProdGuid = prodGuid;
                        break;
                    }
                }
            }
            else
            {
                msiProdGuid = featureNode.MSIProdGuid;
            }

            int numChars = 0;
            string foundLangCode = Installer.GetProductInfo(msiProdGuid, Installer.INSTALLPROPERTY_LANGUAGE, ref numChars);
            if (string.IsNullOrEmpty(foundLangCode))
            {
                return languageName;
            }

            Dictionary<string, string> langs = props[StateConstants.LANGUAGECODES] as Dictionary<string, string>;
            if (langs != null && langs.ContainsKey(foundLangCode))
            {
                languageName = langs[foundLangCode];
            }
            return languageName;
        }

        string PrepareLocation(FeatureNode featureNode, EULAInfo eulainfo, string location, List<string> prodGuidList = null)
        {
            // During modify with no chosen language, the language of the installed product is
            // stored in the field, so later calls reuse the first non-empty result instead of
            // querying again.
            if (Helper.DoingModify(props) && string.IsNullOrEmpty(localizedLanguage) && LocalizedProdGuidVsLanguagesDict != null)
            {
                localizedLanguage = GetInstalledLanguagefromMSI(featureNode, prodGuidList);
            }

            if (!string.IsNullOrWhiteSpace(localizedLanguage) && LocalizedProdGuidVsLanguagesDict != null &&
                string.Compare(localizedLanguage, StateConstants.ENGLISH, StringComparison.OrdinalIgnoreCase) != 0)
            {
                string prodGuid = string.Empty;
                // The product GUID is chosen the same way as in GetInstalledLanguagefromMSI, so
                // the language and the folder come from the same product.
                if (string.IsNullOrWhiteSpace(featureNode.MSIProdGuid))
                {
                    foreach (string tprodGuid in prodGuidList)
                    {
                        if (LocalizedProdGuidVsLanguagesDict.ContainsKey(tprodGuid))
                        {
                            prodGuid = tprodGuid;
                            break;
                        }
                    }
                }
                else
                {
                    prodGuid = featureNode.MSIProdGuid;
                }

                if (!string.IsNullOrWhiteSpace(prodGuid))
                {
                    if (LocalizedProdGuidVsLanguagesDict.ContainsKey(prodGuid)
                        && LocalizedProdGuidVsLanguagesDict[prodGuid].ContainsKey(localizedLanguage)
                        && LocalizedProdGuidVsLanguagesDict[prodGuid].ContainsKey(StateConstants.ENGLISH))
                    {
                        string englishLangOwnerGUID, localizedLanguageOwnerGUID;
                        englishLangOwnerGUID = LocalizedProdGuidVsLanguagesDict[prodGuid][StateConstants.ENGLISH];
                        localizedLanguageOwnerGUID = LocalizedProdGuidVsLanguagesDict[prodGuid][localizedLanguage];
                        // Only a license whose owner GUID is this product's owner for the chosen
                        // language gets the localized path; any other license leaves location
                        // empty.
                        if (string.Compare(localizedLanguageOwnerGUID, eulainfo.OwnerGuid, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            location = Path.Combine(englishLangOwnerGUID, @"External\Branding");
                            location = Path.Combine(location, localizedLanguageOwnerGUID);
                            location = Path.Combine(location, eulainfo.Filename);
                        }
                    }
                    else if (!LocalizedProdGuidVsLanguagesDict.ContainsKey(prodGuid))
                    {
                        location = Path.Combine(Path.Combine(eulainfo.OwnerGuid, @"External\Branding"), eulainfo.Filename);
                    }
                }
                else
                {
                    location = Path.Combine(Path.Combine(eulainfo.OwnerGuid, @"External\Branding"), eulainfo.Filename);
                }
            }
            else
            {
                location = Path.Combine(Path.Combine(eulainfo.OwnerGuid, @"External\Branding"), eulainfo.Filename);
            }

            return location;
        }

        /// <summary>
        /// Answers true for silent runs without building or showing any UI.
        /// </summary>
        public bool? SilentCall()
        {
            return true;
        }

        [ExcludeFromCodeCoverage]
        private void MultiLicenseFormloadedHandler(object sender, RoutedEventArgs e)
        {
            // When the form is set not to be shown, the agree path runs at once and nothing is
            // loaded.
            if (RunDoNotShowWorkFlow())
            {
                return;
            }

            try
            {
                // Queued at Background priority so that restoring and activating the window runs
                // after the dispatcher's higher-priority pending work.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        WindowState = WindowState.Normal;
                        Activate();
                    }));
                Title = lss.LocalizedFormTitle;

                CheckForProductsTodisplayLicense();

                // The general license is read from External\Branding\license.xps beside the
                // executing assembly, whereas product tabs are resolved from that folder's parent.
                string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string xpsFile = Path.Combine(exePath, @"External\Branding\license.xps");

                if (File.Exists(xpsFile))
                {
                    try
                    {
                        XpsDocument xpsDocument = new XpsDocument(xpsFile, FileAccess.Read);
                        GeneralDocumentViewer.Document = xpsDocument.GetFixedDocumentSequence();

                        GeneralDocumentViewer.FitToWidth();
                        // Only a successfully loaded general license enables the agree checkbox
                        // here.
                        LicenseAgreeCheckBox.IsEnabled = true;
                    }
                    catch (FileFormatException ex)
                    {
                        Trace.WriteLine("Exception occured in loading file - " + xpsFile
                            + "- With - " + ex.StackTrace, TraceEventType.Error.ToString());
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Exception occured in loading file - " + xpsFile
                            + "- With - " + ex.StackTrace, TraceEventType.Error.ToString());
                    }
                }
                else
                {
                    Trace.WriteLine("file - " + xpsFile + "- Does not exist ",
                        TraceEventType.Error.ToString());
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Exception caught while loading General xps" + ex.Message
                    + ex.StackTrace, TraceEventType.Warning.ToString());
            }

            // Sits outside the try block, so product tabs are added even when the general license
            // fails to load.
            AddLicenseTabs(SelectedFeatureLicenseDictionary);
        }

        bool RunDoNotShowWorkFlow()
        {
            bool bResult = false;
            // The check is keyed by this class's name, MultiLicenseForm.
            if (CommonUtil.IsDoNotShowSet(props, this.GetType().Name))
            {
                // Null arguments are fine because the agree handler ignores them; setting
                // DialogResult closes a window opened with ShowDialog.
                BtnLicenseFormAgree_Click(null, null);
                bResult = true;
                Trace.WriteLine("Exit from MultiLicenseForm DoNotShowWorkFlow", TraceEventType.Information.ToString());
            }
            return bResult;
        }

        void AddLicenseTabs(Dictionary<string, string> licenseDictionary)
        {
            if (licenseDictionary != null)
            {
                foreach (string licenseFileLocation in licenseDictionary.Keys)
                {
                    // Entries with an empty path or empty display name are logged and get no tab,
                    // which covers paths left empty by PrepareLocation.
                    if (!string.IsNullOrEmpty(licenseFileLocation) && !string.IsNullOrEmpty(licenseDictionary[licenseFileLocation]))
                    {
                        string newHeaderName = string.Empty;
                        if (licenseDictionary[licenseFileLocation] != null)
                        {
                            if (licenseDictionary[licenseFileLocation].Length > LICENSETABNAMELENGTH)
                            {
                                newHeaderName = licenseDictionary[licenseFileLocation].Substring(0, LICENSETABNAMELENGTH);
                            }
                            else
                            {
                                newHeaderName = licenseDictionary[licenseFileLocation];
                            }

                            string xpsFile = licenseFileLocation;
                            // Paths are relative to the parent of the assembly folder: with the
                            // assembly in R\Setup and a key of G\External\Branding\H\f.xps, the
                            // file opened is R\G\External\Branding\H\f.xps.
                            string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                            string instRoot = Path.GetDirectoryName(exePath);
                            xpsFile = Path.Combine(instRoot, xpsFile);

                            AddTab(newHeaderName, xpsFile);
                        }
                    }
                    else
                    {
                        Trace.WriteLine("Missing Displayname or Filelocation information", TraceEventType.Error.ToString());
                    }
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void CheckBoxClickHandler(object sender, RoutedEventArgs e)
        {
            // The agree button follows the checkbox, so the user must tick it before agreeing.
            BtnLicenseFormAgree.IsEnabled = LicenseAgreeCheckBox.IsChecked.Value;
        }

        [ExcludeFromCodeCoverage]
        private void BtnLicenseFormAgree_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes the dialog and reports acceptance to whoever
            // showed it.
            DialogResult = true;
        }

        [ExcludeFromCodeCoverage]
        private void BtnLicenseFormCancel_Click(object sender, RoutedEventArgs e)
        {
            // Topmost is dropped so the cancel confirmation dialog can appear above this window.
            Topmost = false;
            CancelForm cancelForm = new CancelForm(props);

            // Only a false result from the confirmation closes this form with false; true or no
            // result keeps the license form open.
            bool? cancelResult = cancelForm.ShowDialog();
            if (cancelResult.HasValue)
            {
                if (!cancelResult.Value && cancelResult.HasValue)
                {
                    DialogResult = cancelResult;
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void MultiLicenseFormKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Alt+F4 reaches the window as a system key, so it is read from SystemKey rather than
            // Key.
            if ((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.F4))
            {
                bFormClosing = true;
            }
        }

        [ExcludeFromCodeCoverage]
        private void MultiLicenseFormClosingHandler(object sender, CancelEventArgs e)
        {
            // Only the close that follows Alt+F4 is cancelled; clearing the flag lets later
            // closes, such as those from setting DialogResult, go ahead.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        private void TabControl_PreviewMouseClick(object sender, MouseButtonEventArgs e)
        {
            // Clicking in the tab control drops topmost so other windows can come in front of this
            // one.
            Topmost = false;
        }
    }
}
