/*
 * A plain record of five strings about a product: its name, the old main product id, the old owner
 * GUID, a version and the product GUID. All five are set by the constructor and can be replaced
 * through the setters.
 */
namespace IxtaVan.Models
{
    public class MakeProductsAsIndependentDetails
    {
         #region datamembers

         string name;
         string oldmainproductdetails;
         string oldproductdetails;
         string productversion;
         string productguid;
         #endregion

         /// <summary>
         /// Name
         /// </summary>
        public string Name
        {
            get { return this.name; }
            set { name = value; }
        }

        /// <summary>
        /// OldMainProdcutDetails
        /// </summary>
        public string OldMainProductId
        {
            get { return this.oldmainproductdetails; }
            set { oldmainproductdetails = value; }
        }

        /// <summary>
        /// Backed by the field oldproductdetails, which is the constructor's third argument.
        /// </summary>
        public string OldOwnerGuid
        {
            get { return this.oldproductdetails; }
            set { oldproductdetails = value; }
        }
        /// <summary>
        /// ProductGuid
        /// </summary>
        public string ProductGuid
        {
            get { return this.productguid; }
            set { productguid = value; }
        }
        /// <summary>
        /// ProductVersion
        /// </summary>
        public string ProductVersion
        {
            get { return this.productversion; }
            set { productversion = value; }
        }

        /// <summary>
        /// The argument order is name, old main product id, old owner GUID, version, GUID; version
        /// comes before GUID, unlike the property order, so positional calls must follow this list.
        /// </summary>
        public MakeProductsAsIndependentDetails(string _name, string _oldmainproductdetails, string _oldproductdetails, string _productversion, string _productguid)
        {
            this.name = _name;
            this.oldmainproductdetails = _oldmainproductdetails;
            this.oldproductdetails = _oldproductdetails;
            this.productversion = _productversion;
            this.productguid = _productguid;

        }
    }
}
