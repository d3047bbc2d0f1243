using System;
using System.Reflection;
using Microsoft.Win32;
using System.Windows;
using System.IO;
using System.Resources;
using System.Timers;
using System.Collections;
using System.Diagnostics;


namespace IxtaVan
{
public class LocalizationSupport
{
public  static string Culture;
public static string AssemblyName;
static ResXResourceReader rsxreader=null;
public static string resourceFilePath;
IDictionaryEnumerator resourceDictionaryEnumerator = null;
static LocalizationSupport localizationSupport = null;
ResXResourceSet resxSet;

/// <summary>
/// Localization support constructor
/// </summary>
LocalizationSupport()
        {
if( string.IsNullOrEmpty(resourceFilePath))
	resourceFilePath= Assembly.GetExecutingAssembly().Location;
if ( string.IsNullOrEmpty(AssemblyName))
	AssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
try
{
Trace.WriteLine("DirectoryName of resource file path " + Path.GetDirectoryName(resourceFilePath),TraceEventType.Information.ToString());
Trace.WriteLine("Culture detail is " + Culture, TraceEventType.Information.ToString());
Trace.WriteLine("AssemblyName is " + AssemblyName, TraceEventType.Information.ToString());
// When no culture was set before the first instance is created, US English is used. Set Culture
// beforehand to get another language.
if(string.IsNullOrEmpty(Culture))
        Culture = "en-US";
// Builds the path beside the program, e.g. C:\Setup\setup.exe with AssemblyName "setup" and
// Culture "en-US" gives C:\Setup\Lang\en-US\setup.en-US.resx. The static path is overwritten with
// this result.
resourceFilePath=  System.IO.Path.Combine(Path.GetDirectoryName(resourceFilePath), "Lang", Culture, AssemblyName + "." + Culture + ".resx");
				
// A missing file is only logged. The reader stays null and every lookup returns an empty string.
if (File.Exists((Path.GetFullPath(resourceFilePath) )))
{
	rsxreader = new ResXResourceReader(resourceFilePath);
	resourceDictionaryEnumerator = rsxreader.GetEnumerator();
}
else
{
	Trace.WriteLine("Resource file path " + resourceFilePath + " does not exists", TraceEventType.Warning.ToString());
}
 }
 catch (Exception e)
 {
		Trace.WriteLine("Exception caught while loading Resource file  " + resourceFilePath, TraceEventType.Warning.ToString());
		Trace.WriteLine("Exception:" + e.Message, TraceEventType.Warning.ToString());
 }

        }
/// <summary>
/// get localization support instance this class is a singleton class
/// </summary>
/// <returns>LocalizationSupport type</returns>
        public static LocalizationSupport GetLocalizationSupportInstance()
        {
            if (localizationSupport == null)
            {
                localizationSupport = new LocalizationSupport();
            }

            return localizationSupport;
        }
 /// <summary>
 /// close resources
 /// </summary>
        public void CloseResources()
        {
            if (rsxreader != null)
            {
                rsxreader.Close();
            }
        }
        /// <summary>
        /// load a resource set from a resx file
        /// </summary>
        /// <param name="pathToRexFile">path to resx file</param>
        /// <returns>resource set</returns>
         
        public ResXResourceSet GetResources(string pathToRexFile)
        {
            resxSet = new ResXResourceSet(pathToRexFile);
            return resxSet;
        }

        /// <summary>
        /// get localized string based on resource id
        /// </summary>
        /// <param name="ResourceId">resource id</param>
        /// <returns>localized string</returns>
        public string GetLocalizedString(string ResourceId)
        {
            string StrValue = string.Empty;
            try
            {
                if (rsxreader != null)
                {
                    // Walks the whole file on every call, and the first key that matches wins. An
                    // empty string comes back when the file was not loaded, the key is absent, or
                    // reading throws.
                    foreach (DictionaryEntry de in rsxreader)
                    {
                        // This comparison is case-sensitive, so resource ids must match the casing
                        // in the resx file.
                        if (string.Compare(de.Key.ToString(), ResourceId) == 0)
                        {
                            StrValue = de.Value.ToString();
                            Trace.WriteLine("Got Localization string " + StrValue + " for key " + de.Key.ToString(), TraceEventType.Information.ToString());
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception caught in GetStringFromResx", TraceEventType.Warning.ToString());
                Trace.WriteLine("Exception Stack: " + ex.StackTrace);
            }

            return StrValue;
        }

        /// <summary>
        /// This only drops the cached instance, so the next Get builds a new one. Call
        /// CloseResources first to release the file.
        /// </summary>
        public static void CloseLocalizationInstance()
        {
            if (localizationSupport != null)
            {
                localizationSupport = null;
            }
        }
    }
}
namespace DisplayMessage {
//
// Summary:
//     Specifies which buttons the message box shows.
public enum DisplayMessageBoxButton
{
    //
    // Summary:
    //     Displays the OK button.
    OK = 0,
    //
    // Summary:
    //     Displays Yes and No buttons.
    YesNo = 4
}

    /// <summary>
    /// Maps the message box icon to MessageBoxImage enum.
    /// </summary>
    /// <remarks>
    /// These enum values map directly to the MessageBoxImage values.
    /// </remarks>
public enum DisplayMessageBoxImage
{
    /// <summary>
    /// These values match the MessageBoxImage values, so a value can be cast across directly.
    /// </summary>
    None = 0,
    Error = 16, // 0x00000010
    Warning = 48, // 0x00000030
    Information = 64, // 0x00000040
}
}
