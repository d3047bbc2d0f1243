/*
 * Stores four strings for a product: a name, an old main product id, an old owner GUID and a
 * version. The constructor fills all four, and each property reads or replaces one of them without
 * checks.
 */
namespace IxtaVan.Core_BL
{
    public class UnUpgradeProductDetails
    {
        private string name;
        /// <summary>
        /// Backs OldMainProductId, despite the field name.
        /// </summary>
        private string oldmainproductdetails;
        /// <summary>
        /// Backs OldOwnerGuid; the second and third constructor arguments map to OldMainProductId
        /// and OldOwnerGuid in that order, and both are plain strings, so swapping them still
        /// compiles.
        /// </summary>
        private string oldproductdetails;
        private string productversion;
        

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string OldMainProductId
        {
            get { return oldmainproductdetails; }
            set { oldmainproductdetails = value; }
        }

        public string OldOwnerGuid
        {
            get { return oldproductdetails; }
            set { oldproductdetails = value; }
        }

        public string ProductVersion
        {
            get { return productversion; }
            set { productversion = value; }
        }

        public UnUpgradeProductDetails(
                                        string _name,
                                        string _oldmainproductdetails,
                                        string _oldproductdetails,
                                        string _productversion
                                        )
        {
            name = _name;
            oldmainproductdetails = _oldmainproductdetails;
            oldproductdetails = _oldproductdetails;
            productversion = _productversion;
        }
    }
}
