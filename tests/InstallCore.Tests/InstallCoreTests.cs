using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IxtaVan;
using Microsoft.Win32;
using Xunit;

namespace InstallCore.Tests
{
    public class InstallCoreTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "installcore-tests-" + Guid.NewGuid().ToString("N"));

        public InstallCoreTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void RebootStateIsSavedAndReadBackForTheListedKeysOnly()
        {
            var state = new Hashtable();
            state[StateConstants.XMLFILE] = @"C:\Media\setup.xml";
            state[StateConstants.INSTALLACTION] = StateConstants.InstallActions.DoingUpgrade;
            state[StateConstants.LISTMSIPRODUCTGUIDS] = new List<string> { "{A}", "{B}" };
            state[StateConstants.MAINPRODUCTNAME] = "not saved";
            var preSpecified = new PreSpecifiedFeatures();
            preSpecified.Add("Core");
            state[StateConstants.PRESPECIFIEDFEATURES] = preSpecified;
            state[StateConstants.PRODUCTSBEINGUPGRADED] = new List<AnInstalledProduct> { new AnInstalledProduct("{OLD}", "1.0", "Old", "{NEW}", "1033") };
            var saver = new XMLHashSerialization();
            saver.SetAppPathLocation(dir);
            saver.SerializeHashTable(state);

            var restored = new Hashtable();
            var loader = new XMLHashSerialization();
            loader.SetAppPathLocation(dir);
            Assert.True(loader.DeserializeHashTable(ref restored));
            Assert.Equal(@"C:\Media\setup.xml", restored[StateConstants.XMLFILE]);
            Assert.True(Helper.DoingUpgrade(restored));
            Assert.Equal(new List<string> { "{A}", "{B}" }, restored[StateConstants.LISTMSIPRODUCTGUIDS]);
            Assert.False(restored.ContainsKey(StateConstants.MAINPRODUCTNAME));
            Assert.True(((PreSpecifiedFeatures)restored[StateConstants.PRESPECIFIEDFEATURES]).ContainsFeature("Core"));
            Assert.Equal("{OLD}", Assert.Single((List<AnInstalledProduct>)restored[StateConstants.PRODUCTSBEINGUPGRADED]).IPGuid);
        }

        [Fact]
        public void ResponseFileIsReadIntoProperties()
        {
            string file = Write("resp.xml",
                "<responsefile><install><![CDATA[\n// comment\nAdminUserForm.SUserName=admin\nInstall.Cmd=a=b\n]]></install>" +
                "<installdirectories><feature name=\"Core\" location=\"D:\\Core\"/><feature name=\"\" location=\"x\"/></installdirectories></responsefile>");
            Hashtable props = new SetupResponses(file).GetResponsePropertyValues();
            Assert.Equal("admin", props["AdminUserForm.SUserName"]);
            Assert.Equal("a=b", props["Install.Cmd"]);
            Assert.Equal("true", props["IsConfigurator.ResponseFile"]);
            var dirs = (Dictionary<string, string>)props[StateConstants.FEATURE_INSTALL_DIRECTORIES];
            Assert.Equal(@"D:\Core", Assert.Single(dirs).Value);

            Assert.Null(new SetupResponses(Write("bad.xml", "<responsefile><install>NoEquals</install></responsefile>")).GetResponsePropertyValues());

            // A generated response file reads back a path with '&' as written.
            var node = new PreInstallFeatureNode("Demo", "Core", "DVD1", "{P}");
            node.CustomInstallFolder = @"D:\R&D";
            var generated = new SetupResponses(null);
            generated.GenerateResponseFile(dir, "Core", node, new SortedList<string, string> { { "Core", @"D:\R&D\Core" } }, null, true);
            Hashtable back = new SetupResponses(generated.tempResponseFile).GetResponsePropertyValues();
            Assert.Equal(@"D:\R&D", back["MultiDirFeatureForm.SInstallDir"]);
            Assert.Equal(@"D:\R&D\Core", ((Dictionary<string, string>)back[StateConstants.FEATURE_INSTALL_DIRECTORIES])["Core"]);
        }

        [Fact]
        public void InstalledOlderProductIsFoundForUpgradeThroughTheInstaller()
        {
            WindowsInstaller.StandInStore.FilePath = Path.Combine(dir, "store.xml");
            // The installer's log and UI handler are process-wide; other tests may have left theirs set.
            WW.MSI.Installer.EnableLog(WW.MSI.InstallLogMode.Everything, null, WW.MSI.InstallLogAttributes.FlushEachLine);
            WW.MSI.Installer.SetExternalUIRecord(null, 0, IntPtr.Zero, IntPtr.Zero);
            const string upgradeCode = "{11111111-0000-0000-0000-000000000001}";
            const string oldCode = "{22222222-0000-0000-0000-000000000001}";
            const string newCode = "{22222222-0000-0000-0000-000000000002}";
            string oldPackage = Write("old.msi",
                "<Package><Property Property=\"ProductCode\" Value=\"" + oldCode + "\"/><Property Property=\"ProductName\" Value=\"Old\"/>" +
                "<Property Property=\"ProductVersion\" Value=\"1.0.0\"/><Property Property=\"UpgradeCode\" Value=\"" + upgradeCode + "\"/>" +
                "<Feature Feature=\"Core\" Level=\"1\"/><Feature Feature=\"Extra\" Level=\"1\"/></Package>");
            string newPackage = Write("new.msi",
                "<Package><Property Property=\"ProductCode\" Value=\"" + newCode + "\"/>" +
                "<Upgrade UpgradeCode=\"" + upgradeCode + "\" VersionMin=\"1.0.0\" VersionMax=\"2.0.0\" Attributes=\"257\"/></Package>");
            Assert.Equal(0u, new WW.MSI.Package(oldPackage).Install(string.Empty));

            var state = new Hashtable();
            var msis = new MsiCollection();
            var msi = new MsiForInstall(newCode, newPackage, "INSTALLDIR", dir, string.Empty, 1, null, false, null, false);
            msis.AddOne(msi);
            state[StateConstants.CHECKFORUPGRADES] = "on";
            state[StateConstants.LISTMSIS] = msis;
            state[StateConstants.LISTFEATURENODES] = new FeatureCollection();
            state[StateConstants.SILENTINSTALL] = false;
            // Extra of the old product becomes Plus of the new one; Core is carried as it is.
            state[StateConstants.UPGRADERULES] = new List<UpgradeRule> { new UpgradeRule("Extra", oldCode, "Plus", newCode) };
            var properties = new ManageInstallProperties(state);
            state[StateConstants.INSTALLPROPERTYMANAGER] = properties;

            Assert.Equal(CheckInstalledProducts.UpgradeType.AllMsis, new CheckInstalledProducts(state).CheckForUpgrades());
            Assert.Equal(oldCode, properties.GetInstallProperty("Install.UpgradeTargets"));
            Assert.True(msi.IsAnUpgradeTarget);
            Assert.True(msi.MigratingFeatureStates);
            Assert.Single((List<AnInstalledProduct>)state[StateConstants.PRODUCTSBEINGUPGRADED]);
            var features = new List<string>(msi.GetUpgradeFeatureList().Split(','));
            features.Sort();
            Assert.Equal(new List<string> { "Core", "Plus" }, features);
        }

        [Fact]
        public void RestartEntryIsWrittenAndRemoved()
        {
            string xml = Write(Path.Combine("media", "setup.xml"), "<mainproduct/>");
            Write(Path.Combine("media", "setup.exe"), string.Empty);
            var run = new RegistryRun(new Hashtable { { StateConstants.XMLFILE, xml } });
            const string runOnce = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";

            run.CreateEntry();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(runOnce))
                Assert.Equal(Path.GetDirectoryName(xml) + @"\setup.exe", key.GetValue("WWInstallRestart"));
            run.ClearEntry();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(runOnce))
                Assert.Null(key.GetValue("WWInstallRestart"));
        }

        [Fact]
        public void MessageTextsComeFromTheStringTable()
        {
            var texts = new LocalizedStrings();
            texts.CreateLocalizedProductInstallString("Suite");
            Assert.Equal("A higher version of Suite is already installed.", string.Format(texts.GetLocalizedTextFor(LocalizedStrings.HigherVersionInstallError), "Suite"));
            Assert.Throws<ApplicationException>(() => texts.GetLocalizedTextFor("NoSuchText"));
        }

        [Fact]
        public void BrandingIsReadFromItsXml()
        {
            Write(Path.Combine("External", "Branding", "BrandInfo.xml"),
                "<?xml version=\"1.0\"?><Branding_info><ProductName value=\"Suite 2026\"/>" +
                "<licensefiles><file id=\"licenseagreement\" location=\"Lic\" name=\"eula.xps\"/></licensefiles></Branding_info>");
            var brand = new BrandInfo(dir);
            Assert.Equal("Suite 2026", brand.GetBrandNeutralInfo("$var.ProductName"));
            Assert.Equal("Plain", brand.GetBrandNeutralInfo("Plain"));
            Assert.Equal(Path.Combine("Lic", "eula.xps"), brand.m_BrandingMapDetails["licenseagreement"]);
        }
    }
}
