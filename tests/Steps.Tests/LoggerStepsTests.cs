using System;
using System.Collections;
using System.IO;
using IxtaVan;
using LoggerConfiguration;
using Microsoft.Win32;
using NetFwTypeLib;
using Xunit;

// The steps of 007_LoggerConfiguration, run silently (no WPF) against the firewall and MSI stand-ins.
public class LoggerStepsTests : IDisposable
{
    const string LoggerComponent = "{E0808B9D-17A5-4DBC-93CF-CC2F692E0F77}";
    readonly string dir = Path.Combine(Path.GetTempPath(), "steps-" + Guid.NewGuid().ToString("N"));

    public LoggerStepsTests()
    {
        Directory.CreateDirectory(dir);
        WindowsInstaller.StandInStore.FilePath = Path.Combine(dir, "store.xml");
    }

    public void Dispose()
    {
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\ElleLix\Framework\Logger", false);
        Directory.Delete(dir, true);
    }

    static Hashtable State(StateConstants.InstallActions action)
    {
        return new Hashtable
        {
            { StateConstants.INSTALLACTION, action },
            { StateConstants.SILENTINSTALL, true },
            { StateConstants.LOCALIZECLASS, new LocalizedStrings() },
        };
    }

    [Fact]
    public void FirewallStepOpensLoggerPortAndAllowsLoggerOnInstall()
    {
        string exe = Path.Combine(dir, "aaLogger.exe");
        File.WriteAllText(exe, "");
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ElleLix\Framework\Logger"))
        {
            key.SetValue("gRPCPort", "57800");
            key.SetValue("InstallPath", dir);
        }

        Assert.True(new ConfigureLoggerFirewall(State(StateConstants.InstallActions.DoingInstall)).ObjectCall());

        INetFwRules rules = new NetFwPolicy2().Rules;
        INetFwRule port = rules.Item("LoggerPort");
        Assert.Equal("57800", port.LocalPorts);
        Assert.Equal(6, port.Protocol);
        Assert.Equal(exe, rules.Item("aaLogger.exe").ApplicationName);
        rules.Remove("LoggerPort");
        rules.Remove("aaLogger.exe");
    }

    void InstallClientOfLogger(string productCode)
    {
        string package = Path.Combine(dir, productCode + ".msi");
        File.WriteAllText(package,
            "<Package><Property Property='ProductCode' Value='" + productCode + "'/>" +
            "<Feature Feature='Logger' Level='1'/>" +
            "<Component Component='LoggerExe' ComponentId='" + LoggerComponent + "' KeyPath='exe'/>" +
            "<FeatureComponents Feature_='Logger' Component_='LoggerExe'/>" +
            "<File File='exe' Component_='LoggerExe' FileName='aaLogger.exe'/></Package>");
        Assert.Equal(0u, new WW.MSI.Package(package).Install(""));
    }

    [Fact]
    public void UninstallGateLetsTheOnlyClientGoAndStopsWhenAnotherProductSharesTheLogger()
    {
        InstallClientOfLogger("{11111111-1111-1111-1111-111111111111}");
        Assert.True(new CheckLoggerBeforeUninstall(State(StateConstants.InstallActions.DoingUninstall)).ObjectCall());

        InstallClientOfLogger("{22222222-2222-2222-2222-222222222222}");
        Assert.False(new CheckLoggerBeforeUninstall(State(StateConstants.InstallActions.DoingUninstall)).ObjectCall());
    }

    [Fact]
    public void SequenceEntryOfSetupXmlBuildsTheGateWhichSkipsItselfOutsideUninstall()
    {
        // The install log folder ReportErrors opens (under Mono CommonProgramFiles is empty).
        string product = Guid.NewGuid().ToString("B").ToUpper();
        Directory.CreateDirectory(Path.Combine("ArchestrA", "Install", product));
        Directory.CreateDirectory(Path.Combine(dir, "External"));
        string xml = Path.Combine(dir, "setup.xml");
        File.WriteAllText(xml, "<mainproduct name='Demo' id='" + product + "' upgradeid='{5A1E0000-0000-0000-0000-000000000003}' buildversion='1.0' checkforupgrades='off'><silentforms>" +
            "<form type='LoggerConfiguration.CheckLoggerBeforeUninstall' module='LoggerConfiguration.dll' /></silentforms></mainproduct>");
        Hashtable state = new Hashtable();
        StartProgram.ReadCommandLine(new[] { "/silent=true", "/xml=" + xml }, state);
        Assert.True(StartProgram.PrepareState(state));
        ((ReportErrors)state[StateConstants.REPORTERRORS]).Dispose();

        Type step = Assert.Single((System.Collections.Generic.List<Type>)state[StateConstants.FORM_TO_CALL]);
        Activator.CreateInstance(step, state);
        Assert.Equal(true, state[StateConstants.SKIPTHISFORM]);
    }
}
