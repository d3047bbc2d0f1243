/*
 * Holds the installer's behaviour switches, which arrive as text, and exposes them as typed
 * read-only properties. Each Set method turns one string into a field, mostly by an exact,
 * case-sensitive match against "true", so null, empty, "True" or "1" all give false. A few fields
 * start true or at a default and change only on an exact "false" or a positive number. Options is
 * a bit set kept in TheOptions: SetStringOption and SetOption fill it, and Contains queries it.
 * Setters can be called in any order and repeated; the last call for a field wins, and most of
 * them write a trace line.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace IxtaVan
{
    [DataContract]
    public class CInstallOptions
    {
        /// <summary>
        /// Each named value is a distinct single bit, so values can be OR-ed together and
        /// TheOptions can hold any combination of them.
        /// </summary>
        [Flags]
        public enum Options : int
        {
            RemoveFilesAtUninstall = 0x01,
            InstallGuideButton = 0x02,
            InstallGuideName = 0x04,
            SingleMsiTransaction = 0x08,
            ArpIcon = 0x10,
            InstallMsiHiddenFeatures = 0x20,
            BrowseButton = 0x40,
            Readytoinstallprereqandprod = 0x80,
            Supportlocalization = 0x100,
            All = 0x01
        }

        /// <summary>
        /// Combination of Options bits set so far; it starts at 0, so Contains is false for every
        /// non-zero query until some bit is set.
        /// </summary>
        Options TheOptions;
        string NameOfInstallGuide;
        string ArpIconProgramName;
        string BrowseButtonState;
        bool ReadytoinstallPrereqAndProd;
        bool Supportlocalization;
        bool InstallUpgrade;
        bool dontshowupgradedlg;
        bool dontshowhiddenproductsinupgradedlg;
        /// <summary>
        /// Starts at StateConstants.CUSTOM_MAXPATH, and SetIntCustomPathLenghtOption falls back to
        /// it on non-positive or unparseable input, so the only values it takes are that constant
        /// or a positive number.
        /// </summary>
        int custompathlength = StateConstants.CUSTOM_MAXPATH;
        bool showfileinusedlg;
        /// <summary>
        /// One of two booleans that start true (featureCyclic is the other); their setters keep
        /// true unless the input is exactly "false".
        /// </summary>
        bool viewreadmebutton = true;
        bool featureformnextbutton;
        bool hidefeatureforminstalllocation;
        bool hideqpverifyforminstalllocation;
        bool customqpmutualexclusive;
        bool checkprereqforinstallingfeatures;
        bool dochangeevenpathexists;
        bool dontshowmodifyupgddlg;
        bool featureCyclic = true;
        bool enablecybersecurity;
        bool createregistryoption;
        bool enablemodifyradiobutton;
        bool hidefileinusedlg;
        /// <summary>
        /// 0 until set, and written as 0 again when SetHideFileInUseDlgTimeOption gets empty or
        /// unparseable text; negative numbers are kept as given.
        /// </summary>
        int hidefileinusedlgtime;
        bool enablenextbuttonforhiddenfeatures;
        bool optionalfeatureUpgrade;
        bool optionalRemoveMSIWhenHigherVersionInstalled;
        bool showmsgindcompmixedmode;
        bool donotUpgradeProduct;
        bool stopDisplayReInstallModeDialog;
        bool licenseMode;
        bool displayProductTitle;

        public CInstallOptions() { }

        /// <summary>
        /// The three string getters return null until SetStringOption is called with the matching
        /// single option.
        /// </summary>
        public string GuideName { get { return NameOfInstallGuide; } }
        public string ArpIconProgram { get { return ArpIconProgramName; } }
        public string BrowseButtonEnabled { get { return BrowseButtonState; } }
        public bool ReadyToInstallPrereqandProd { get { return ReadytoinstallPrereqAndProd; } }
        public bool SupportLocalization { get { return Supportlocalization; } }
        public bool CheckInstallUpgrade { get { return InstallUpgrade; } }
        public bool DontShowUpgradeDlg { get { return dontshowupgradedlg; } }
        public bool DontShowHiddenProductsInUpgradeDlg { get { return dontshowhiddenproductsinupgradedlg; } }
        public int CustomPathLength { get { return custompathlength; } }
        public bool ShowFileinUseDlg { get { return showfileinusedlg; } }
        public bool HideFileinUseDlgWithTime { get { return hidefileinusedlg; } }
        public int HideFileinUseDlgTime { get { return hidefileinusedlgtime; } }
        public bool ShowViewReadMeButton { get { return viewreadmebutton; } }
        public bool FeatureFormNextbutton { get { return featureformnextbutton; } }
        public bool HideFeatureFormInstallLocation { get { return hidefeatureforminstalllocation; } }
        public bool HideQPVerifyFormInstallLocation { get { return hideqpverifyforminstalllocation; } }
        public bool CustomRoleMutualExclusive { get { return customqpmutualexclusive; } }
        public bool CheckPrereqForInstallingFeatures { get { return checkprereqforinstallingfeatures; } }
        public bool DoChangeEvenPathExists { get { return dochangeevenpathexists; } }
        public bool FeatureCyclic { get { return featureCyclic; } }
        public bool DontShowModifyUpgdDlg { get { return dontshowmodifyupgddlg; } }
        public bool DisplayProductTitle { get { return displayProductTitle; } }
        public bool EnableCyberSecurity { get { return enablecybersecurity; } }
        public bool CreateRegistryOption { get { return createregistryoption; } }
        public bool EnableModifyRadioButton { get { return enablemodifyradiobutton; } }
        public bool EnableNextbuttonforHiddenfeatures { get { return enablenextbuttonforhiddenfeatures; } }
        public bool optionalFeatureUpgrade { get { return optionalfeatureUpgrade; } }
        public bool RemoveMSIWhenHigherVersionInstalled { get { return optionalRemoveMSIWhenHigherVersionInstalled; } }
        public bool ShowMsgIndCompMixedMode { get { return showmsgindcompmixedmode; } }
        public bool DoNotUpgradeProduct { get { return donotUpgradeProduct; } }
        public bool StopDisplayReInstallModeDialog { get { return stopDisplayReInstallModeDialog; } }
        public bool LicenseMode { get { return licenseMode; } }

        /// <summary>
        /// ORs optionName into TheOptions before the switch, so the bit is set even for options
        /// with no stored value, such as RemoveFilesAtUninstall, and even when the text parses to
        /// false. Only the five listed single flags store a value; a combined flag such as
        /// InstallGuideName | ArpIcon matches no case and only sets both bits.
        /// </summary>
        public void SetStringOption(Options optionName, string optionValue)
        {
            this.TheOptions |= optionName;

            switch (optionName)
            {
                case Options.InstallGuideName:
                    NameOfInstallGuide = optionValue;
                    break;
                case Options.ArpIcon:
                    ArpIconProgramName = optionValue;
                    break;
                case Options.BrowseButton:
                    BrowseButtonState = optionValue;
                    break;
                // The boolean cases here use different truth words: this one needs exactly "true",
                // so "yes" gives false.
                case Options.Readytoinstallprereqandprod:
                    bool value3 = false;
                    if (optionValue == "true")
                        value3 = true;
                    ReadytoinstallPrereqAndProd = value3;
                    break;
                // Only the exact string "yes" turns localization on; "true" or "Yes" leave it
                // false.
                case Options.Supportlocalization:
                    bool value4 = false;
                    if (optionValue == "yes")
                        value4 = true;
                    Supportlocalization = value4;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Uses the exact "true" match; any other text, null included, stores false rather than
        /// keeping the previous value.
        /// </summary>
        public void SetStringInstallUpgradeOption(string optionValue)
        {
            bool value = false;
            if (optionValue == "true")
                value = true;
            Trace.WriteLine("Inside  SetStringInstallUpgradeOption where InstallUpgrade value is " + value.ToString(), TraceEventType.Information.ToString());
            InstallUpgrade = value;
        }

        public void SetStringDontShowUpgradeDlgOption(string optionValue)
        {
            bool value2 = false;

            if (optionValue == "true")
                value2 = true;
            Trace.WriteLine("Inside  SetStringDontShowUpgradeDlgOption where dontshowupgradedlg value is " + dontshowupgradedlg.ToString(), TraceEventType.Information.ToString());
            dontshowupgradedlg = value2;
        }

        public void SetStringDontShowHiddenProductsInUpgradeDlgOption(string optionValue)
        {
            bool value2 = false;

            if (optionValue == "true")
                value2 = true;
            Trace.WriteLine("Inside  SetStringDontShowHiddenProductsInUpgradeDlgOption where dontshowhiddenproductsinupgradedlg value is " + value2.ToString(), TraceEventType.Information.ToString());
            dontshowhiddenproductsinupgradedlg = value2;
        }

        /// <summary>
        /// int.TryParse leaves value at 0 on failure, so "abc", "" or null take the same branch as
        /// "0" or "-5" and the field gets StateConstants.CUSTOM_MAXPATH; "300" is stored as 300.
        /// </summary>
        public void SetIntCustomPathLenghtOption(string optionValue)
        {
            int value = 0;
            int.TryParse(optionValue, out value);
            Trace.WriteLine("Inside  SetIntCustomPathLenghtOption where custompathlenght value provided in xml file is " + value.ToString(), TraceEventType.Information.ToString());
            if (value <= 0)
            {
                value = StateConstants.CUSTOM_MAXPATH;
                Trace.WriteLine("custompathlenght value is less than or equal to zero so setting it to default value to " + value.ToString(), TraceEventType.Information.ToString());
            }
            else
            {
                Trace.WriteLine("Inside  SetIntCustomPathLenghtOption where custompathlenght value is set to " + value.ToString(), TraceEventType.Information.ToString());
            }
            this.custompathlength = value;
        }

        /// <summary>
        /// Backs ShowFileinUseDlg; exact "true" only, and every call overwrites the field.
        /// </summary>
        public void SetFileInUseDlgOption(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside  SetFileInUseDlgOption where showfileinusedlg value is " + value.ToString(), TraceEventType.Information.ToString());
            showfileinusedlg = value;
        }

        /// <summary>
        /// Stores only the on/off switch read through HideFileinUseDlgWithTime; the delay comes
        /// separately from SetHideFileInUseDlgTimeOption, and the two can be set in either order.
        /// </summary>
        public void SetHideFileInUseDlgWithTimeOption(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside  HideFileInUseDlgWithTimeOption where hidefileinusedlg value is " + value.ToString(), TraceEventType.Information.ToString());
            hidefileinusedlg = value;
        }

        /// <summary>
        /// Null or empty text skips parsing and stores 0.
        /// </summary>
        public void SetHideFileInUseDlgTimeOption(string optionValue)
        {
            int timeInSeconds = 0;
            if (!string.IsNullOrEmpty(optionValue))
            {
                try
                {
                    // Convert.ToInt32 throws on text such as "abc" or on a number outside the int
                    // range; the catch traces a warning and timeInSeconds stays 0, so the field is
                    // overwritten with 0 rather than keeping an earlier value.
                    timeInSeconds = Convert.ToInt32(optionValue);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Exception Caught: " + e.Message, TraceEventType.Warning.ToString());
                }
            }

            Trace.WriteLine("Inside  SetHideFileInUseDlgTimeOption where showfileinusedlg value is " + timeInSeconds.ToString(), TraceEventType.Information.ToString());
            hidefileinusedlgtime = timeInSeconds;
        }

        /// <summary>
        /// Reversed default: anything other than exactly "false", including null or "False", keeps
        /// the button shown.
        /// </summary>
        public void SetViewReadMeButtonOption(string optionValue)
        {
            bool value = true;

            if (optionValue == "false")
                value = false;

            Trace.WriteLine("Inside  SetViewReadMeButtonOption where viewreadmebutton value is " + value.ToString(), TraceEventType.Information.ToString());
            viewreadmebutton = value;
        }

        /// <summary>
        /// This setter and the next five (feature-form location, QP-verify location, mutual
        /// exclusion, prerequisite check, change even if the path exists) all use the exact "true"
        /// rule and overwrite their field on every call; each field is read through one of the
        /// getters above.
        /// </summary>
        public void SetFeatureFromNextButtonOption(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside SetFeatureFromNextButtonOption where FeatureFromNextButton value is " + value.ToString(), TraceEventType.Information.ToString());
            featureformnextbutton = value;
        }

        public void SetFeatureFromInstallLocationOption(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside SetFeatureFromInstallLocationOption where FeatureFromInstallLocation value is " + value.ToString(), TraceEventType.Information.ToString());
            hidefeatureforminstalllocation = value;
        }

        public void SetQPVerifyFromInstallLocationOption(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside SetFeatureFromInstallLocationOption where FeatureFromInstallLocation value is " + value.ToString(), TraceEventType.Information.ToString());
            hideqpverifyforminstalllocation = value;
        }

        public void SetCustomQPMutualExclusive(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside SetCustomQPMutualExclusive where customQPMutuallyexclusive value is " + value.ToString(), TraceEventType.Information.ToString());
            customqpmutualexclusive = value;
        }

        public void SetCheckPrereqForInstallingFeatures(string optionValue)
        {
            bool value = false;
            
            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside SetCheckPrereqForInstallingFeatures where checkPrereqforInstallingFeatures value is " + value.ToString(), TraceEventType.Information.ToString());
            checkprereqforinstallingfeatures = value;
        }

        public void SetDoChangesEvenPathExists(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside SetDoChangesEvenPathExists where doChangeEvenpathexists value is " + value.ToString(), TraceEventType.Information.ToString());
            dochangeevenpathexists = value;
        }

        /// <summary>
        /// Like SetViewReadMeButtonOption, only the exact string "false" turns this off; since the
        /// field also starts true, never calling this leaves it on.
        /// </summary>
        public void SetFeatureCyclic(string optionValue)
        {
            bool value = true;
            
            if (optionValue == "false")
                value = false;

            Trace.WriteLine("Inside SetFeatureCyclic where featurecyclic value is " + value.ToString(), TraceEventType.Information.ToString());
            featureCyclic = value;
        }

        public void SetModifyUpgradeDlgOff(string optionValue)
        {
            // The same exact "true" match as the other setters, written as one comparison.
            bool value2 = (optionValue == "true");

            Trace.WriteLine("Inside SetModifyUpgradeDlgOff where dlg  value is " + value2.ToString(), TraceEventType.Information.ToString());
            dontshowmodifyupgddlg = value2;
        }

        /// <summary>
        /// Sets or clears bits without storing any string value, so it can clear a bit set by
        /// SetStringOption while the stored string stays. A combined name changes every bit in it:
        /// clearing ArpIcon | BrowseButton (0x50) from 0x52 leaves 0x02.
        /// </summary>
        public void SetOption(Options name, bool value)
        {
            if (value == true)
            {
                this.TheOptions |= name;
            }
            else
            {
                this.TheOptions &= ~name;
            }
        }

        /// <summary>
        /// Traces the raw optionValue rather than the parsed result; the field still becomes true
        /// only for exactly "true".
        /// </summary>
        public void SetEnableCyberSecurity(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside SetEnableCyberSecurity where optionValue  value is " + optionValue, TraceEventType.Information.ToString());
            enablecybersecurity = value;
        }

        /// <summary>
        /// Backs EnableModifyRadioButton with the exact "true" rule; the raw text is what gets
        /// traced.
        /// </summary>
        public void SetEnableModifyRadioButton(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside SetEnableModifyRadioButton where optionValue  value is " + optionValue, TraceEventType.Information.ToString());
            enablemodifyradiobutton = value;
        }

        /// <summary>
        /// Only parses and stores the flag behind CreateRegistryOption; it creates nothing itself.
        /// </summary>
        public void CreateMainRegistryWhenOnlyHiddenInstalled(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside SetCreateMainRegistryEntryforHidden where optionValue  value is " + optionValue, TraceEventType.Information.ToString());
            createregistryoption = value;
        }

        /// <summary>
        /// True only when every bit of what is set in TheOptions. With TheOptions = 0x03,
        /// Contains(InstallGuideButton) gives 0x02 == 0x02, true, but Contains(InstallGuideButton |
        /// InstallGuideName) gives 0x02 != 0x06, false. Contains(0) is always true.
        /// </summary>
        public bool Contains(Options what)
        {
            if ((what & this.TheOptions) == what)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Backs EnableNextbuttonforHiddenfeatures; exact "true" only, raw text traced.
        /// </summary>
        public void EnabelNextButtonForHiddenFeatures(string optionValue)
        {
            bool value2 = false;

            if (optionValue == "true")
                value2 = true;

            Trace.WriteLine("Inside EnabelNextButtonForHiddenFeatures where optionValue  value is " + optionValue, TraceEventType.Information.ToString());
            enablenextbuttonforhiddenfeatures = value2;
        }

        /// <summary>
        /// This setter and the next three follow the same rule: an exact "true" gives true,
        /// anything else gives false, and each call overwrites the previous value.
        /// </summary>
        public void OptionalFeatureUpgrade(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside OptionalFeatureUpgrade where optionalfeatureupgrade value is " + value.ToString(), TraceEventType.Information.ToString());
            optionalfeatureUpgrade = value;
        }

        public void OptionalRemoveMSIWhenHigherVersionInstalled(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside OptionalRemoveMSIWhenHigherVersionInstalled where removemsi value is " + value.ToString(), TraceEventType.Information.ToString());
            optionalRemoveMSIWhenHigherVersionInstalled = value;
        }

        public void OptionalDisplayMsgWhenIndCompMixedMode(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside OptionalDisplayMsgWhenIndCompMixedMode where displaymsg value is " + value.ToString(), TraceEventType.Information.ToString());
            showmsgindcompmixedmode = value;
        }

        public void DonotUpgradeProduct(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside DonotUpgradeProduct where DonotUpgradeProduct value is " + value.ToString(), TraceEventType.Information.ToString());
            donotUpgradeProduct = value;
        }

        public void StopDisplayingReInstallModeDialog(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside StopDisplayingReInstallModeDialog where stopdisplayingreinstallmodedialog value is " + value.ToString(), TraceEventType.Information.ToString());
            stopDisplayReInstallModeDialog = value;
        }

        /// <summary>
        /// Only an exact "true" calls CommonUtil.setProductNameTitle, passing that same "true"
        /// text, before the flag is set. Any other input stores false and makes no call, so a title
        /// set by an earlier call is not reversed here.
        /// </summary>
        public void SetFormTitleWithProductName(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
            {
                CommonUtil.setProductNameTitle(optionValue);
                value = true;
            }

            Trace.WriteLine("Inside SetFormTitleWithProductName where stopdisplayingreinstallmodedialog value is " + value.ToString(), TraceEventType.Information.ToString());
            displayProductTitle = value;
        }

        /// <summary>
        /// Backs the LicenseMode getter; exact "true" only.
        /// </summary>
        public void SetLicenseMode(string optionValue)
        {
            bool value = false;

            if (optionValue == "true")
                value = true;

            Trace.WriteLine("Inside SetLicenseMode where licenseMode value is " + value.ToString(), TraceEventType.Information.ToString());
            licenseMode = value;
        }
    }
}
