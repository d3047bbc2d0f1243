/*
 * Loads one culture's .resx string table and looks up strings by key through a single lazily
 * created instance. Callers set the static Culture, AssemblyName and resourceFilePath fields, then
 * call GetLocalizationSupportInstance. The private constructor turns those fields into a .resx
 * path and opens a reader on it if the file exists. GetLocalizedString then scans that reader for
 * each key. CloseResources closes the reader, and CloseLocalizationInstance drops the instance so
 * the next call builds a new one from the static fields as they then stand.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace IxtaVan
{
    public class LocalizationSupport
    {
        /// <summary>
        /// The constructor reads these fields only when it runs, so later changes take effect only
        /// after CloseLocalizationInstance.
        /// </summary>
        public static string Culture;
        public static string AssemblyName;
        /// <summary>
        /// Static, so it outlives a reset of the instance and is replaced only when a new instance
        /// finds its file.
        /// </summary>
        static ResXResourceReader rsxreader;
        public static string resourceFilePath;
        IDictionaryEnumerator resourceDictionaryEnumerator;
        static LocalizationSupport localizationSupport;
        ResXResourceSet resxSet;

        private LocalizationSupport()
        {
            //this to support calls when GUI is not launched.
            if (string.IsNullOrEmpty(resourceFilePath))
            {
                // Only the directory of this path is used when the .resx path is built below.
                resourceFilePath = Assembly.GetExecutingAssembly().Location;
            }

            if (string.IsNullOrEmpty(AssemblyName))
            {
                AssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            }
            try
            {
                Trace.WriteLine("DirectoryName of resource file path " + Path.GetDirectoryName(resourceFilePath), TraceEventType.Information.ToString());
                Trace.WriteLine("Culture detail is " + Culture, TraceEventType.Information.ToString());
                Trace.WriteLine("AssemblyName is " + LocalizationSupport.AssemblyName, TraceEventType.Information.ToString());
                
                // The en-US default is written back to the static field and shows in later reads
                // of Culture.
                if(string.IsNullOrEmpty(Culture))
                {
                    Culture = "en-US";
                }
                // Overwrites resourceFilePath with the full .resx path. For example, with the
                // assembly in C:\App, Culture fr-FR and AssemblyName Sel, the path becomes
                // C:\App\Lang\fr-FR\Sel.fr-FR.resx.
                resourceFilePath = Path.Combine(Path.GetDirectoryName(resourceFilePath), "Lang", Culture, LocalizationSupport.AssemblyName + "." + Culture + ".resx");

                if (File.Exists(Path.GetFullPath(resourceFilePath)))
                {
                    rsxreader = new ResXResourceReader(resourceFilePath);
                    resourceDictionaryEnumerator = rsxreader.GetEnumerator();
                }
                else
                {
                    Trace.WriteLine("Resource file path " + resourceFilePath + " does not exists", TraceEventType.Warning.ToString());
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Exception caught while loading Resource file  " + resourceFilePath, TraceEventType.Warning.ToString());
                Trace.WriteLine("Exception:" + exception.Message, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// Creates the instance on first use and returns the same one until
        /// CloseLocalizationInstance clears it.
        /// </summary>
        public static LocalizationSupport GetLocalizationSupportInstance()
        {
            if (localizationSupport == null)
            {
                localizationSupport = new LocalizationSupport();
            }
            return localizationSupport;
        }

        public void CloseResources()
        {
            if (rsxreader != null)
            {
                rsxreader.Close();
            }
        }

        /// <summary>
        /// Independent of the culture reader: each call builds a new set from the given path and
        /// replaces resxSet.
        /// </summary>
        public ResXResourceSet GetResources(string pathToRexFile)
        {
            resxSet = new ResXResourceSet(pathToRexFile);
            return resxSet;
        }

        /// <summary>
        /// Scans every entry in turn with a case-sensitive comparison and returns the first match.
        /// The result is an empty string when there is no reader, no match, or an exception.
        /// </summary>
        public string GetLocalizedString(string ResourceId)
        {
            string Localizedstring = string.Empty;
            try
            {
                if (rsxreader != null)
                {
                    foreach (DictionaryEntry d in rsxreader)
                    {
                        if (string.Compare(d.Key.ToString(), ResourceId) == 0)
                        {
                            Localizedstring = d.Value.ToString();
                            Trace.WriteLine("Got Localization string " + Localizedstring + " for key " + d.Key.ToString(), TraceEventType.Information.ToString());
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception caught in GetStringFromResx", TraceEventType.Warning.ToString());
                Trace.WriteLine("Exception Stack: " + e.StackTrace);
            }
            return Localizedstring;
        }

        
        //this api will reset the localization instane.
        public static void CloseLocalizationInstance()
        {
            if (localizationSupport != null)
            {
                // The reader is not closed here, so CloseResources must be called separately to
                // release it.
                localizationSupport = null;
            }
        }
    }
}
