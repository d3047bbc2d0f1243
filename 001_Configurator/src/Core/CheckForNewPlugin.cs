using System;
using System.IO;

namespace Configurator.Core
{
    /// <summary>
    /// This class will check if there are any updated plug-ins after the configurator is upgraded 
    /// and copy the new plug-in 
    /// </summary>
    public class CheckForNewPlugin
    {
        private const string ArchestraBinPluginPath = @"Archestra\Bin\PluginUpdates";
        private string newPluginPath;
        private string oldPluginPath;

        public string NewPluginPath
        {
            get { return newPluginPath; }
        }

        public string OldPluginPath
        {
            get { return oldPluginPath; }
        }

        public CheckForNewPlugin()
        {
            newPluginPath = null;
            oldPluginPath = null;
        }

        /// <summary>
        /// Replaces plugin files next to PluginPath with files of the same name from the common
        /// PluginUpdates folder, but only when the update has a higher file version. A failed copy
        /// is logged and the loop moves on.
        /// </summary>
        public void UpdatePlugins(string PluginPath)
        {
            CustomLogger.LogTrace("Function UpdatePlugins Begin");

            string sDirname = Path.GetDirectoryName(PluginPath);
            string sfilename = sDirname;

            // get the plugin updatepath 
            string sArchBinPluginPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles);


            // Now Archestra Common Files should have the plugin Updates path now
            sArchBinPluginPath = Path.Combine(sArchBinPluginPath, ArchestraBinPluginPath);
            // if that directory doesn't exist just return
            if (!Directory.Exists(sArchBinPluginPath))
            {
                CustomLogger.LogTrace("Function UpdatePlugins End");
                return;
            }

            // if the plugin directories exist, get the file name and check if that plug-in exists in the path where 
            // it is being used, if it doesn't exists just return, don't patch
            foreach (string sfile in Directory.GetFiles(sArchBinPluginPath))
            {
                // sfilename is reset to the directory at the end of each iteration. Without that
                // reset the file names would keep chaining onto one path.
                sfilename = Path.Combine(sfilename, Path.GetFileName(sfile));

                // if the file exists try to copy
                if (File.Exists(sfilename))
                {
                    CustomLogger.LogTrace("Function UpdatePlugins " + Path.GetFileName(sfile) + " Plug-in exists in the path : " + sfilename);
                    // These fields are set before PluginCopyRequired runs, because it reads them
                    // rather than taking parameters.
                    oldPluginPath = sfilename;
                    newPluginPath = sfile;
                    // now compare the versions and copy only if the updatePlugin is a greater version
                    if (PluginCopyRequired() == true)
                    {
                        CustomLogger.LogTrace("Function UpdatePlugins : Copying " + NewPluginPath + " to " + OldPluginPath);

                        // Try to copy the plug-in only if the version is greater and continue with other plug-ins
                        try
                        {
                            File.Copy(NewPluginPath, OldPluginPath, true); // true for overwriting the destination file
                            CustomLogger.LogTrace("Function UpdatePlugins : Copied the file  (" + Path.GetFileName(NewPluginPath) + ") successfully");
                        }
                        catch (Exception ex)
                        {
                            CustomLogger.LogTrace("Function UpdatePlugins : Unable to Copy the File from (" + NewPluginPath + ") " + ex.Message);
                        }
                    }
                }

                else
                {
                    CustomLogger.LogTrace("Function UpdatePlugins :" + Path.GetFileName(sfile) + " Plug-in doesn't exist in the path : " + sfilename);
                }

                sfilename = sDirname;
            }

            CustomLogger.LogTrace("Function UpdatePlugins End");
        }

        // This method will get the old and new versions of the plugins and compare them
        // if the new plug-in is greater return true
        // else false
        public bool PluginCopyRequired()
        {
            CustomLogger.LogTrace("Function PluginCopyRequired Begin");

            bool bCopyRequired = false;

            PluginFileInfo oldPluginFileInfo = new PluginFileInfo(oldPluginPath);

            PluginFileInfo newPluginFileInfo = new PluginFileInfo(newPluginPath);

            if (newPluginFileInfo.PluginVersion > oldPluginFileInfo.PluginVersion)
            {
                bCopyRequired = true;
            }

            CustomLogger.LogTrace("Function PluginCopyRequired End");

            return bCopyRequired;
        }
    }
}
