/*
 * Holds one prerequisite's name, ini section, owner GUID, location, ini file path and localization
 * flag. The full constructor sets all of them and they are exposed read-only; the parameterless
 * constructor leaves each at its default. GetReferenceWinner acts only when ChooseBy equals this
 * entry's name. It works out which ini file or folder to read, falling back through an alternate
 * install folder and then a folder beside the state's XML file. It then checks the entry's section
 * with CheckPrereqIniFile and reports whether that section's prerequisites are all met. It reads
 * the shared state table but does not write to it.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using IxtaVan;

namespace IxtaVan
{
    /// <summary>
    /// Use one instance of this type --the first and pass the instance around hence by passed as
    /// reference rather than passing by value.
    /// </summary>
    [Serializable]
    public class PrerequisitesMap
    {
        string PrereqName;

        string PrereqSectionName;

        string OwnerGuid;

        bool LocalizedPrereq;

        /// <summary>
        /// Where it is located e.g \\VCredist_x86.exe
        /// </summary>
        string PrereqLoc;

        /// <summary>
        /// GetReferenceWinner tests this path with File.Exists and takes its directory, so a null
        /// value makes that method throw.
        /// </summary>
        string iniFilePath;

        
        public PrerequisitesMap() { }

        public PrerequisitesMap(string prereqName, string prereqSectionName, 
                           string prereqOwnerGuid ,string prereqLocation , 
                           string IniFilePath ,
                           bool IsLocalizedPrereq  )
        {
            this.PrereqName = prereqName;
            this.PrereqSectionName = prereqSectionName;
            this.OwnerGuid = prereqOwnerGuid;
            this.PrereqLoc = prereqLocation;
            this.iniFilePath = IniFilePath;
            this.LocalizedPrereq = IsLocalizedPrereq;  

        }

        public string PrereqIniFilePath
        {
            get
            {
                return this.iniFilePath;
            }

        }

        public string PrereqLocation
        {
            get
            {
                return this.PrereqLoc;
            }

        }
        /// <summary>
        /// Resides in one or many installers
        /// </summary>
        public string PrerequisiteName
        {
            get
            {
                return this.PrereqName;
            }

        }

        /// <summary>
        /// resides in one installer only
        /// </summary>
        public string PrerequisiteSectionName
        {
            get
            {
                return this.PrereqSectionName;
            }

        }

        public string PrereqOwnerGuid
        {
            get
            {
                return this.OwnerGuid;
            }

        }

        public bool IsLocalizedPrereq
        {
            get
            {
                return this.LocalizedPrereq;
            }
        }

        /// <summary>
        /// Gets the prereq that specifies this prereq in the ini
        /// </summary>
        /// <param name="ChooseBy"></param>
        /// <param name="bFoundSection"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool GetReferenceWinner(string ChooseBy, ref bool bFoundSection, Hashtable state)
        {
            // PrereqMap ends up as either this instance or null; on a name mismatch all file work
            // is skipped and the method only traces and returns false.
            PrerequisitesMap PrereqMap = null;

            // String equality here is ordinal and case-sensitive, so "VCRedist" does not match
            // "vcredist".
            if ( this.PrereqName == ChooseBy )
            {
                PrereqMap = this;
            }

            if (PrereqMap != null)
            {
                string section = PrereqMap.PrereqIniFilePath; 

                // With a separator present, section becomes the directory part, so on Windows
                // "C:\Media\prereq.ini" gives "C:\Media"; without one the path is kept whole.
                if (section.IndexOf(Path.DirectorySeparatorChar) >= 0)
                {
                    section = section.Substring(0, PrereqMap.PrereqIniFilePath.LastIndexOf(Path.DirectorySeparatorChar));
                }

                // When the ini file is missing, the alternate install folder joined with
                // PrereqLocation is tried first, then the DVD_CD_SUPPORT folder beside the state's
                // XML file. File.Exists returns false for a directory, so an empty alternate
                // folder also leads to the second choice.
                if (File.Exists(PrereqMap.PrereqIniFilePath) == false)
                {

                     //find the actual installer part specified in the Exe's ini

                    String AlternateInstallLocation = ArpEntries.GetInstallFolder(state[StateConstants.MAINPRODUCTGUID] as string, StateConstants.ALTERNATE_INSTALL_MEDIA_PATH );
                    if (String.IsNullOrEmpty(AlternateInstallLocation) == false)
                    {
                        section = System.IO.Path.Combine(AlternateInstallLocation, this.PrereqLocation);
                    }
                    if (File.Exists(section) == false)
                    {
                        string xlmFile;
                        // Without a string under XMLFILE, GetDirectoryName returns null and
                        // Path.Combine throws ArgumentNullException.
                        xlmFile = Path.GetDirectoryName(state[StateConstants.XMLFILE] as string);  

                       xlmFile= Path.Combine(xlmFile,StateConstants.DVD_CD_SUPPORT);
                        section = System.IO.Path.Combine(xlmFile, this.PrereqLocation);
                    }
                }

                //-- now that we have sucessfuly loaded the location of the prereq ini lets continue --


                CheckPrereqIniFile  prereq = new CheckPrereqIniFile(section, false);
                // A negative result means the section was not found, and bFoundSection then keeps
                // the caller's value.
                int retVal = prereq.CheckSection(PrereqMap.PrerequisiteSectionName);
                if (retVal < 0)
                {
                    Trace.WriteLine("Reference ChooseBy " + ChooseBy + "Cannot find chooseby section" ,TraceEventType.Information.ToString());
                    return false;
                }
                // Set before the prerequisite test, so a caller can tell a found but unmet section
                // (flag true, result false) from a missing one (flag unchanged, result false).
                bFoundSection = true;

                if (prereq.MeetsAllPrereq)
                {
                    Trace.WriteLine("Reference ChooseBy " + ChooseBy + "found", TraceEventType.Information.ToString());
                    return true;
                }
                else
                {
                    Trace.WriteLine("Reference ChooseBy " + ChooseBy + "does not met all prerequisites", TraceEventType.Information.ToString());
                    return false;
                }

            }
            else
            {
                Trace.WriteLine("Reference PrerequisiteMap doesn't Found for " + ChooseBy , TraceEventType.Information.ToString());
            }

            // Reached only on a name mismatch; true is returned only when the name matches, the
            // section is found and all its prerequisites are met.
            return false ;

        }
        
    }
}
