using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IxtaVan;
using Microsoft.Win32;
using Xunit;

// The MSI stand-in's store path and the registry are shared by every test class here.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallCore.Tests
{
    /// <summary>
    /// A form step without WPF, which setup.xml names by type and module.
    /// </summary>
    public class TestStep
    {
        public TestStep(Hashtable state)
        {
        }
    }

    /// <summary>
    /// StartProgram's state building, from the command line and a setup.xml made here, up to the
    /// form runner.
    /// </summary>
    public class StartProgramTests : IDisposable
    {
        // One product per test: ReportErrors names its log by the second and keeps it open.
        readonly string Product = Guid.NewGuid().ToString("B").ToUpper();
        const string Msi = "{5A1E0000-0000-0000-0000-000000000002}";
        const string Step = "<form type='InstallCore.Tests.TestStep' module='InstallCore.Tests.dll' />";
        readonly string dir = Path.Combine(Path.GetTempPath(), "startprogram" + Guid.NewGuid().ToString("N"));
        readonly string setupXml;

        public StartProgramTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "External"));
            setupXml = Path.Combine(dir, "setup.xml");
            WindowsInstaller.StandInStore.FilePath = Path.Combine(dir, "store.xml");
            // The install log folder ReportErrors opens: under Mono, CommonProgramFiles is empty and
            // "\" is no separator, so the folder is made here. Mono maps "ArchestrA\Install" to it when
            // opening files but not in File.Exists or CreateDirectory: a link makes both one folder.
            Directory.CreateDirectory(Path.Combine("ArchestrA", "Install", Product));
            if (Path.DirectorySeparatorChar == '/')
            {
                // A folder of that name left by an earlier test gives way to the link.
                System.Diagnostics.Process.Start("sh", "-c \"[ -L 'ArchestrA\\Install' ] || { rm -rf 'ArchestrA\\Install'; ln -s ArchestrA/Install 'ArchestrA\\Install'; }\"").WaitForExit();
            }
            WriteSetupXml(Step);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Galleto\Installs\" + Product, false);
            StartProgram.ReleaseSetupMutex();
            Directory.Delete(dir, true);
        }

        void WriteSetupXml(string attendedForm, string checkForUpgrades = "off", string productRef = "")
        {
            File.WriteAllText(setupXml, "<mainproduct name='Demo' id='" + Product + "' upgradeid='{5A1E0000-0000-0000-0000-000000000003}' buildversion='1.0' checkforupgrades='" + checkForUpgrades + "'>" +
                "<options installprereqswithproducts='true' />" +
                "<minguiresponsefilevalues><minguiresponsefilevalue name='TestStep.Mode' value='quiet' /></minguiresponsefilevalues>" +
                "<prerequisiteswitch><a x='1' /><b y='2' /></prerequisiteswitch>" +
                "<features><feature id='Core' guid='" + Msi + "' defaultdesc='Core' /></features>" +
                "<products><product guid='" + Msi + "' msipath='core.msi' />" + productRef + "</products>" +
                "<forms>" + attendedForm + "</forms>" +
                "<silentforms>" + Step + "<form type='InstallCore.Tests.TestStep' module='InstallCore.Tests.dll' productguids='" + Msi + "' donotshow='true' /></silentforms>" +
                "<maintforms>" + Step + "</maintforms>" +
                "<upgradeforms>" + Step + "</upgradeforms>" +
                "<silentuninstallforms><form type='IxtaVan.Uninstall' /></silentuninstallforms>" +
                "</mainproduct>");
        }

        Hashtable Start(params string[] args)
        {
            Hashtable state = new Hashtable();
            StartProgram.ReadCommandLine(args, state);
            Assert.True(StartProgram.PrepareState(state));
            return state;
        }

        [Fact]
        public void SilentInstallTakesSwitchesResponseFileAndSilentSequence()
        {
            string response = Path.Combine(dir, "response.xml");
            File.WriteAllText(response, "<responsefile><install>// answers\nTestStep.Answer=yes</install></responsefile>");

            Hashtable state = Start("/silent=true", "/response=" + response, "/xml=" + setupXml);

            Assert.Equal(StateConstants.InstallActions.DoingInstall, state[StateConstants.INSTALLACTION]);
            Assert.True((bool)state[StateConstants.SILENTINSTALL]);
            Assert.Equal("yes", ((Hashtable)state[StateConstants.RESPONSE_FILE_PROPERTIES])["TestStep.Answer"]);
            Assert.Equal("silentforms", state[StateConstants.FORM_SEQUENCE_TO_FOLLOW]);
            Assert.Equal(new[] { typeof(TestStep), typeof(TestStep) }, (List<Type>)state[StateConstants.FORM_TO_CALL]);
            KeyValuePair<string, string> custom = Assert.Single((List<KeyValuePair<string, string>>)state[StateConstants.CUSTOM_FORM_GUID]);
            Assert.Equal("TestStep:InstallCore.Tests.dll", custom.Key);
            Assert.Equal(Msi, custom.Value);
            Assert.True(CommonUtil.IsDoNotShowSet(state, "TestStep"));
            Assert.Equal(0, state[StateConstants.FORM_Ix]);
            Assert.Equal("false", state[StateConstants.BACK]);
            Assert.Equal(dir, ((ManageInstallProperties)state[StateConstants.INSTALLPROPERTYMANAGER]).GetInstallProperty("Install.CurrentXmlFolder"));
        }

        [Fact]
        public void XmlBasicInfoReadsProductsFeaturesAndOptions()
        {
            Hashtable state = Start("/xml=" + setupXml);

            Assert.Equal("forms", state[StateConstants.FORM_SEQUENCE_TO_FOLLOW]);
            Assert.Equal(Product, state[StateConstants.MAINPRODUCTGUID]);
            Assert.Equal(new List<string> { Msi }, state[StateConstants.LISTMSIPRODUCTGUIDS]);
            foreach (FeatureNode feature in (FeatureCollection)state[StateConstants.LISTFEATURENODES])
            {
                Assert.Equal(Msi, feature.MSIProdGuid);
            }
            Assert.True(((CInstallOptions)state[StateConstants.OPTIONS]).ReadyToInstallPrereqandProd);
            // Each switch holds its own attributes only.
            Dictionary<string, string> switches = (Dictionary<string, string>)state[StateConstants.SWITCHPREQISITES];
            Assert.Equal("x.1,", switches["a"]);
            Assert.Equal("y.2,", switches["b"]);
        }

        [Fact]
        public void InstalledProductStartsMaintenance()
        {
            // Read as an install, a reference without location throws; maintenance reads the owner's cached copy.
            WriteSetupXml(Step, "off", "<productref guid='{5A1E0000-0000-0000-0000-000000000006}' ownerguid='{5A1E0000-0000-0000-0000-000000000007}' />");
            File.WriteAllText(WindowsInstaller.StandInStore.FilePath, "<Products><Product Code='" + Msi + "' Name='Core' Version='1.0' /></Products>");

            Hashtable state = Start("/xml=" + setupXml);

            Assert.Equal(StateConstants.InstallActions.DoingModify, state[StateConstants.INSTALLACTION]);
            Assert.Equal("maintforms", state[StateConstants.FORM_SEQUENCE_TO_FOLLOW]);
        }

        [Fact]
        public void OlderRelatedProductStartsUpgrade()
        {
            const string upgradeCode = "{5A1E0000-0000-0000-0000-000000000004}";
            const string older = "{5A1E0000-0000-0000-0000-000000000005}";
            WriteSetupXml(Step, "on");
            File.WriteAllText(Path.Combine(dir, "core.msi"), "<Package><Property Property='ProductCode' Value='" + Msi + "' />" +
                "<Upgrade UpgradeCode='" + upgradeCode + "' VersionMin='0.1' VersionMax='2.0' Attributes='256' /></Package>");
            File.WriteAllText(WindowsInstaller.StandInStore.FilePath, "<Products><Product Code='" + older + "' Name='Core' Version='1.0' UpgradeCode='" + upgradeCode + "' /></Products>");

            Hashtable state = Start("/xml=" + setupXml);

            Assert.Equal(StateConstants.InstallActions.DoingUpgrade, state[StateConstants.INSTALLACTION]);
            Assert.Equal("upgradeforms", state[StateConstants.FORM_SEQUENCE_TO_FOLLOW]);
            Assert.Equal(older, ((ManageInstallProperties)state[StateConstants.INSTALLPROPERTYMANAGER]).GetInstallProperty("Install.UpgradeTargets"));
        }

        [Fact]
        public void SilentUninstallActionRunsUninstallSequence()
        {
            Hashtable state = Start("/action=uninstall", "/silent=true", "/xml=" + setupXml);

            Assert.Equal(StateConstants.InstallActions.DoingUninstall, state[StateConstants.INSTALLACTION]);
            Assert.Equal("silentuninstallforms", state[StateConstants.FORM_SEQUENCE_TO_FOLLOW]);
            Assert.Equal(new[] { typeof(Uninstall) }, (List<Type>)state[StateConstants.FORM_TO_CALL]);
            Assert.Equal("true", ((ManageInstallProperties)state[StateConstants.INSTALLPROPERTYMANAGER]).GetInstallProperty("Install.SilentInstall"));
        }

        [Fact]
        public void MinimalGuiRunsSilentSequenceWithSetupXmlAnswers()
        {
            Hashtable state = Start("/mingui=true", "/xml=" + setupXml);

            Assert.True((bool)state[StateConstants.MINGUI]);
            Assert.Equal("silentforms", state[StateConstants.FORM_SEQUENCE_TO_FOLLOW]);
            Assert.Equal("quiet", ((Hashtable)state[StateConstants.RESPONSE_FILE_PROPERTIES])["TestStep.Mode"]);
        }

        [Fact]
        public void ResumeAfterRebootGoesOnAtJumpToWithSavedState()
        {
            Hashtable saved = Start("/xml=" + setupXml);
            saved[StateConstants.INSTALLACTION] = StateConstants.InstallActions.DoingModify;
            // As the forms do before the state is saved: the costing threads end first.
            ((CollectFeatureData)saved[StateConstants.FEATUREDATACOLLECTOR]).EndCollectingMsiFeatureData();
            ((XMLHashSerialization)saved[StateConstants.XML_SERIALIZESTATE]).SerializeHashTable(saved);
            ((ReportErrors)saved[StateConstants.REPORTERRORS]).Dispose();
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"Software\Galleto\Installs\" + Product))
            {
                rk.SetValue("RestartOnReboot", "True");
                rk.SetValue("JumpTo", 1);
                rk.SetValue("NumberOfSkips", 0);
            }

            Hashtable state = Start("/xml=" + setupXml);

            Assert.True(state.ContainsKey(StateConstants.RESTARTEDONREBOOT));
            Assert.Equal(1, state[StateConstants.FORM_Ix]);
            Assert.Equal(StateConstants.InstallActions.DoingModify, state[StateConstants.INSTALLACTION]);
            Assert.Equal("maintforms", state[StateConstants.FORM_SEQUENCE_TO_FOLLOW]);
        }

        [Fact]
        public void RebootEntriesWithoutSavedStateDoNotResume()
        {
            File.WriteAllText(WindowsInstaller.StandInStore.FilePath, "<Products><Product Code='" + Msi + "' Name='Core' Version='1.0' /></Products>");
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"Software\Galleto\Installs\" + Product))
            {
                rk.SetValue("RestartOnReboot", "True");
                rk.SetValue("JumpTo", 2);
            }

            Hashtable state = Start("/xml=" + setupXml);

            Assert.False(state.ContainsKey(StateConstants.RESTARTEDONREBOOT));
            Assert.Equal(0, state[StateConstants.FORM_Ix]);
            Assert.Equal(StateConstants.InstallActions.DoingModify, state[StateConstants.INSTALLACTION]);
        }

        [Fact]
        public void MissingSetupXmlStopsTheStart()
        {
            Hashtable state = new Hashtable();
            StartProgram.ReadCommandLine(new[] { "/xml=" + Path.Combine(dir, "none.xml") }, state);

            Assert.Throws<FileNotFoundException>(() => StartProgram.PrepareState(state));
        }

        [Fact]
        public void UnknownFormTypeStopsTheStart()
        {
            WriteSetupXml("<form type='IxtaVan.NoSuchForm' />");
            Hashtable state = new Hashtable();
            StartProgram.ReadCommandLine(new[] { "/xml=" + setupXml }, state);

            Assert.Throws<TypeLoadException>(() => StartProgram.PrepareState(state));
        }

        [Fact]
        public void SecondInstanceDoesNotGetTheSetupMutex()
        {
            Assert.True(StartProgram.GotSetupMutex());
            Assert.False(StartProgram.GotSetupMutex());
        }
    }
}
