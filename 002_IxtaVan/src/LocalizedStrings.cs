/*
 * Looks up user-facing text by key from the FormLoaderStringMessages resources embedded in this
 * assembly, and builds product-specific form titles from it. The public string constants are the
 * resource key names, each equal to its own identifier, so callers pass a constant to
 * GetLocalizedTextFor rather than a literal. The two Create methods must be called before their
 * matching title properties, which otherwise return null. A key with no resource text makes the
 * lookup throw instead of returning null.
 */
namespace IxtaVan
{
    using System;
    using System.Reflection;
    using System.Resources;
    using IxtaVan.Properties;

    public class LocalizedStrings
    {
        /// <summary>
        /// Built once in the constructor and shared by every lookup; being public, it also lets
        /// callers read resources directly, which skips the missing-key check in
        /// GetLocalizedTextFor.
        /// </summary>
        public ResourceManager rm;

        /// <summary>
        /// Each value must match a resource name exactly; changing a value without renaming the
        /// resource makes GetLocalizedTextFor throw for that key.
        /// </summary>
        public const string ProgInit = "ProgInit";
        public const string RunCasPol = "RunCasPol";
        public const string SecErr = "SecErr";
        public const string AdminReq = "AdminReq";
        public const string SetupErr = "SetupErr";
        public const string AlreadyInst = "AlreadyInst";
        public const string ToUpgrade = "ToUpgrade";
        public const string NoUpgradeMsg = "NoUpgradeMsg";
        public const string ToUpgradeorReplaceDescription = "ToUpgradeorReplaceDescription";
        public const string SetupInit = "SetupInit";
        public const string Installation = "Installation";
        public const string FailInst = "FailInst";
        public const string IsMet = "IsMet";
        public const string IsNotMet = "IsNotMet";
        public const string Incompatible = "Incompatible";
        public const string IsExceeded = "IsExceeded";
        public const string InstDepComps = "InstDepComps";
        public const string NoPrereqFile = "NoPrereqFile";
        public const string FollPrereqInst = "FollPrereqInst";
        public const string FollPrereqExceeds = "FollPrereqExceeds";
        public const string FollPrereqForFeatures = "FollPrereqForFeatures";
        public const string FollPrereqFeaturesExceed = "FollPrereqFeaturesExceed";
        public const string ClickOK = "ClickOK";
        public const string PrereqName = "PrereqName";
        public const string PrereqStatus = "PrereqStatus";
        public const string PrereqComment = "PrereqComment";
        public const string PrereqDetail = "PrereqDetail";
        public const string PrereqAddl = "PrereqAddl";
        public const string TextError = "TextError";
        public const string ProductNameInstall = "ProductNameInstall";
        public const string CTAProcessName = "CTAProcessName";
        public const string CTADesc = "CTADesc";
        public const string CTAId = "CTAId";
        public const string DestFolder = "DestFolder";
        public const string InstallingProd = "InstallingProd";
        public const string BrowseForFile = "BrowseForFile";
        public const string BMIncorrectFile = "BMIncorrectFile";
        public const string BMDoesntMatch = "BMDoesntMatch";
        public const string PasswordPolicy = "PasswordPolicy";
        public const string FailedGettingPasswordPolicy = "FailedGettingPasswordPolicy";
        public const string FeatsRemovedByUpgrade = "FeatsRemovedByUpgrade";
        public const string RebootIfRequired = "RebootIfRequired";
        public const string WaitForAdminUserForm = "WaitForAdminUserForm";
        public const string CancelPrerequisites = "CancelPrerequisites";
        public const string UnableToLoad = "UnableToLoad";
        public const string Exceededwarning = "Exceededwarning";
        public const string MaxVersion = "MaxVersion";
        public const string InvalidCDPath = "InvalidCDPath";
        public const string InstallError = "InstallError";
        public const string HigherVersionInstallError = "HigherVersionInstallError";
        public const string SetupXmlError = "SetupXmlError";
        public const string Setup = "Setup";
        public const string NotCoreSoftwareProduct = "NotCoreSoftwareProduct";
        public const string SIFramework = "SIFramework";
        public const string Installing = "Installing";
        public const string ReadyToInstallErrorBothFormPresent = "ReadyToInstallErrorBothFormPresent";
        public const string ReadyToInstallPreReqError = "ReadyToInstallPreReqError";
        public const string ReadyToInstallPreReqErrorNotRequired = "ReadyToInstallPreReqErrorNotRequired";
        public const string ReadyToInstallError = "ReadyToInstallError";
        public const string ReadyToUpgradePreReqErrorNotRequired = "ReadyToUpgradePreReqErrorNotRequired";
        public const string ReadyToUpgradePreReqError = "ReadyToUpgradePreReqError";
        public const string ReadyToUpgradeError = "ReadyToUpgradeError";
        public const string ReadyToUpgradeErrorBothFormPresent = "ReadyToUpgradeErrorBothFormPresent";
        public const string UpgradeError = "UpgradeError";
        public const string NegativeSQLServer = "NegativeSQLServer";
        public const string ExceededSQLServer = "ExceededSQLServer";
        public const string NoSQLServerFound = "NoSQLServerFound";
        public const string CancelPrerequisitesInReadyToInstall = "CancelPrerequisitesInReadyToInstall";
        public const string NoSqlServerFoundHavingYesNoButton = "NoSqlServerFoundHavingYesNoButton";
        public const string ProductNameInstallUninstall = "ProductNameInstallUninstall";

