namespace IxtaVan.NextGen
{
    using System.Collections;

    /// <summary>
    /// ReadyToInstallForm for sequences whose setup.xml option installprereqswithproducts is true.
    /// </summary>
    public class ReadyToInstallWithPrerequisitesForm : ReadyToInstallForm
    {
        public ReadyToInstallWithPrerequisitesForm(Hashtable _state)
            : base(_state)
        {
        }
    }
}
