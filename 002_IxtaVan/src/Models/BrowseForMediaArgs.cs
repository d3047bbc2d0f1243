/*
 * Carries the parameters for locating installation media for one product: version bounds, a file
 * to search for, MSI and GUID identifiers, a volume label, a destination folder and minimal-GUI
 * settings, plus a localizer supplied at construction. Almost every member is a plain get/set
 * wrapper over a private field; no property validates or converts its value.
 */
using IxtaVan.Core_BL;
namespace IxtaVan.Models
{
    public class BrowseForMediaArgs
    {
        #region "Data Members"

        private string productName;

        private string minVersion;

        private string maxVersion;

        private string searchFileName;

        private string validateMsi;

        private string upgradeCode;

        private string productCode;

        private string cdVolumeLabel;

        /// <summary>
        /// Nullable, so the value has three states: unset (null), true and false.
        /// </summary>
        private bool? isOldLocation;

        private string xmlFile;

        private string componentGuid;

        private string msiguid;

        private string filename;

        /// <summary>
        /// Backing field for IsCoreSoftware; the constructor sets it to false through the property.
        /// </summary>
        private bool IsCoreSW;

        /// <summary>
        /// Public fields that MainProductName and DestinationFolder also wrap, so writing either
        /// the field or the property changes the same value.
        /// </summary>
        public string mainPrdName;

        public string destFolder;

        private bool minGuiMode;

        private string minGuiXMLPath;

        private LocalizedStrings lx;

        private string exerelativepath;

        #endregion "Data Members"

        #region "Properties"

        public string ProductName
        {
            get { return productName; }
            set { productName = value; }
        }

        public string MinVersion
        {
            get { return minVersion; }
            set { minVersion = value; }
        }

        public string MaxVersion
        {
            get { return maxVersion; }
            set { maxVersion = value; }
        }

        public string SearchFileName
        {
            get { return searchFileName; }
            set { searchFileName = value; }
        }

        public string ValidateMsi
        {
            get { return validateMsi; }
            set { validateMsi = value; }
        }

        public string UpgradeCode
        {
            get { return upgradeCode; }
            set { upgradeCode = value; }
        }

        public string ProductCode
        {
            get { return productCode; }
            set { productCode = value; }
        }

        public string CdVolumeLabel
        {
            get { return cdVolumeLabel; }
            set { cdVolumeLabel = value; }
        }

        public bool? IsOldLocation
        {
            get { return isOldLocation; }
            set { isOldLocation = value; }
        }

        public string XmlFile
        {
            get { return xmlFile; }
            set { xmlFile = value; }
        }

        public string ComponentGuid
        {
            get { return componentGuid; }
            set { componentGuid = value; }
        }

        public string MSIGuid
        {
            get { return msiguid; }
            set { msiguid = value; }
        }

        public string FileName
        {
            get { return filename; }
            set { filename = value; }
        }

        public bool IsCoreSoftware
        {
            get { return IsCoreSW; }
            set { IsCoreSW = value; }
        }

        public string MainProductName
        {
            get { return mainPrdName; }
            set { mainPrdName = value; }
        }

        public string DestinationFolder
        {
            get { return destFolder; }
            set { destFolder = value; }
        }

        public bool MinGuiMode
        {
            get { return minGuiMode; }
            set { minGuiMode = value; }
        }

        public string MinGuiXMLPath
        {
            get { return minGuiXMLPath; }
            set { minGuiXMLPath = value; }
        }

        /// <summary>
        /// Read-only; the localizer can only be set through the constructor and is null if null was
        /// passed.
        /// </summary>
        public LocalizedStrings Localizer
        {
            get { return lx; }
        }

        /// <summary>
        /// Auto-property with no initializer, so it stays null until a caller assigns a Hashtable.
        /// </summary>
        public System.Collections.Hashtable StateInfo { get; set; }

        #endregion "Properties"

        #region "Constructor"

        /// <summary>
        /// maxVersion and exerelativepath start as empty strings, and productCode and upgradeCode
        /// as a fixed GUID-format string; all other string fields stay null until set.
        /// </summary>
        public BrowseForMediaArgs(LocalizedStrings _lss)
        {
            maxVersion = string.Empty;
            productCode = "{00000000-0000-0000-0000-000000000000}";
            upgradeCode = "{00000000-0000-0000-0000-000000000000}";
            IsCoreSoftware = false;
            lx = _lss;
            exerelativepath = string.Empty;
        }

        #endregion "Constructor"

        #region "Methods"

        /// <summary>
        /// A property despite its region; it wraps exerelativepath, which starts empty rather than
        /// null.
        /// </summary>
        public string ExeRelativePath
        {
            get { return exerelativepath; }
            set { exerelativepath = value; }
        }

        #endregion "Methods"
    }
}
