/*
 * Pairs a binary name with a main product GUID string, both set at construction and freely
 * replaced through properties with no checks.
 */
namespace IxtaVan.Core_BL
{
    public class FilesToCopyForICProduct
    {
        private string binaryname;
        private string mainproductguid;

        public string BinaryName
        {
            get { return binaryname; }
            set { binaryname = value; }
        }

        public string MainProductGuid
        {
            get { return mainproductguid; }
            set { mainproductguid = value; }
        }

        public FilesToCopyForICProduct(
                                        string _name,
                                        string _mainproductguid
                                      )
        {
            // The first constructor argument, _name, becomes BinaryName.
            binaryname = _name;
            mainproductguid = _mainproductguid;
        }
    }
}
