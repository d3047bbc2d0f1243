/*
 * Carries eleven string settings for one licensed product: names and GUIDs, version, OS bitness,
 * location, target file version bounds, special folder and two OS-related flags. The constructor
 * sets every field at once, and each property reads or replaces its own field with no parsing or
 * validation. Values such as versions, bitness or flags are therefore stored exactly as given,
 * including null or empty strings.
 */
namespace IxtaVan.Core_BL
{
    public class LicensingProductDetails
    {
        private string name;
        private string mainproductguid;
        private string componetproductguid;
        private string productversion;
        /// <summary>
        /// Bitness is kept as text, not a number or enum, so any string is accepted.
        /// </summary>
        private string osbit;
        private string productLocation;
        /// <summary>
        /// The min and max bounds are independent strings; nothing here parses them or ensures the
        /// minimum does not exceed the maximum.
        /// </summary>
        private string producttargetfileminversion;
        private string producttargetfilemaxversion;
        private string specialfolder;
        /// <summary>
        /// Exposed as CheckForOSDrive and, like dependonos, held as a string rather than a bool, so
        /// no true or false meaning is enforced here.
        /// </summary>
        private string checkforoddrive;
        private string dependonos;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string MainProductGuid
        {
            get { return mainproductguid; }
            set { mainproductguid = value; }
        }

        public string ComponetProductGuid
        {
            get { return componetproductguid; }
            set { componetproductguid = value; }
        }

        public string ProductVersion
        {
            get { return productversion; }
            set { productversion = value; }
        }

        public string OsBit
        {
            get { return osbit; }
            set { osbit = value; }
        }

        public string ProductLocation
        {
            get { return productLocation; }
            set { productLocation = value; }
        }

        public string ProductTargetFileMinVersion
        {
            get { return producttargetfileminversion; }
            set { producttargetfileminversion = value; }
        }

        public string ProductTargetFileMaxVersion
        {
            get { return producttargetfilemaxversion; }
            set { producttargetfilemaxversion = value; }
        }

        /// <summary>
        /// The property name differs from its backing field, specialfolder.
        /// </summary>
        public string ProductSpecialFolder
        {
            get { return specialfolder; }
            set { specialfolder = value; }
        }

        public string CheckForOSDrive
        {
            get { return checkforoddrive; }
            set { checkforoddrive = value; }
        }

        public string DependOnOS
        {
            get { return dependonos; }
            set { dependonos = value; }
        }

        /// <summary>
        /// All eleven parameters are strings taken by position, so swapping two arguments still
        /// compiles and silently stores values in the wrong fields; keep call sites in this exact
        /// order.
        /// </summary>
        public LicensingProductDetails(string _name,
                                                string _mainproductguid,
                                                string _componetproductguid,
                                                string _productversion,
                                                string _osbit,
                                                string _productLocation,
                                                string _producttargetfileminversion,
                                                string _producttargetfilemaxversion,
                                                string _specialfolder,
                                                string _checkforoddrive,
                                                string _dependonos)
        {
            name = _name;
            mainproductguid = _mainproductguid;
            componetproductguid = _componetproductguid;
            productversion = _productversion;
            osbit = _osbit;
            productLocation = _productLocation;
            producttargetfileminversion = _producttargetfileminversion;
            producttargetfilemaxversion = _producttargetfilemaxversion;
            specialfolder = _specialfolder;
            checkforoddrive = _checkforoddrive;
            dependonos = _dependonos;
        }
    }
}
