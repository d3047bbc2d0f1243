/*
 * Wraps a ResourceManager bound to one named resource set in the executing assembly, and exposes
 * the resource keys as string constants. GetLocalizedTextFor is the single lookup path, and it
 * turns a missing key into an exception rather than returning null.
 * CreateLocalizedProductInstallString formats the product-install template with a product name and
 * caches the result, which LocalizedFormTitle then returns, so that method must run before the
 * title is read. TestMessages looks up a fixed set of keys so that a missing resource fails early,
 * not when the message is first shown.
 */
using System;
using System.Reflection;
using System.Resources;

namespace IxtaVan
{
  /// <summary>
  /// Provides access to all the localized strings in the module.
  /// </summary>
  public class LocalizedStrings
  {
      /// <summary>
      /// Cached window heading; stays null until CreateLocalizedProductInstallString runs, so
      /// LocalizedFormTitle returns null before that call.
      /// </summary>
      private string FormHeadingText;
    /// <summary>
    /// Create a resource manager in the constructor.
    /// </summary>
    public LocalizedStrings()
    {
        // The lookup uses the resource set with this base name embedded in the assembly that
        // contains this class; GetString later resolves it for the current UI culture, falling
        // back to the neutral resources.
        rm = new ResourceManager("NGFormLoader.FormLoaderStringMessages", Assembly.GetExecutingAssembly());

    }
    /// <summary>
    /// Keys for the resource table.
    /// </summary>
    
    public const string ProgInit = "ProgInit";
    /// <summary>
    /// As with ProgInit, every key's value equals its own name, so a constant can be passed
    /// straight to GetLocalizedTextFor as the resource name.
    /// </summary>
    public const string RunCasPol = "RunCasPol";
    public const string SecErr = "SecErr";
    public const string AdminReq = "AdminReq";
    public const string SetupErr = "SetupErr";
    public const string AlreadyInst = "AlreadyInst";
    public const string ToUpgrade = "ToUpgrade";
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
    public const string UpgradeError = "UpgradeError";
    public const string NegativeSQLServer = "NegativeSQLServer";
    public const string ExceededSQLServer = "ExceededSQLServer";
    public const string NoSQLServerFound = "NoSQLServerFound";
    
    /// <summary>
    /// Public, and assigned only by the constructor; GetLocalizedTextFor reads every string through
    /// it.
    /// </summary>
    public ResourceManager rm;

    /// <summary>
    /// Get the localized text for this keyname
    /// </summary>
    public string GetLocalizedTextFor(string keyname)
    {

      // GetString returns null when the key exists in neither the current culture nor its
      // fallbacks; a null keyname throws ArgumentNullException instead.
      String val = rm.GetString(keyname);

      //
      // The message key was not found in the resource table.
      //
      if (val == null)
      {
        // Because of this throw, callers never receive null, and an absent key stops the caller at
        // the first lookup.
        throw new ApplicationException("No localized text string for item " + keyname);
      }

      return val;

    }

    public void CreateLocalizedProductInstallString(String ProdName)
    {
        
        // The resource text is used as a composite format string with {0} as the product slot; if
        // it were "Installing {0}" and ProdName "Suite", the heading becomes "Installing Suite". A
        // placeholder such as {1} makes String.Format throw FormatException.
        String y = GetLocalizedTextFor(ProductNameInstall);

        String x = String.Format(y, ProdName);
        FormHeadingText = x;
     }

    public String LocalizedFormTitle
    {
        get
        {
            return FormHeadingText;
        }
    }

    /// <summary>
    /// Return values are discarded: the method only checks that each listed key exists, throwing on
    /// the first missing one. It checks a subset of the constants; keys such as Incompatible,
    /// IsExceeded and MaxVersion are not looked up.
    /// </summary>
    public void TestMessages()
    {

        GetLocalizedTextFor(ProgInit);
        GetLocalizedTextFor(RunCasPol);
        GetLocalizedTextFor(SecErr);
        GetLocalizedTextFor(AdminReq);
        GetLocalizedTextFor(SetupErr);
        GetLocalizedTextFor(AlreadyInst);
        GetLocalizedTextFor(ToUpgrade);
        //
        // The combination of ToUpgrade and ToUpgradeOrReplaceDescription
        // make up a single message and thus ToUpgradeOrReplaceDescription
        // is NOT tested.
        //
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
    }

  }
}
