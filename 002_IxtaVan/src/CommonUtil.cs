using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxtaVan
{
    /// <summary>
    /// Small helpers shared by the forms: the do-not-show list, the product-name title option,
    /// the branding map, quoting of paths and the machine restart.
    /// </summary>
    public static class CommonUtil
    {
        /// <summary>
        /// Branding ids mapped to file paths, as read from BrandInfo.xml.
        /// </summary>
        public static Dictionary<string, string> m_BrandingMapDetails = new Dictionary<string, string>();

        /// <summary>
        /// True when the setup.xml option asks for the product name in the form titles.
        /// </summary>
        public static bool ProductNameTitle;

        public static void setProductNameTitle(string optionValue)
        {
            ProductNameTitle = string.Compare(optionValue, "true", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// True when the form name is in the list of forms not to show (List of form names under
        /// StateConstants.FORMS_DO_NOT_SHOW; names compared without regard to case).
        /// </summary>
        public static bool IsDoNotShowSet(Hashtable props, string formName)
        {
            IEnumerable<string> forms = props[StateConstants.FORMS_DO_NOT_SHOW] as IEnumerable<string>;
            if (forms == null || string.IsNullOrEmpty(formName))
                return false;
            foreach (string f in forms)
            {
                if (string.Compare(f, formName, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }
            return false;
        }

        public static string EnsureQuoted(string path)
        {
            if (string.IsNullOrEmpty(path) || (path.StartsWith("\"") && path.EndsWith("\"") && path.Length > 1))
                return path;
            return "\"" + path + "\"";
        }

        public static void ShutDown(string productName)
        {
            ShutDown(productName, false);
        }

        /// <summary>
        /// Restarts the machine for the named product; force closes running applications
        /// without asking.
        /// </summary>
        public static void ShutDown(string productName, bool force)
        {
            string args = "/r /t 0 /d p:4:2 /c \"" + (productName ?? string.Empty) + " setup restarts the computer.\"" + (force ? " /f" : string.Empty);
            Trace.WriteLine("Restarting the machine: shutdown " + args, TraceEventType.Information.ToString());
            ProcessStartInfo psi = new ProcessStartInfo("shutdown.exe", args);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            Process.Start(psi);
        }
    }
}
