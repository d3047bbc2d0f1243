/*
 * Keeps the string key/value stores that an install run reads and writes, plus small holders for
 * MSI result codes, DVD feature data and prerequisite references. ManageInstallProperties and
 * ManageUserProperties each wrap a private Hashtable. Their public Store methods add or replace an
 * entry and report whether it already existed, and the explicit interface methods forward straight
 * to the public ones, so both paths share one table. PreInstallFeatureNode fills its DVD fields
 * from XML attributes and tracks features whose status was set false as a comma list.
 * PrerequisitesMap works out which prerequisite INI file to open, falling back through two other
 * folders, and asks CheckPrereqIniFile whether a section exists and is satisfied.
 */
using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace IxtaVan
{

    /// <summary>
    /// This class will be used to manage install time properties 
    /// User properties are present in the class userproperties below.
    /// </summary>
    [DataContract()]
    public class ManageInstallProperties : ISIWWInstallInterface
    {
        private Hashtable SharedState;
        /// <summary>
        /// Keyed by property name with string values; Hashtable's default key comparison is
        /// case-sensitive, so "Foo" and "foo" are separate entries.
        /// </summary>
        private Hashtable InstallProperties;

        [System.Security.SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public ManageInstallProperties(Hashtable _state)
        {
            SharedState = _state;
            InstallProperties = new Hashtable();
        }

        /// <summary>
        /// Returns true when an existing entry was replaced and false when a new one was added;
        /// e.g. storing "A" twice returns false, then true, and the second value wins. A null name
        /// throws from ContainsKey before the logging check runs.
        /// </summary>
        public bool StoreInstallProperty(string  propertyname, string propertyvalue)
        {
            bool bAlreadyContainsProperty;
            if (InstallProperties.ContainsKey(propertyname))
            {


                // The pair is traced only when the lower-cased name contains neither the USERNAME
                // nor the USRCHECKED constant; matching names are still stored, just not traced.
                if (!(String.IsNullOrEmpty(propertyname)) && !propertyname.ToLower().Contains(StateConstants.USERNAME) && !propertyname.ToLower().Contains(StateConstants.USRCHECKED))
                    Trace.WriteLine("Updating  install property " + propertyname + " value is " + propertyvalue, TraceEventType.Information.ToString());
                // The indexer overwrites in place; Add would throw on the existing key, which is
                // why the two branches differ.
                InstallProperties[propertyname] = propertyvalue;
                bAlreadyContainsProperty = true;
            }
            else
            {
                if (!(String.IsNullOrEmpty(propertyname)) && !propertyname.ToLower().Contains(StateConstants.USERNAME) && !propertyname.ToLower().Contains(StateConstants.USRCHECKED))
                    Trace.WriteLine("Storing  install property " + propertyname + " value is " + propertyvalue, TraceEventType.Information.ToString());
                InstallProperties.Add(propertyname, propertyvalue);
                bAlreadyContainsProperty = false;
            }
            return bAlreadyContainsProperty;
        }

        /// <summary>
        /// This overload will be provided to turn off Trace logging when this method is 
        /// invoked during uninstalls.
        /// No propertyvalue associated with password should be logged for security reasons.
        /// </summary>
        /// <param name="propertyname"></param>
        /// <param name="propertyvalue"></param>
        /// <returns></returns>
        public bool StoreInstallProperty(string propertyname, string propertyvalue, bool bWriteLog)
        {
            // Same add-or-replace contract and return value as the two-argument overload, but
            // tracing depends only on bWriteLog with no name filtering, so callers pass false to
            // keep a value out of the trace.
            bool bAlreadyContainsProperty;
            if (InstallProperties.ContainsKey(propertyname))
            {
                if (bWriteLog)
                    Trace.WriteLine("Updating  install property " + propertyname + " value is " + propertyvalue, TraceEventType.Information.ToString());
                InstallProperties[propertyname] = propertyvalue;
                bAlreadyContainsProperty = true;
            }
            else
            {
                if (bWriteLog)
                    Trace.WriteLine("Storing  install property " + propertyname + " value is " + propertyvalue, TraceEventType.Information.ToString());
                InstallProperties.Add(propertyname, propertyvalue);
                bAlreadyContainsProperty = false;
            }
            return bAlreadyContainsProperty;
        }

        /// <summary>
        /// Presence test only: a key stored with a null value still counts as present.
        /// </summary>
        public bool GotProperty(string propertyname)
        {
            return InstallProperties.ContainsKey(propertyname);
        }

        /// <summary>
        /// Yields null both for a missing key and for a key whose stored value is null, so callers
        /// that must tell these apart need GotProperty first.
        /// </summary>
        public string GetInstallProperty(string propertyname)
        {
            if (InstallProperties.ContainsKey(propertyname))
                return InstallProperties[propertyname] as string;
            else
                return null;
        }

        /// <summary>
        /// Snapshot of the current keys in Hashtable enumeration order, which is not insertion
        /// order; later stores do not change the returned array.
        /// </summary>
        private string[] PropertyNames()
        {
            List<string> theList = new List<string>();
            foreach (DictionaryEntry dse in InstallProperties)
            {
                theList.Add(dse.Key.ToString());
            }
            return theList.ToArray();
        }
        /// <summary>
        /// The explicit interface members only forward to the public methods, so interface callers
        /// and direct callers see the same table.
        /// </summary>
        [System.Security.SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        string ISIWWInstallInterface.GetInstallAttribute(string  AttributeName)
        {
            return GetInstallProperty(AttributeName);
        }
        [System.Security.SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        bool ISIWWInstallInterface.IsAttributeSet(string  AttributeName)
        {
            return GotProperty(AttributeName);
        }

        [System.Security.SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]

        string[] ISIWWInstallInterface.EnumAttributes()
        {
            return PropertyNames();
        }
    }

    /// <summary>
    /// Handles all user properties used to configure SI seemlessly.
    /// </summary>
    [DataContract()]
    public class ManageUserProperties :ISIWWUserInterface
    {
        private Hashtable m_shared;
        /// <summary>
        /// Separate table from the install properties; one name may hold different values in each.
        /// </summary>
        private Hashtable UserProperties;

        [System.Security.SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public ManageUserProperties(Hashtable _state)
        {
            m_shared = _state;
            UserProperties = new Hashtable();
        }

        /// <summary>
        /// Mirrors StoreInstallProperty: true means replaced, false means added, with the same
        /// USERNAME/USRCHECKED trace filter applied to the name.
        /// </summary>
        public bool StoreUserProperty(string propertyname, string propertyvalue)
        {
            bool bAlreadyContainsProperty;
            if (UserProperties.ContainsKey(propertyname))
            {
                if (!(String.IsNullOrEmpty(propertyname)) && !propertyname.ToLower().Contains(StateConstants.USERNAME)
                    && !propertyname.ToLower().Contains(StateConstants.USRCHECKED))
                    Trace.WriteLine("Updating user property " + propertyname + " value is " + propertyvalue, TraceEventType.Information.ToString());
                UserProperties[propertyname] = propertyvalue;
                bAlreadyContainsProperty = true;
            }
            else
            {
                if (!(String.IsNullOrEmpty(propertyname)) && !propertyname.ToLower().Contains(StateConstants.USERNAME)
                  && !propertyname.ToLower().Contains(StateConstants.USRCHECKED))
                    Trace.WriteLine("Storing user property " + propertyname + " value is " + propertyvalue, TraceEventType.Information.ToString());
                UserProperties.Add(propertyname, propertyvalue);
                bAlreadyContainsProperty = false;
            }
            return bAlreadyContainsProperty;
        }

        /// <summary>
        /// Overload to handle Trace logs
        /// </summary>
        /// <param name="propertyname"></param>
        /// <param name="propertyvalue"></param>
        /// <returns></returns>
        public bool StoreUserProperty(string propertyname, string propertyvalue, bool bWriteLog)
        {
            // Tracing is controlled only by the flag, with no name filter; otherwise identical to
            // the two-argument overload.
            bool bAlreadyContainsProperty;
            if (UserProperties.ContainsKey(propertyname))
            {
                if (bWriteLog)
                    Trace.WriteLine("Updating user property " + propertyname + " value is " + propertyvalue, TraceEventType.Information.ToString());
                UserProperties[propertyname] = propertyvalue;
                bAlreadyContainsProperty = true;
            }
            else
            {
                if (bWriteLog)
                    Trace.WriteLine("Storing user property " + propertyname + " value is " + propertyvalue, TraceEventType.Information.ToString());
                UserProperties.Add(propertyname, propertyvalue);
                bAlreadyContainsProperty = false;
            }
            return bAlreadyContainsProperty;
        }

        /// <summary>
        /// The Hashtable indexer returns null for a missing key rather than throwing, so this gives
        /// the same null-on-absent result as GetInstallProperty without a ContainsKey check; a null
        /// keyname still throws.
        /// </summary>
        public string GetUserProperty(string keyname)
        {
            return UserProperties[keyname] as string;
        }

        public bool GotProperty(string keyname)
        {
            return UserProperties.ContainsKey(keyname);
        }

        [System.Security.SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        string ISIWWUserInterface.GetUserAttribute(string  AttributeName)
        {
            return GetUserProperty(AttributeName);
        }

        [System.Security.SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        bool ISIWWUserInterface.SetUserAttribute(string  AttributeName, string  AttributeValue)
        {
            // Passes the store result back, so true tells the interface caller that an existing
            // value was overwritten.
            return StoreUserProperty(AttributeName, AttributeValue);
        }

        [System.Security.SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        bool ISIWWUserInterface.IsAttributeSet(string  AttributeName)
        {

            return GotProperty(AttributeName);
        }

        bool ISIWWUserInterface.SetUserAttribute(string AttributeName, string AttributeValue, bool bWriteLog)
        {
            return StoreUserProperty(AttributeName, AttributeValue, bWriteLog);
        }
    }

    /// <summary>
    /// Holds the result code of an MSI.dll call.
    /// HelpLink http://msdn.microsoft.com/en-us/library/aa372871.aspx
    /// </summary>
    public class MsiResult
    {
        /// <summary>
        /// Raw MSI return code; set only through the constructor and read-only afterwards.
        /// </summary>
        private uint resultval;
        public uint Result
        {
            get
            {
                return resultval;
            }
        }
        public MsiResult(uint _val)
        {
            resultval = _val;
        }
    }

    
    [DataContract()]
    public class PreInstallFeatureNode
    {
        /// <summary>
        /// The constructor fills name, featList, DVDname and productId. DVDDescription, DVDVersion,
        /// mainproductid, responseFilePath and the two folder fields stay null until SetDVDInfo
        /// supplies them, and DVDFeatures until SetDVDFeatures.
        /// </summary>
        public string name;
        public string DVDname;
        public string DVDDescription;
        public string DVDVersion;
        public string DVDFeatures;
        public string featList;
        public string mainproductid;
        public string productId;
        public string responseFilePath;
        public string CustomInstallFolder;
        public string SRegInstallDir;
        /// <summary>
        /// Scratch slot reused for each attribute lookup in SetDVDInfo; afterwards it holds
        /// whichever attribute was found last.
        /// </summary>
        XmlNode  xnode;
        /// <summary>
        /// Names of features whose status was last set to false; each name appears at most once.
        /// </summary>
        ArrayList Feat_Status = new ArrayList();

        public PreInstallFeatureNode(string name, string featurelist, string DVD, string prodctId)
        {
            this.name = name;
            this.featList = featurelist;
            this.DVDname = DVD;
            this.productId = prodctId;
        }

        /// <summary>
        /// This function sets the DVD Info fields for each preinstall feature node.
        /// </summary>
        /// <param name="xn"></param>
        public void SetDVDInfo(XmlNode xn)
        {
            // XmlNode.Attributes is null for nodes other than elements, and then nothing is set.
            // Each attribute is optional, and a missing one keeps the field's previous value, so
            // repeated calls overwrite only what the new node supplies.
            XmlAttributeCollection xac = xn.Attributes;

            if (xac != null)
            {
                xnode = xac.GetNamedItem("description");
                if(xnode != null)
                this.DVDDescription = xnode.Value.ToString();

                xnode = xac.GetNamedItem("version");
                if(xnode != null)
                 this.DVDVersion = xnode.Value.ToString();

                xnode = xac.GetNamedItem("mainproductid");
                if(xnode != null)
                 this.mainproductid = xnode.Value.ToString();

                xnode = xac.GetNamedItem("responsefile");
                if(xnode != null)
                    this.responseFilePath = xnode.Value.ToString();

                xnode = xac.GetNamedItem("custominstallfolder");
                if (xnode != null)
                    this.CustomInstallFolder = xnode.Value;

                xnode = xac.GetNamedItem("sreginstalldir");
                if (xnode != null)
                    this.SRegInstallDir = xnode.Value;
            }
        }

        /// <summary>
        /// Example: false for "A", false for "B", then true for "A" leaves only "B" in the list;
        /// repeating a status already recorded changes nothing.
        /// </summary>
        public void setFeatureStatus(string FeatureName, bool status)
        {
            if (status)
            {
                if (Feat_Status.Contains(FeatureName))
                    Feat_Status.Remove(FeatureName);
            }
            else
            {
                if (!Feat_Status.Contains(FeatureName))
                    Feat_Status.Add(FeatureName);
            }
        }

        /// <summary>
        /// Example: starting from null, "X" gives "X", then "Y" gives "X,Y", and "X" again leaves
        /// it unchanged; the test is a Contains check on the whole joined text.
        /// </summary>
        public void SetDVDFeatures(string FeatureList)
        {
            //for cascaded installers we need to sometimes reuse the preinstall structures
            //so we make sure we don't overwrite feature lists. This feature will only work on cascaded installers.
            if (this.DVDFeatures == null)
                this.DVDFeatures = FeatureList;
            else
                if (!this.DVDFeatures.Contains(FeatureList))
                    this.DVDFeatures = this.DVDFeatures + "," + FeatureList;
        }

        /// <summary>
        /// Joins Feat_Status with commas in list order, e.g. B then C gives "B,C"; an empty list
        /// gives null, not an empty string.
        /// </summary>
        public string GetFeatureList()
        {
            string strFeatureList = null;
            foreach (string s in Feat_Status)
            {
                if (strFeatureList != null)
                    strFeatureList = strFeatureList + "," + s;
                else
                    strFeatureList = s;
            }
            return strFeatureList;

        }


    }


    [DataContract()]
    public class PrerequisitesMap
    {
        /// <summary>
        /// All fields are set by the six-argument constructor and exposed read-only through the
        /// properties below; the parameterless constructor leaves them null and false.
        /// </summary>
        string PrereqName;
        string PrereqSectionName;
        string OwnerGuid;
        bool LocalizedPrereq;
        string PrereqLoc;
        string iniFilePath;
        public PrerequisitesMap()
        {

        }

        public PrerequisitesMap(string prereqName,string prereqSectionName, string prereqOwnerGuid, 
            string prereqLocation, string IniFilePath, bool IsLocalizedPrereq)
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

        public string PrerequisiteName
        {
            get
            {
                return this.PrereqName;
            }
        }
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
        /// Only this instance is considered: if its name differs from ChooseBy, the method returns
        /// false and leaves bFoundSection untouched. Otherwise, false with bFoundSection set true
        /// means the section exists but its prerequisites are unmet, and false with the flag
        /// unchanged means the section was not found.
        /// </summary>
        public bool GetReferenceWinner(string ChooseBy, ref bool bFoundSection, Hashtable state)
        {
            PrerequisitesMap targetprereqmap=null;

            if (this.PrereqName == ChooseBy)
                targetprereqmap = this;

            



            if (targetprereqmap != null)
            {


                string inifilepath=targetprereqmap.PrereqIniFilePath;
                // When the stored path contains a separator, only the part before the last
                // separator is kept, so a directory path followed by a file name is reduced to the
                // directory.
                if(inifilepath.IndexOf(Path.DirectorySeparatorChar) >=0)
                {
                        inifilepath = inifilepath.Substring(0,targetprereqmap.PrereqIniFilePath.LastIndexOf(Path.DirectorySeparatorChar));
                }

                // When the stored INI file is missing, a path is rebuilt from PrereqLocation. It
                // is tried first under the product's alternate install media folder found through
                // ArpEntries, and if that file does not exist either, under the DVD_CD_SUPPORT
                // subfolder beside the XML file held in state.
                if(!File.Exists(targetprereqmap.PrereqIniFilePath))
                {
                    // The product is looked up by the MAINPRODUCTGUID entry of the shared state; a
                    // null or empty folder skips this candidate and leaves the trimmed path for
                    // the next existence test.
                    string instdir = ArpEntries.GetInstallFolder(state[StateConstants.MAINPRODUCTGUID] as string,StateConstants.ALTERNATE_INSTALL_MEDIA_PATH);
                    if(!string.IsNullOrEmpty(instdir))
                    {
                        inifilepath = Path.Combine(instdir,targetprereqmap.PrereqLocation);
                    }
                    if(!File.Exists(inifilepath))
                    {
                        // Last fallback; the resulting path is handed on without a further
                        // existence check.
                        inifilepath = Path.Combine(Path.Combine(Path.GetDirectoryName(state[StateConstants.XMLFILE] as string),StateConstants.DVD_CD_SUPPORT),targetprereqmap.PrereqLocation);
                    }
                }

                CheckPrereqIniFile chkprereqini = new CheckPrereqIniFile(inifilepath,false);

                // A negative result is read as the section being absent; zero or above means it
                // was found.
                int iRes = chkprereqini.CheckSection(targetprereqmap.PrerequisiteSectionName);
                                 

                if (iRes < 0 )
                {
                    Trace.WriteLine("Reference ChooseBy " + ChooseBy + " Cannot find chooseby section", TraceEventType.Information.ToString());
                    return false;
                }


                // Set only after the section lookup succeeds, so callers can distinguish a missing
                // section from one whose prerequisites are unmet.
                bFoundSection = true;

                if (!chkprereqini.MeetsAllPrereq)
                {
                    Trace.WriteLine("Reference ChooseBy " + ChooseBy + " does not met all prerequisites", TraceEventType.Information.ToString());
                    return false;
                }
                else
                {
                  
                    Trace.WriteLine("Reference ChooseBy " + ChooseBy + " found", TraceEventType.Information.ToString());
                    return true;
                }
            }
            else
            {
                Trace.WriteLine("Reference PrerequisiteMap doesn't Found for " + ChooseBy, TraceEventType.Information.ToString());


                return false;
            }
        }
    }

    /// <summary>
    /// Class to hold switches to be used per prereq
    /// </summary>
    [DataContract()]
    public class PrerequisiteSwitches
    {
        /// <summary>
        /// Default prerequisite name plus any alternates passed as trailing arguments; calling with
        /// no alternates stores a zero-length array.
        /// </summary>
        string defaulPrereq;
        string[] prerequisites;

        public PrerequisiteSwitches(string defPrereq, params string[] arguments)
        {
            this.defaulPrereq = defPrereq;
            this.prerequisites = arguments;
        }

        public string DefaultPrerequiste
        {
            get
            {
                return this.defaulPrereq;
            }
        }

        /// <summary>
        /// Returns the stored array itself, so changes a caller makes to its elements are visible
        /// through this object.
        /// </summary>
        public string[] AlternatePrerequistes
        {
            get
            {
                return this.prerequisites;
            }
        }

    }

    [DataContract()]
    public class PreSpecifiedFeatures 
    {
        /// <summary>
        /// Names are held as keys mapping to themselves; Add ignores a name already present, so
        /// Count is the number of distinct names.
        /// </summary>
        public void Add(string Feature)
        {
            if (!FeatureList.Contains(Feature))
                FeatureList.Add(Feature, Feature);
        }

        public bool ContainsFeature(string featurename)
        {
            return FeatureList.ContainsKey(featurename);
        }

        public int Count
        {
            get
            {
                return FeatureList.Count;
            }
        }


        /// <summary>
        /// The only member in this file marked DataMember, so it is the state a data contract
        /// serializer writes for this class.
        /// </summary>
        [DataMember]
        private Hashtable FeatureList = new Hashtable();

    }
}
