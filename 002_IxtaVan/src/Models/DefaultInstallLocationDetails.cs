/*
 * Works out a default install path from a few settings: an optional drive root taken from the
 * system folder, an optional Environment.SpecialFolder name, a relative Location and an
 * environment-variable switch. GetFilePath combines them in a fixed priority: special folder
 * first, then drive root, then Location alone, tracing each step. The two GUID properties are
 * carried along but take no part in the calculation.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace IxtaVan.Models
{
    public class DefaultInstallLocationDetails
    {
        #region datamemebers
        private bool osdrive;
        private string specialfolder;
        private string location;
        private string oldmsiguid;
        private string componetProductGuid;
        private bool expandEnvironmentVariable; 
        #endregion
        public DefaultInstallLocationDetails()
        {

        }



        /// <summary>
        /// SpecialFolder
        /// </summary>
        public string SpecialFolder
        {
            get { return specialfolder; }
            set { specialfolder = value; }

        }

        /// <summary>
        /// Location
        /// </summary>
        public string Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// CheckforOSDrive
        /// </summary>
        public bool CheckforOSDrive
        {
            get { return osdrive; }
            set { osdrive = value; }
        }


        /// <summary>
        /// OldMsiGuid
        /// </summary>
        public string OldMsiGuid
        {
            get { return oldmsiguid; }
            set { oldmsiguid = value; }

        }

        public string ComponetProductGuid
        {
            get { return componetProductGuid; }
            set { componetProductGuid = value; }
        }

        /// <summary>
        /// Property ExpandEnvironmentVariable
        /// </summary>
        public bool ExpandEnvironmentVariable
        {
            get { return expandEnvironmentVariable; }
            set { expandEnvironmentVariable = value; }
        }

        public string GetFilePath()
        {
            string filePath = string.Empty;
            string completeFilePath = string.Empty;

            string osdrivepath = string.Empty;

            Trace.WriteLine("Getting the default file path ", TraceEventType.Information.ToString());
            // Path.GetPathRoot of the system folder gives the drive root, for example C:\ for
            // C:\Windows\System32.
            if (this.CheckforOSDrive)
            {
                Trace.WriteLine("Checking for OS Drive ", TraceEventType.Information.ToString());
                osdrivepath = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                Trace.WriteLine("OS Drive path is " + osdrivepath, TraceEventType.Information.ToString());
            }

            // The name is compared case-insensitively against every SpecialFolder enum name, so
            // programfiles matches ProgramFiles; an unknown name leaves filePath empty.
            if (!string.IsNullOrEmpty(this.SpecialFolder))
            {
                Trace.WriteLine("Getting for specialfolder " + this.specialfolder, TraceEventType.Information.ToString());

                foreach (Environment.SpecialFolder folder in Enum.GetValues(typeof(Environment.SpecialFolder)))
                {

                    
                    string val = folder.ToString();
                    string folderpath = Environment.GetFolderPath(folder);

                    if (this.specialfolder.Equals(val, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Trace.WriteLine("Specialfolder path is " + folderpath, TraceEventType.Information.ToString());
                        // If the matched folder does not exist on this machine, GetFolderPath
                        // returns an empty string and the code then behaves as if no special
                        // folder matched.
                        filePath = folderpath;
                        break;
                    }
                }

            }

            // The special folder path is already rooted, so Path.Combine returns it unchanged: C:\
            // combined with C:\Program Files still gives C:\Program Files. The drive root
            // therefore only matters on the branch below.
            if (!string.IsNullOrEmpty(filePath) && !string.IsNullOrEmpty(osdrivepath))
            {
                filePath = Path.Combine(osdrivepath, filePath);
                Trace.WriteLine("Check for  osdrivepath is set and path is " + filePath, TraceEventType.Information.ToString());
            }


            if (!string.IsNullOrEmpty(filePath))
            {

                // Example: special folder ProgramFiles with Location Tools\App gives C:\Program
                // Files\Tools\App; an empty Location returns the folder itself.
                if (!string.IsNullOrEmpty(this.Location))
                {
                    completeFilePath = Path.Combine(filePath, this.Location);
                }
                else
                {
                    completeFilePath = filePath;
                }

                Trace.WriteLine("Complete file path is " + completeFilePath, TraceEventType.Information.ToString());
            }
            else if (!string.IsNullOrEmpty(osdrivepath))
            {
                Trace.WriteLine("Check for  osdrivepath is set ", TraceEventType.Information.ToString());
                // Only the drive root is known here, so Location Tools\App becomes C:\Tools\App;
                // Location must not be null because Path.Combine rejects null.
                completeFilePath = Path.Combine(osdrivepath, this.Location);
                Trace.WriteLine("Complete file path is " + completeFilePath, TraceEventType.Information.ToString());
            }
            else
            {
                // Expansion writes back into Location, so the property keeps the expanded text
                // after this call; for example %SystemDrive%\Tools becomes C:\Tools.
                if (this.ExpandEnvironmentVariable)
                {
                    Trace.WriteLine("ExpandEnvironmentVariable is true. So getting the location for " + this.Location, TraceEventType.Information.ToString());
                    this.Location = Environment.ExpandEnvironmentVariables(this.Location);
                }

                // With no special folder and no drive root, Location is returned as it is, which
                // can be null or a relative path when nothing else was set.
                completeFilePath = this.Location;
                Trace.WriteLine("Complete file path is " + completeFilePath, TraceEventType.Information.ToString());
            }

            Trace.WriteLine("returned file path is " + completeFilePath, TraceEventType.Information.ToString());
            return completeFilePath;


        }
    }
}
