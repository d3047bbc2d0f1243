using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IxtaVan;
using Microsoft.Win32;
using Xunit;

namespace InstallCore.Tests
{
    // The setup steps of 006 without windows, run silently against the MSI stand-in.
    public class StepsTests : IDisposable
    {
        const string Product = "{33333333-0000-0000-0000-000000000001}";
        const string Other = "{33333333-0000-0000-0000-000000000002}";
        readonly string dir = Path.Combine(Path.GetTempPath(), "steps006-" + Guid.NewGuid().ToString("N"));

        public StepsTests()
        {
            Directory.CreateDirectory(dir);
            WindowsInstaller.StandInStore.FilePath = Path.Combine(dir, "store.xml");
        }

        public void Dispose()
        {
            WW.MSI.Installer.EnableLog(WW.MSI.InstallLogMode.Everything, null, WW.MSI.InstallLogAttributes.FlushEachLine);
            Registry.LocalMachine.DeleteSubKeyTree(StateConstants.MAINGUID_REGISTRY_PATH + "\\" + Product, false);
            Directory.Delete(dir, true);
        }

        // A package with Core (installed by default) and Extra (on request).
        string Package(string code)
        {
            string path = Path.Combine(dir, code + ".msi");
            File.WriteAllText(path, "<Package><Property Property=\"ProductCode\" Value=\"" + code + "\"/>" +
                "<Property Property=\"ProductName\" Value=\"Alpha\"/><Property Property=\"ProductVersion\" Value=\"1.0\"/>" +
                "<Feature Feature=\"Core\" Level=\"1\"/><Feature Feature=\"Extra\" Level=\"2\"/></Package>");
            return path;
        }

        string Installed(string code)
        {
            string path = Package(code);
            Assert.Equal(0u, new WW.MSI.Package(path).Install(string.Empty));
            return path;
        }

        Hashtable State(StateConstants.InstallActions action, params string[] products)
        {
            var msis = new MsiCollection();
            foreach (string p in products)
                msis.AddOne(new MsiForInstall(p, Package(p), "INSTALLDIR", "Alpha", string.Empty, 1, null, false, null, false));
            var state = new Hashtable
            {
                { StateConstants.INSTALLACTION, action },
                { StateConstants.SILENTINSTALL, true },
                { StateConstants.LOCALIZECLASS, new LocalizedStrings() },
                { StateConstants.MAINPRODUCTGUID, Product },
                { StateConstants.MAINUPGRADEGUID, "{33333333-0000-0000-0000-0000000000FF}" },
                { StateConstants.MAINPRODUCTNAME, "Alpha" },
                { StateConstants.INSTALLINFODIR, Path.Combine(dir, "info") },
                { StateConstants.LISTMSIPRODUCTGUIDS, new List<string>(products) },
                { StateConstants.LISTMSIS, msis },
                { StateConstants.LISTFEATURENODES, new FeatureCollection() },
                { StateConstants.FEATURENODESADDED, new FeatureCollection() },
                { StateConstants.FEATURENODESREMOVED, new FeatureCollection() },
            };
            state[StateConstants.FEATUREDATACOLLECTOR] = new CollectFeatureData(state);
            return state;
        }

        static QUAVIRA.MSI.InstallState Feature(string code, string feature)
        {
            return QUAVIRA.MSI.Installer.QueryFeatureState(code, feature);
        }

        [Fact]
        public void InstallMsiInstallsTheChosenFeaturesAndReportsProgress()
        {
            var messages = new List<string>();
            uint result = new InstallMsi(Package(Product), "ADDLOCAL=Extra", State(StateConstants.InstallActions.DoingInstall), IntPtr.Zero)
                .Run((max, current, msg) => messages.Add(msg));

            Assert.Equal(0u, result);
            Assert.Equal(QUAVIRA.MSI.InstallState.Local, Feature(Product, "Extra"));
            Assert.NotEqual(QUAVIRA.MSI.InstallState.Local, Feature(Product, "Core"));
            Assert.NotEmpty(messages);
        }

        [Fact]
        public void ModifyAddsAndRemovesTheFeaturesChosenOnTheFeaturePage()
        {
            Installed(Product);
            Hashtable state = State(StateConstants.InstallActions.DoingModify, Product);
            var feats = (FeatureCollection)state[StateConstants.LISTFEATURENODES];
            feats.AddFeature(new FeatureNode("Core", null, null, Product, null, "Suite"));
            feats.AddFeature(new FeatureNode("Extra", null, null, Product, null, "Suite"));

            var collector = (CollectFeatureData)state[StateConstants.FEATUREDATACOLLECTOR];
            Assert.True(collector.StartCollectingMsiFeatureData());
            var page = new IxtaVan.NextGen.FeatureForm(state) { SFeatureList = "Extra" };
            Assert.False(collector.NeedToWait);
            Assert.True(page.SilentCall());
            Assert.True(new DoModify(state).ObjectCall());
            foreach (MsiChange change in ((Dictionary<string, MsiChange>)state[StateConstants.PRODUCTCHANGES]).Values)
                Assert.Equal(0u, new InstallMsi(state).DoChange((max, current, msg) => { }, change));

            Assert.Equal(QUAVIRA.MSI.InstallState.Local, Feature(Product, "Extra"));
            Assert.Equal(QUAVIRA.MSI.InstallState.Absent, Feature(Product, "Core"));
        }

