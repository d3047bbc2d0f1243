/*
 * Removes two per-user registry values: the restart entry under the current user's RunOnce key,
 * and the stored command value under the product key, which is opened for writing or created if it
 * is absent.
 */
using Microsoft.Win32;

namespace Configurator.Common
{
    public class Cleaner
    {
        public static void DeleteEntries()
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Galleto", true);
            if (rk == null)
            {
                rk = Registry.CurrentUser.CreateSubKey("SOFTWARE\\\\Galleto");
            }

            RegistryKey rk2 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce");
            using (rk2)
            {
                // DeleteValue throws on a name that does not exist, so the value is looked up
                // first; the count check skips that lookup when RunOnce is empty.
                if (rk2.ValueCount != 0)
                {
                    if (rk2.GetValue("WWConfiguratorRestart") != null)
                        rk2.DeleteValue("WWConfiguratorRestart");
                }
            }
            if (rk != null)
            {
                if (rk.GetValue("ConfiguratorCmd") != null)
                    rk.DeleteValue("ConfiguratorCmd");

            }


        }
        
    }
}
