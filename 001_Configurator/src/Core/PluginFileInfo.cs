using System;
using System.Diagnostics;
using System.IO;


namespace Configurator.Core
{
    /// <summary>
    /// This class is responsible for getting the assembly version information 
    /// from a given feature
    /// </summary>
    internal class PluginFileInfo
    {
        private Version pluginVersion;

        public Version PluginVersion
        {
            get { return pluginVersion; }
        }

        public PluginFileInfo(string PluginFilePath)
        {
            CustomLogger.LogTrace("Constructor PluginFileInfo Begin");

            if (File.Exists(PluginFilePath))
            {
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(PluginFilePath);

                if (String.IsNullOrEmpty(fileVersionInfo.FileVersion))
                    pluginVersion = Version.Parse("0.0.0.0");
                else
                    pluginVersion = new Version(fileVersionInfo.FileVersion.Replace(",", "."));
            }
            else
            {
                // if initialization fails set the verison to 0
                pluginVersion = Version.Parse("0.0.0.0");
            }

            CustomLogger.LogTrace("Constructor PluginFileInfo End");
        }
    }
}