        // Optional SQLServer use
        public const string NegativeSQLServerOptional = "NegativeSQLServerOptional";
        public const string NoSQLServerFoundOptional = "NoSQLServerFoundOptional";
        public const string NoSqlServerFoundHavingYesNoButtonOptional = "NoSqlServerFoundHavingYesNoButtonOptional";
        public const string ExceededSQLServerOptional = "ExceededSQLServerOptional";
        public const string ExceededSQLServerNewOptional = "ExceededSQLServerNewOptional";

        public const string ExitContinueSqlServerFoundHavingExitContinueButton = "ExitContinueSqlServerFoundHavingExitContinueButton";

        // mingui
        public const string MinGuiWait = "MinGuiWait";

        /// <summary>
        /// Cached result of CreateLocalizedProductInstallString; stays null until that method runs
        /// and is overwritten on each call.
        /// </summary>
        private string FormHeadingText;
        /// <summary>
        /// Same as FormHeadingText, but filled by CreateLocalizedProductInstallUninstallString from
        /// the ProductNameInstallUninstall text.
        /// </summary>
        private string FormHeadingTextInstallUninstall;

        // reinstall error
        public const string ReinstallModePropertyError = "ReinstallModePropertyError";

        /// <summary>
        /// Builds no title text; both Create methods still have to run before their title
        /// properties return anything but null.
        /// </summary>
        public LocalizedStrings()
        {
            // The base name must match the embedded resource's full name, namespace included;
            // ResourceManager loads resource sets lazily, so a wrong name surfaces as
            // MissingManifestResourceException on the first lookup, not here.
            rm = new ResourceManager("IxtaVan.FormLoaderStringMessages", Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Returns the text for keyname in the current UI culture, falling back through parent
        /// cultures to the neutral resources as ResourceManager does.
        /// </summary>
        public string GetLocalizedTextFor(string keyname)
        {
            string s = rm.GetString(keyname);
            // GetString gives null when no culture in the fallback chain has the key; raising an
            // ApplicationException that names the key makes a missing resource fail here instead
            // of as a null later in string.Format or on a form.
            if (s == null)
                throw new ApplicationException("No localized text string for item " + keyname);
            return s;
        }

        /// <summary>
        /// Substitutes ProdName into the ProductNameInstall text and caches the result for
        /// LocalizedFormTitle; for example, a text "{0} Setup" with ProdName "Alpha" gives "Alpha
        /// Setup", while a text using {1} or higher makes string.Format throw FormatException.
        /// </summary>
        public void CreateLocalizedProductInstallString(string ProdName)
        {
            string str = string.Format(this.GetLocalizedTextFor(ProductNameInstall), ProdName);
            // If the lookup or the formatting throws, this assignment is skipped and the previous
            // title stays in place.
            FormHeadingText = str;
        }

        /// <summary>
        /// Returns null until CreateLocalizedProductInstallString has run at least once.
        /// </summary>
        public string LocalizedFormTitle
        {
            get
            {
                return FormHeadingText;
            }
        }

        /// <summary>
        /// Works like CreateLocalizedProductInstallString but reads the ProductNameInstallUninstall
        /// text and fills the separate title behind LocalizedFormTitleInstallUninstall, so both
        /// titles can exist for the same product.
        /// </summary>
        public void CreateLocalizedProductInstallUninstallString(string ProdName)
        {
            string str = string.Format(this.GetLocalizedTextFor(ProductNameInstallUninstall), ProdName);
            FormHeadingTextInstallUninstall = str;
        }

        public string LocalizedFormTitleInstallUninstall
        {
            get
            {
                return FormHeadingTextInstallUninstall;
            }
        }

        /// <summary>
        /// Test function
        /// </summary>
        public void TestMessages()
        {
            // Each call throws ApplicationException at the first listed key that has no resource
            // text, so finishing without an exception shows that every key listed here resolves in
            // the current UI culture; the returned strings are discarded.
            GetLocalizedTextFor(ProgInit);
            GetLocalizedTextFor(RunCasPol);
            GetLocalizedTextFor(SecErr);
            GetLocalizedTextFor(AdminReq);
            GetLocalizedTextFor(SetupErr);
            GetLocalizedTextFor(AlreadyInst);
            GetLocalizedTextFor(ToUpgrade);
            GetLocalizedTextFor(SetupInit);
            GetLocalizedTextFor(Installation);
            GetLocalizedTextFor(FailInst);
            GetLocalizedTextFor(IsMet);
            GetLocalizedTextFor(IsNotMet);
            GetLocalizedTextFor(InstDepComps);
            GetLocalizedTextFor(NoPrereqFile);
            GetLocalizedTextFor(FollPrereqInst);
            GetLocalizedTextFor(FollPrereqForFeatures);
            GetLocalizedTextFor(PrereqName);
            GetLocalizedTextFor(PrereqStatus);
            GetLocalizedTextFor(PrereqComment);
            GetLocalizedTextFor(PrereqDetail);
            GetLocalizedTextFor(PrereqAddl);
            GetLocalizedTextFor(TextError);
            GetLocalizedTextFor(CTADesc);
            GetLocalizedTextFor(CTAProcessName);
            GetLocalizedTextFor(CTAId);
            GetLocalizedTextFor(WaitForAdminUserForm);
            GetLocalizedTextFor(CancelPrerequisites);
            GetLocalizedTextFor(Installing);
            GetLocalizedTextFor(NotCoreSoftwareProduct);
            GetLocalizedTextFor(SIFramework);
            GetLocalizedTextFor(ReadyToInstallErrorBothFormPresent);
            GetLocalizedTextFor(ReadyToInstallPreReqError);
            GetLocalizedTextFor(ReadyToInstallPreReqErrorNotRequired);
            GetLocalizedTextFor(ReadyToInstallError);
            GetLocalizedTextFor(CancelPrerequisitesInReadyToInstall);
            GetLocalizedTextFor(ReadyToUpgradePreReqError);
            GetLocalizedTextFor(ReadyToUpgradePreReqErrorNotRequired);
            GetLocalizedTextFor(ReadyToUpgradeError);
            GetLocalizedTextFor(ReadyToUpgradeErrorBothFormPresent);
            GetLocalizedTextFor(NoSqlServerFoundHavingYesNoButton);
            GetLocalizedTextFor(ExitContinueSqlServerFoundHavingExitContinueButton);

            // optional use of SQL Server
            GetLocalizedTextFor(NegativeSQLServerOptional);
            GetLocalizedTextFor(NoSQLServerFoundOptional);
            GetLocalizedTextFor(NoSqlServerFoundHavingYesNoButtonOptional);
            GetLocalizedTextFor(ExceededSQLServerOptional);
            GetLocalizedTextFor(ExceededSQLServerNewOptional);
            GetLocalizedTextFor(MinGuiWait);
            GetLocalizedTextFor(ReinstallModePropertyError);
        }
    }
}
