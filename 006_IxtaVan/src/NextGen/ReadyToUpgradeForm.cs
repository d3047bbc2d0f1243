namespace IxtaVan.NextGen
{
    using System.Collections;
    using NGResources = IxtaVan.NextGen.Properties.Resources;

    /// <summary>
    /// Last screen before the upgrade starts. FormExecution requires it, or
    /// ReadyToUpgradeWithPrerequisitesForm, in an upgrade sequence.
    /// </summary>
    public class ReadyToUpgradeForm : ReadyToInstallForm
    {
        public ReadyToUpgradeForm(Hashtable _state)
            : base(_state, NGResources.IDS_RTUF_Title, NGResources.IDS_RTUF_InstructionText, NGResources.IDS_RTUF_InstructionDetails,
                NGResources.IDS_RTUF_Back, NGResources.IDS_RTUF_Upgrade, NGResources.IDS_RTUF_Cancel)
        {
        }
    }
}
