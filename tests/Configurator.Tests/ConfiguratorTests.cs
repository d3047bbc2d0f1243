using System;
using System.IO;
using System.Linq;
using Configurator;
using Configurator.Common;
using Configurator.Core;
using Microsoft.Win32;
using Xunit;

// Under Mono: FeaturePlugin and the views hold WPF-typed fields, so the steps of ProgramMain are
// driven up to them. Plug-in paths and the response file are relative (Parse splits on '/').
public class ConfiguratorTests : IDisposable
{
    const string PluginsKey = @"SOFTWARE\Galleto\Archestra\Plugins\SampleProduct";
    readonly string dir = Path.Combine(Path.GetTempPath(), "cfgtests" + Guid.NewGuid().ToString("N"));
    readonly string oldDir = Directory.GetCurrentDirectory();

    public ConfiguratorTests()
    {
        Directory.CreateDirectory(dir);
        Directory.SetCurrentDirectory(dir);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(oldDir);
        Registry.LocalMachine.DeleteSubKeyTree(PluginsKey, false);
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\SampleProduct", false);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void CommandLineReadsEverySwitch()
    {
        CommandLineParser p = Program.ParseCommandLine(new[] { "/culture=fr-FR", "/silent=True", "/action=Remove",
            "/feature=\"P1:F1,P2:F3,P1:F2\"", "/response=\"Resp.XML\"", "/upgrade=false", "/InstallAction=2" });
        Assert.Null(p.ErrorMsg);
        Assert.True(p.Silent);
        Assert.Equal(CommandLineParser.eAction.Remove, p.Action);
        Assert.Equal("P1:F1,F2 P2:F3", string.Join(" ", p.ProductList.Select(x => x.ProductName + ":" + string.Join(",", x.Features.Select(f => f.FeatureName)))));
        Assert.Equal("resp.xml", p.ResponseFile);
        Assert.Equal(CommandLineParser.UpgradeStatus.NotUpgrading, p.Upgrading);
        Assert.Equal("2", p.InstallAction);
    }

    [Theory]
    [InlineData("/theme=IOMDark", "featurenotspecified")]
    [InlineData("/feature=P:F /action=bogus /silent=false", "actionnotspecified")]
    [InlineData("/feature=P:F /action=add", "silentnotspecified")]
    public void CommandLineErrorNamesAMissingSwitch(string args, string error)
    {
        Assert.Equal(error, Program.ParseCommandLine(args.Split(' ')).ErrorMsg);
    }

    [Fact]
    public void LoadFileTakesTheCommandFromTheFile()
    {
        File.WriteAllText("cmd.txt", "/silent=false /action=add /feature=P:F");
        CommandLineParser p = Program.ParseCommandLine(new[] { "/loadfile=cmd.txt", "/action=remove" });
        Assert.Null(p.ErrorMsg);
        Assert.Equal(CommandLineParser.eAction.Add, p.Action);
    }

    [Fact]
    public void PluginsAreFoundInTheRegistryForTheFeaturesAsked()
    {
        using (RegistryKey product = Registry.LocalMachine.CreateSubKey(PluginsKey))
        {
            product.SetValue("productcode", "{5A3C1E52-7D4B-4F0E-9B61-2C8D9E0F1A37}");
            RegistryKey sample = product.CreateSubKey("SampleFeature");
            sample.SetValue("location", "SamplePlugin.dll");
            sample.SetValue("classname", "SampleFeature");
            product.CreateSubKey("OtherFeature").SetValue("location", "SamplePlugin.dll");
        }

        var found = Program.FindPlugins(Program.ParseCommandLine(new[] { "/silent=true", "/action=add", "/feature=sampleproduct:SAMPLEFEATURE" }));

        var feature = found.Single().Single();
        Assert.Equal("SampleFeature", feature.m_szClassname);
        Assert.Equal("SamplePlugin.dll", feature.m_szLocation);
    }

    [Fact]
    public void SilentResponsesSetThePropertyAndCallTheMethod()
    {
        string data = Path.Combine(dir, "data");
        File.WriteAllText("resp.xml", "<responsefile><configurator>SampleProduct.SampleFeature.DataFolder=" + data
            + "\nMethod.SampleProduct.SampleFeature.Configure\n</configurator></responsefile>");
        CommandLineParser p = Program.ParseCommandLine(new[] { "/silent=true", "/action=add", "/feature=SampleProduct:SampleFeature", "/response=resp.xml" });
        var sample = new SamplePlugin.SampleFeature();

        Program.SetResponses(new GetSilentResponses(p.ResponseFile).GetResponsePropertyValues(), "SampleProduct", "SampleFeature", sample);

        Assert.True(Directory.Exists(data));
        Assert.Equal("configured", sample.GetAttribute("status"));
    }

    [Fact]
    public void ConfigureOfTheWindowRunsTheConfigureOfAGridPlugin()
    {
        string data = Path.Combine(dir, "data");
        var sample = new SamplePlugin.SampleFeature { DataFolder = data };

        Program.ConfigurePlugin("SampleProduct", "SampleFeature", sample);

        Assert.True(Directory.Exists(data));
        Assert.Equal("configured", sample.GetAttribute("status"));
    }

    [Fact]
    public void PluginMessageIsReadAsAStatusMessage()
    {
        string xml = new IWWPluginInterfaces.CreateMessage("P", "F").CreateXmlMessage("u", null, "20260102131415", "done", "Configure", "Error");
        MessageObject mo = XmlMessageHandling.ParseXML(xml);
        Assert.Equal("P F u done Configure Error 13", string.Join(" ", mo.ProductName, mo.FeatureName, mo.UserName, mo.ShortMessage, mo.Action, mo.MessageType, mo.Time.Hour));
    }

    [Fact]
    public void PluginUpdateReplacesOnlyAnOlderPlugin()
    {
        // %CommonProgramFiles% is empty under Mono, so the updates folder is relative here. Mono takes
        // "Archestra\Bin\PluginUpdates" as one name in Directory.Exists and as a path when copying: a
        // link makes both the same folder.
        string updates = Path.Combine("Archestra", "Bin", "PluginUpdates");
        Directory.CreateDirectory(updates);
        Directory.CreateDirectory("plugins");
        System.Diagnostics.Process.Start("ln", "-s Archestra/Bin/PluginUpdates 'Archestra\\Bin\\PluginUpdates'").WaitForExit();
        // xunit.core has a higher file version than xunit.abstractions.
        string bin = Path.GetDirectoryName(typeof(ConfiguratorTests).Assembly.Location);
        string newer = Path.Combine(bin, "xunit.core.dll"), older = Path.Combine(bin, "xunit.abstractions.dll");
        File.Copy(newer, Path.Combine(updates, "A.dll"));
        File.Copy(older, Path.Combine("plugins", "A.dll"));
        File.Copy(older, Path.Combine(updates, "B.dll"));
        File.Copy(newer, Path.Combine("plugins", "B.dll"));

        new CheckForNewPlugin().UpdatePlugins(Path.Combine(dir, "plugins", "A.dll"));

        Assert.Equal(File.ReadAllBytes(newer), File.ReadAllBytes(Path.Combine("plugins", "A.dll")));
        Assert.Equal(File.ReadAllBytes(newer), File.ReadAllBytes(Path.Combine("plugins", "B.dll")));
        System.Diagnostics.Process.Start("rm", "'Archestra\\Bin\\PluginUpdates'").WaitForExit();
    }
}
