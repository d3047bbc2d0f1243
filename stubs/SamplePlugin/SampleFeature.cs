// Stand-in for a configuration plug-in as another product ships it for the Configurator
// (001_Configurator): feature "SampleFeature" of product "SampleProduct", registered under
// HKLM\SOFTWARE\Galleto\Archestra\Plugins\SampleProduct\SampleFeature (SamplePlugin.reg) with
// conf_SampleProduct.xml beside Configurator.exe. Its one setting, DataFolder, is kept in
// HKLM\SOFTWARE\SampleProduct; Configure creates the folder and stores it, a remove run takes it away.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using SYTERELPluginInterfaces;
using IWWPluginInterfaces;

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

namespace SamplePlugin
{
    [pluginFeatureOrder(Order = 1)]
    public class SampleFeature : SYTERELFeature, IWWFeature
    {
        private const string SettingsKey = @"SOFTWARE\SampleProduct";
        private const string ProductName = "SampleProduct";
        private const string DisplayName = "Sample Feature";
        private SYTERELFeatureHost host;

        public SYTERELFeatureHost Host { set { host = value; } }

        public string DataFolder { get; set; }

        public bool ConfigurationAllowed { get; private set; }

        public void LoadFeature()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SettingsKey))
            {
                DataFolder = key == null ? null : key.GetValue("DataFolder") as string;
            }
        }

        public void Initialize()
        {
            ConfigurationAllowed = host.GetHostInfo("remove", null, null) != "true";
            if (!ConfigurationAllowed)
            {
                Registry.LocalMachine.DeleteSubKeyTree(SettingsKey, false);
                Report("Configuration removed", "Remove", "Info");
            }
            host.GetHostInfo("setconfigurebuttonenabled", ConfigurationAllowed ? "true" : "false", null);
        }

        public void Configure()
        {
            if (string.IsNullOrEmpty(DataFolder))
            {
                Report("No data folder given", "Configure", "Error");
                return;
            }
            Directory.CreateDirectory(DataFolder);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SettingsKey))
            {
                key.SetValue("DataFolder", DataFolder);
            }
            Report("Configured with data folder " + DataFolder, "Configure", "Info");
        }

        public string GetAttribute(string name)
        {
            switch (name)
            {
                case "featurename":
                    return DisplayName;
                case "versionstring":
                    return DisplayName + " " + typeof(SampleFeature).Assembly.GetName().Version;
                case "status":
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SettingsKey))
                    {
                        string folder = key == null ? null : key.GetValue("DataFolder") as string;
                        return folder != null && Directory.Exists(folder) ? "configured" : "notconfigured";
                    }
                default:
                    return null;
            }
        }

        private void Report(string message, string action, string type)
        {
            string xml = new SYTERELPluginInterfaces.CreateMessage(ProductName, DisplayName)
                .CreateXmlMessage(Environment.UserName, null, DateTime.Now.ToString("yyyyMMddHHmmss"), message, action, type);
            Trace.WriteLine(xml, "log");
        }
    }
}
