/*
 * Declares the shared install vocabulary: the operation to run, its outcome, Windows Installer
 * return codes, and a delegate for passing one status message.
 */
using QUAVIRA.MSI.Interop;

namespace IxtaVan
{
    public enum MsiCommandIndex
    {
        /// <summary>
        /// Later members count up from here, so Uninstall is 1 and UninstallMatchingComp is 6;
        /// inserting a member renumbers all that follow.
        /// </summary>
        Install = 0,
        Uninstall,
        Update,
        Repair,
        All,
        UninstallPartial,
        UninstallMatchingComp
    }
    /// <summary>
    /// Failed is 0, so a default InstallResult reads as Failed.
    /// </summary>
    public enum InstallResult { Failed = 0, Succeeded, Canceled, NoAction, InProgress, Invalid };
    /// <summary>
    /// Error codes for MSI Return 
    /// </summary>
    internal enum msiReturn
    {
        ERROR_SUCCESS = 0,
        ERROR_MORE_DATA = 234,
        ERROR_INVALID_PARAMETER = 87,
        ERROR_INSTALL_USEREXIT = 1602,
        ERROR_INSTALL_FAILURE = 1603,
        ERROR_INSTALL_SUSPEND = 1604,
        ERROR_INVALID_HANDLE_STATE = 1609,
        ERROR_INVALID_DATA = 1626,
        ERROR_INSTALL_ALREADY_RUNNING = 1618,
        ERROR_INSTALL_PACKAGE_OPEN_FAILED = 1619,
        ERROR_FUNCTION_NOT_CALLED = 1626,
        ERROR_CREATE_FAILED = 1631
    };

    


    public delegate void DelegateMinGuiText(string msg);
   
}
