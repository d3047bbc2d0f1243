namespace IxtaVan.NextGen
{
    using System.Collections;

    /// <summary>
    /// ReadyToUpgradeForm for sequences whose setup.xml option installprereqswithproducts is true.
    /// </summary>
    public class ReadyToUpgradeWithPrerequisitesForm : ReadyToUpgradeForm
    {
        public ReadyToUpgradeWithPrerequisitesForm(Hashtable _state)
            : base(_state)
        {
        }
    }
}
