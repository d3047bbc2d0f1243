/*
 * Records and reports whether an admin user has been created, using a UserCreated value under a
 * fixed CLSID subkey of HKEY_CLASSES_ROOT. SetAdminUserCreated creates or opens that subkey and
 * writes the string TRUE. IsAdminUserCreated opens the same key and returns true only for that
 * exact text, writing a warning trace when the key or value is missing.
 */
using System.Diagnostics;

namespace IxtaVan.NextGen
{
    public class AdminUserCheck
    {
        public AdminUserCheck()
        { }

        #region public_methods

        public bool IsAdminUserCreated
        {
            get
            {
                Microsoft.Win32.RegistryKey rk;
                // OpenSubKey opens the key read-only and returns null when it is absent, which the
                // next check turns into false.
                rk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(
                                              "CLSID\\{B329B08A_C80E_489D_9200_EC4C794E38FF}");
                if (rk == null)
                {
                    Trace.WriteLine("No AdminUser key is present",
                                      TraceEventType.Warning.ToString());
                    return false;
                }

                object val = rk.GetValue("UserCreated");
                if (val == null)
                {
                    Trace.WriteLine("AdminUser key data UserCreated is missing",
                                      TraceEventType.Warning.ToString());
                    return false;
                }

                // The comparison is exact and case-sensitive, so text such as "True" returns
                // false, with no trace line.
                if (val.ToString() == "TRUE")
                {
                    Trace.WriteLine("AdminUser data is present",
                                      TraceEventType.Information.ToString());
                    return true;
                }

                return false;
            }
        }

        public void SetAdminUserCreated()
        {
            Microsoft.Win32.RegistryKey rk;
            // CreateSubKey opens the key if it already exists, so repeated calls just rewrite the
            // same value; without write access it throws, and the trace line is never reached.
            rk = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(
                                             "CLSID\\{B329B08A_C80E_489D_9200_EC4C794E38FF}",
                                                Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

            using (rk)
            {
                rk.SetValue("UserCreated", "TRUE");
            }

            Trace.WriteLine("UserCreated key data written for AdminUser",
                                         TraceEventType.Information.ToString());
        }

        #endregion public_methods
    }
}