        [Fact]
        public void SilentFeaturePageTakesParentDotFeatureEntries()
        {
            Hashtable state = State(StateConstants.InstallActions.DoingInstall, Product);
            var feats = (FeatureCollection)state[StateConstants.LISTFEATURENODES];
            foreach (string name in new[] { "Core", "Extra", "Tools" })
                feats.AddFeature(new FeatureNode(name, "Suite", null, Product, null, null));

            var page = new IxtaVan.NextGen.FeatureForm(state) { SFeatureList = "Suite.Extra,Suite.Tools", SExcludeFeatureList = "Suite.Tools" };
            Assert.True(page.SilentCall());

            Assert.Equal(new ArrayList { "Extra" }, ((SortedList<string, ArrayList>)state[StateConstants.FEATURESADDEDPERMSI])[Product]);
        }

        [Fact]
        public void UninstallRemovesTheProductAndItsProgramsEntry()
        {
            Installed(Product);
            Hashtable state = State(StateConstants.InstallActions.DoingUninstall, Product);
            new ArpEntries(state).CreateEntries();

            Assert.True(new Uninstall(state).SilentCall());

            Assert.Equal(QUAVIRA.MSI.InstallState.Unknown, QUAVIRA.MSI.Installer.QueryProductState(Product));
            Assert.Null(ArpEntries.GetInstallFolder(Product, StateConstants.DISPLAY_NAME));
        }

        [Fact]
        public void FailedUninstallOfOneProductKeepsTheProgramsEntry()
        {
            Installed(Other);
            Installed(Product);
            Hashtable state = State(StateConstants.InstallActions.DoingUninstall, Other, Product);
            new ArpEntries(state).CreateEntries();
            // Without its cached package the installer cannot remove Other.
            int error = 0;
            File.Delete(QUAVIRA.MSI.Installer.GetProductInfo(Other, "LocalPackage", ref error));

            Assert.Equal(1612, new UninstallMsiFiles(state).Uninstall(new List<string> { Other, Product }, new IxtaVan.NextGen.ForProgress(null, 1)));

            Assert.Equal(QUAVIRA.MSI.InstallState.Unknown, QUAVIRA.MSI.Installer.QueryProductState(Product));
            Assert.NotNull(ArpEntries.GetInstallFolder(Product, StateConstants.DISPLAY_NAME));
        }

        [Fact]
        public void UninstallOfOneComponentKeepsTheOtherProducts()
        {
            Installed(Product);
            Installed(Other);
            Hashtable state = State(StateConstants.InstallActions.DoingUninstall, Product, Other);
            state[StateConstants.COMPONENTMSIGUIDS] = new SortedList<string, string> { { Product, "{C1}" }, { Other, "{C2}" } };
            state[StateConstants.COMPONENTPRODUCTGUID] = "{C2}";
            state[StateConstants.COMPONENTARPENTRYXMLFILES] = new SortedList<string, string>();

            Assert.Equal(0, new UninstallMsiFiles(state).Uninstall(new List<string> { Product, Other }, new IxtaVan.NextGen.ForProgress(null, 1)));

            Assert.Equal(QUAVIRA.MSI.InstallState.Default, QUAVIRA.MSI.Installer.QueryProductState(Product));
            Assert.Equal(QUAVIRA.MSI.InstallState.Unknown, QUAVIRA.MSI.Installer.QueryProductState(Other));
        }

        [Fact]
        public void RepairRunsOnTheInstalledProductOnly()
        {
            Installed(Product);
            string log = Path.Combine(dir, "msi.log");
            WW.MSI.Installer.EnableLog(WW.MSI.InstallLogMode.Everything, log, WW.MSI.InstallLogAttributes.FlushEachLine);
            Hashtable state = State(StateConstants.InstallActions.DoingRepair, Product, Other);

            Assert.False(new RepairMsiFiles(state).Repair(new List<string> { Product, Other }));

            Assert.Equal(QUAVIRA.MSI.InstallState.Default, QUAVIRA.MSI.Installer.QueryProductState(Product));
            string text = File.ReadAllText(log);
            Assert.Contains(Product + ": REINSTALL=ALL", text);
            Assert.DoesNotContain(Other, text);
            Assert.Null(state[StateConstants.MSIERRORS]);
        }

        [Fact]
        public void StepsSkipThemselvesWhenTheActionDoesNotApply()
        {
            Func<Hashtable, object>[] uninstallSteps = { s => new BeforeUninstall(s), s => new Uninstall(s) };
            Func<Hashtable, object>[] modifySteps = { s => new BeforeModify(s), s => new DoModify(s), s => new AfterModify(s) };
            foreach (var step in uninstallSteps)
                Assert.True(Skips(step, StateConstants.InstallActions.DoingModify));
            foreach (var step in modifySteps)
                Assert.True(Skips(step, StateConstants.InstallActions.DoingUninstall));
            Assert.True(Skips(s => new AfterInstall(s), StateConstants.InstallActions.DoingRepair));
            Assert.False(Skips(s => new AfterInstall(s), StateConstants.InstallActions.DoingUpgrade));
            Assert.False(Skips(s => new DoModify(s), StateConstants.InstallActions.DoingModify));
            // The feature page skips itself when its host page is marked donotshow in the sequence.
            Hashtable preset = State(StateConstants.InstallActions.DoingInstall);
            preset[StateConstants.FORMS_DO_NOT_SHOW] = new List<string> { "MultiDirFeatureForm" };
            new IxtaVan.NextGen.FeatureForm(preset);
            Assert.True(preset.ContainsKey(StateConstants.SKIPTHISFORM));
        }

        bool Skips(Func<Hashtable, object> step, StateConstants.InstallActions action)
        {
            Hashtable state = State(action);
            step(state);
            return state.ContainsKey(StateConstants.SKIPTHISFORM);
        }
    }
}
