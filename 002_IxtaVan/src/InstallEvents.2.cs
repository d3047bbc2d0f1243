namespace IxtaVan
{    
    using System;
    using System.Windows;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;
    using System.Text;
    using System.Collections;

    /// <summary>
    /// Builds the lists of programs to run for install, uninstall and feature change events
    /// described in the setup xml.
    /// </summary>
    public class InstallEvents
    {
        /// <summary>
        /// Event kinds a setup.xml event can be matched against; None is the starting value, so a
        /// request or entry left at None matches only another None.
        /// </summary>
        public enum InstallEventType
        {
            EventInstall,
            EventUninstall,
            EventFeatureAdd,
            EventFeatureRemove,
            None
        }

        /// <summary>
        /// When a matching event runs relative to its install step; "install" entries are always
        /// AfterEvent and "uninstall" entries always BeforeEvent.
        /// </summary>
        public enum InstallEventTime
        {
            BeforeEvent,
            AfterEvent,
            None
        };

        private InstallEventType ReqType = InstallEventType.None;
        private InstallEventTime ReqWhen = InstallEventTime.None;
        private Hashtable props;
        /// <summary>
        /// Product code mapped to the list of changed feature names for that product; it may be
        /// null when the state has no such entry.
        /// </summary>
        private SortedList<string, ArrayList> Changed;       
        private ReportErrors re;
        /// <summary>
        /// Compared against an upper-cased component GUID in AreWeRunningConfigurator, so this
        /// value has to stay upper case to match.
        /// </summary>
        private const string configuratorcomponentguid = "{744DCD87-115D-482A-9B67-EAC1942ECF8A}";

        public static string ConFiguratorComponentGuid
        {
            get
            {
                return configuratorcomponentguid;
            }
        }

        /// <summary>
        /// Stores the hashtable and Changed featurs SortedList in Private variables
        /// </summary>
        public InstallEvents(Hashtable _state, InstallEventType _reqeventtype, InstallEventTime _reqentrytime)
        {
            props = _state;
            ReqType = _reqeventtype;
            ReqWhen = _reqentrytime;

            if (ReqType == InstallEventType.EventFeatureRemove || ReqType == InstallEventType.EventUninstall)
            {
                Changed = props[StateConstants.FEATURESREMOVEDPERMSI] as SortedList<string, ArrayList>;
            }
            else
            {
                Changed = props[StateConstants.FEATURESADDEDPERMSI] as SortedList<string, ArrayList>;
            }

            re = props[StateConstants.REPORTERRORS] as ReportErrors;          
        }

        /// <summary>
        /// If the command line is too long while calling setup,
        /// we have to write out to a file, then read the file in from configurator.
        /// </summary>
        /// <param name="ActualCommandLine"></param>
        public static string BuildandWriteConfigRebootCommandLine(string ActualCommandLine)
        {
            string ProgramDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The file name is built from the time down to the second with a 12-hour clock, so two
            // calls in the same second, or twelve hours apart in the same minute and second, write
            // to the same file and the later one overwrites it.
            string MyFileName = "Cfg" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt";
            string MyFilePath = Path.Combine(ProgramDataFolder, MyFileName);
            using (StreamWriter WritefileForReadingAtCfg = new StreamWriter(MyFilePath))
            {
                WritefileForReadingAtCfg.WriteLine(ActualCommandLine);
                WritefileForReadingAtCfg.Flush();
                // The caller gets "loadfile=" followed by the full path and passes that in place
                // of the long command line.
                return "loadfile=" + MyFilePath;
            }
        }


        //If there are multiple instances of ,the feature in the command line .. Concatenate it.
        //Observation:  /f "A","B","C" && /f "X","Y" - is converted to /f "A","B","C","X","Y"
        public static string GenerateConfiguratorCmd(string ConsolidateCmd)
        {
            // Returns the input unchanged when there is no "&&"; a null input throws here.
            if (ConsolidateCmd.Contains("&&"))
            {
                int AndIndex = ConsolidateCmd.IndexOf("&&");
                string KeyWord = "/feature=";
                int keyWordLength = KeyWord.Length;

                string localFeatureString = string.Empty;
                string resultFeatureString = string.Empty;
                string FirstItem = ConsolidateCmd.Substring(0, AndIndex); //We don't need to add this item
                string AmbersandPart = ConsolidateCmd.Substring(AndIndex); //With quotes  &&  /f "A","B","C" are fine
                int KeywordPos = AmbersandPart.IndexOf(KeyWord);
                int EndPos;
                // The loop tests for a value above zero because the remaining text always starts
                // with "&&", so a match at index 0 cannot occur.
                while (KeywordPos > 0)
                {
                    AmbersandPart = AmbersandPart.Substring(KeywordPos); //Substring from /feature=
                    // Each /feature= value has to be followed by " /". Without it EndPos is -1 and
                    // Substring throws.
                    EndPos = AmbersandPart.IndexOf(" /");  //Find first occurence of end of options
                    localFeatureString = AmbersandPart.Substring(0, EndPos); //this will contain /feature= "A","B","C"
                    //remove keyword /feauture=
                    localFeatureString = localFeatureString.Substring(keyWordLength); //Only "A","B","C" remains
                    // Drops the first and last character, which assumes the value is wrapped in
                    // quotes. A value shorter than two characters throws.
                    localFeatureString = localFeatureString.Substring(1, localFeatureString.Length - 2); //Remove quotes
                    localFeatureString = localFeatureString + "\",\"" ;  //concatenate ,for next string
                    resultFeatureString = resultFeatureString + localFeatureString;
                    AmbersandPart = AmbersandPart.Substring(EndPos); //Exclude the feature part
                    KeywordPos = AmbersandPart.IndexOf(KeyWord);  //Check for other occurences of /feature= option
                }
                // If the text before "&&" has no /feature=, the position is -1 and the insert
                // lands just after the first characters of that text.
                int PositionOfMainFeature = FirstItem.IndexOf(KeyWord);
                //Insert after the opening quote of the feature word.
                FirstItem = FirstItem.Insert(PositionOfMainFeature + keyWordLength + 1, resultFeatureString);
                return FirstItem;
            }
            return ConsolidateCmd; // Nothing special just return the string as is
        }

        //Compare Changed list of features with FeatureList attribute to see that they match
        //This is the case where the install event says that its dependant on a particular feature being changed
        //in featureadd or feature remove
        private bool IsFeatureChangeInFeatureList(string ProductCode, string FeatureList, InstallEventType WhatsGoingOn)
        {
            if (Changed == null)
            {
                Trace.WriteLine("  No features were changed for " + ProductCode + "- returning false", TraceEventType.Information.ToString());
                return false;
            }
            if (Changed.ContainsKey(ProductCode) == false)
            {
                Trace.WriteLine("The list of changed MSI features does not include this MSI product code " + ProductCode + "-  returning false", TraceEventType.Information.ToString());
                return false;
            }

            if (FeatureList == null)
            {
                Trace.WriteLine("   Feature list is null for " + ProductCode + " - returning true", TraceEventType.Information.ToString());
                return true;
            }  

            if(FeatureList.ToLower() == "all")
            {
                Trace.WriteLine("   Feature list is all for " + ProductCode + "- returning true", TraceEventType.Information.ToString());
                return true;
            }

            //Else check through ALL the list!!
            ArrayList al = Changed[ProductCode] as ArrayList;
            string[] FeatList = FeatureList.Split(',');
            foreach (string feat in FeatList)
            {
                string MyFeat = feat.Trim();
                foreach (object OuterFeature in al)
                {
                    string ChangedFeature = (OuterFeature as string).Trim();
                    Trace.WriteLine("   Comparing changed feature " + ChangedFeature + " with " + MyFeat, TraceEventType.Information.ToString());
                    if (ChangedFeature == MyFeat)
                    {
                        return true;  //found first time return true;
                    }
                }
            }
            return false; //Not found!
        }
        
        /// <summary>
        /// Reads an attribute from an install event
        /// </summary>
        /// <param name="eventatts"></param>
        /// <returns></returns>
        private string AttValue(XmlAttributeCollection eventatts, string attname, bool required)
        {
            // Returns null when the attribute is missing; a missing required attribute is also
            // reported through ReportErrors. Callers stop early on that null.
            XmlAttribute _attribute = eventatts[attname];
            if (_attribute == null)
            {
                if (required)
                {
                    string pagelost = String.Format("{0} \"{1}\" {2}", " The attribute", attname, "must be specified in an event");
                    string newpagelost = String.Format("{0} \"{1}\"", "The attribute ", attname);
                    re.ReportAnError(newpagelost + " " + Properties.Resources.IDS_EVENT_ATTRIBUTE_SPEC, pagelost);
                }

                return null;
            }

            return _attribute.Value.ToString();
        }

        /// <summary>
        /// Check to see if configurator is within the top level list. If yes- do some extra work later.
        /// </summary>
        /// <param name="thelist"></param>
        public bool AreWeRunningConfigurator(List<MsiProgramToRun> thelist)
        {
            if (thelist == null)
            {
                return false;
            }
            if (thelist.Count == 0)
            {
                return false;
            }
            foreach (MsiProgramToRun eachpr in thelist)
            {
                if (eachpr.ComponentGuid.ToUpper() == ConFiguratorComponentGuid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Create a new Reference programlist, here events go into the RunThese List
        /// </summary>
        /// <param name="FileLocation"></param>
        public void CreateReferenceProgramList(ref List<MsiProgramToRun> RunThese, string FileLocation)
        {
            string ReferencePath = null;

            //Work out Absolute path to Main product directory - all other products are reference from it.
            ReferencePath = System.IO.Path.GetFullPath(FileLocation);

            //Work out the folder for this product - all programs are assumed to be under this folder               
            string ReferenceParentFolder = null; //Product's root folder
            // Events here resolve their templates against this quoted folder rather than the
            // Install.CurrentXmlFolder property used for the main setup file.
            ReferenceParentFolder = System.IO.Path.GetDirectoryName(ReferencePath);
            //Get the longname variant along with inverted commas so that used in Process.Start
            ReferenceParentFolder = "\"" + ReferenceParentFolder + "\""; //Add inverted commas for longnames

            try
            {
                //Load an XML document using XmlDocument
                XmlDocument mydoc = new XmlDocument(); 
                if(File.Exists(ReferencePath))
                {
                    mydoc.Load(ReferencePath);
                    //Get events section from the XML and make a list of all the programs available
                    XmlNode root = mydoc.SelectSingleNode("mainproduct/events");
                    if (root == null)
                    {
                        Trace.WriteLine("InstallEvent: XML file " + Path.GetFileName(ReferencePath) + " doesn't have mainproduct/events node returned null", 
                            TraceEventType.Warning.ToString());
                        return;
                    }
                    //For all events in the XMl file - if they match the type of event and time of event go ahead and queue them to run later.
                    //Check attributes and check if the feature is part of the Changed features - allocated using FeatureDelta sorted list
                    //Check also the feature list to see if feature is part of the change- as specified.
                    foreach(XmlNode anevent in root.ChildNodes)
                    {
                        // Comments and text nodes under events are skipped.
                        if(XmlNodeType.Element == anevent.NodeType)
                        {
                            //get the current node attributes
                            XmlAttributeCollection eventatts = anevent.Attributes;

                            InstallEventType ThisEntryType = InstallEventType.None;
                            InstallEventTime ThisEntryTime = InstallEventTime.None;
                            string eprogram = null;
                            string efeaturelist = null;
                            string eproductcode = null;
                            string eprogramcmd = null;
                            String eventname = null;
                            String ewhen = null;
                            String ipropcmd = null;
                            String upropcmd = null;
                            String wait = null;
                            bool ShowWait = false;
                            
                            eventname = AttValue(eventatts, "name", true);
                            if (eventname == null)
                            {
                                // A missing required attribute ends the whole scan, and events
                                // after this one are never read.
                                return;
                            }
                            
                            eprogram = AttValue(eventatts, "program", true);
                            if(eprogram == null)
                            {
                                return;
                            }

                            //At this stage, if return to Reboot, we don't care to print an warning message.
                            bool bRebootIfRequired = false;
                            string theReboot = AttValue(eventatts, "rebootifrequired", false);
                            // Convert.ToBoolean accepts null as false, but any text other than
                            // "true" or "false" in any case throws a FormatException, which the
                            // outer catch swallows.
                            bRebootIfRequired = Convert.ToBoolean(theReboot);
                            if (theReboot == null)
                            {
                                bRebootIfRequired = false;
                            }

                            efeaturelist = AttValue(eventatts, "featurelist", false);
                            if (efeaturelist == null)
                            {
                                // An event with no feature list applies to any change to its
                                // product.
                                efeaturelist = "all";
                            }

                            wait = AttValue(eventatts, "wait", false);
                            eprogramcmd = AttValue(eventatts, "cmd", false);                            
                            ewhen = AttValue(eventatts, "when", false);

                            eproductcode = AttValue(eventatts, "productcode", true);
                            if (eproductcode == null)
                            {
                                return;
                            }

                            string eshowwait = AttValue(eventatts, "showwait", false);
                            if (eshowwait != null)
                            {
                                // Only "true" in any case turns the wait display on; every other
                                // value leaves it off.
                                ShowWait = eshowwait.ToLower() == "true" ? true : false;
                            }
                            
                            ipropcmd = AttValue(eventatts, "ipropcmd", false);

                            upropcmd = AttValue(eventatts, "upropcmd", false);
                            
                            //Work out if this is a candidate to run for this event
                            //Match attributes and Name to see if we have a match
                            if ("install" == eventname)
                            {
                                ThisEntryType = InstallEventType.EventInstall;
                                ThisEntryTime = InstallEventTime.AfterEvent;
                            }
                            else if ("uninstall" == eventname)
                            {
                                ThisEntryType = InstallEventType.EventUninstall;
                                ThisEntryTime = InstallEventTime.BeforeEvent;
                            }
                            else if ("featureadd" == eventname)
                            {
                                ThisEntryType = InstallEventType.EventFeatureAdd;
                                if (ewhen == null)
                                {
                                    string pagelost = "'when' must first be specified for feature add or remove";
                                    string newpagelost = re.ReportAnError(Properties.Resources.IDS_EVENT_FEATURE_ADD_REMOVE, pagelost);
                                    Trace.WriteLine("Feature add error " + eprogram + " " + newpagelost, TraceEventType.Information.ToString());
                                    // A feature event without "when" is reported and skipped, and
                                    // the scan goes on with the next event.
                                    continue;
                                }
                                // Any value other than "after" in any case, including a
                                // misspelling, counts as BeforeEvent.
                                ThisEntryTime = ewhen.ToLower() == "after" ?InstallEventTime.AfterEvent : InstallEventTime.BeforeEvent;
                            }
                            else if ("featureremove" == eventname)
                            {
                                ThisEntryType = InstallEventType.EventFeatureRemove;
                                if (ewhen == null)
                                {
                                    string pagelost = "'when' must first be specified for feature add or remove";
                                    string newpagelost = re.ReportAnError(Properties.Resources.IDS_EVENT_FEATURE_ADD_REMOVE, pagelost);
                                    Trace.WriteLine("Feature remove error " + eprogram + " " + newpagelost, TraceEventType.Information.ToString());
                                    continue;
                                }
                                ThisEntryTime = ewhen.ToLower() == "after" ? InstallEventTime.AfterEvent : InstallEventTime.BeforeEvent;
                            }
                            else
                            {                                
                                string pagelost = "Unrecognised type of event "  + eventname ;                                
                                // An unknown event name is reported but keeps the None type and
                                // time, so it can still match a request made with None.
                                re.ReportAnError(Properties.Resources.IDS_UNRECOGNISED_EVENT + " " + eventname, pagelost);
                            }

                            //Keep checking for each event in the event list
                            if (ThisEntryType == ReqType && ThisEntryTime == ReqWhen)
                            {
                                Trace.WriteLine("InstallEvent Candidate check in ref program list for " + eprogram + " and feature list " + efeaturelist,
                                    TraceEventType.Information.ToString());

                                bool answer = IsFeatureChangeInFeatureList(eproductcode, efeaturelist, ThisEntryType);
                                if (answer == true)
                                {
                                    bool bWait = true;
                                    ProgramInXml browseprogramxml = new ProgramInXml(mydoc, eprogram );
                                    Trace.WriteLine(eprogram + " is scheduled to run from ref program list",
                                        TraceEventType.Information.ToString());

                                    if (browseprogramxml.ValidEntry)
                                    {
                                        // A missing cmd attribute starts from an empty builder, so
                                        // the result can begin with the space added before the
                                        // template text.
                                        StringBuilder CommandLineProgram = new StringBuilder(eprogramcmd);

                                        //Take care of format strings
                                        if (ipropcmd != null)
                                        {
                                            //substitute items in string
                                            PropertyTemplating SubPropCmd = new PropertyTemplating(props, PropertyTemplating.PropertyType.InstallProperties);
                                            string ConvertedCommand = SubPropCmd.ResolveString(ipropcmd, ReferenceParentFolder);
                                            Trace.WriteLine("Install command line in ref program list " + ipropcmd + " resolved to " + ConvertedCommand, TraceEventType.Information.ToString());
                                            //arguments are always delimited by space
                                            CommandLineProgram.Append(" " + ConvertedCommand);                                                                                                
                                        }
                                        if (upropcmd != null)
                                        {
                                            //substitute items in string
                                            PropertyTemplating SubPropCmd = new PropertyTemplating(props, PropertyTemplating.PropertyType.UserProperties);
                                            string ConvertedCommand = SubPropCmd.ResolveString(upropcmd, ReferenceParentFolder);
                                            Trace.WriteLine("User command line in ref program list " + upropcmd + " resolved to " + ConvertedCommand, TraceEventType.Information.ToString());
                                            //arguments are always delimited by space
                                            CommandLineProgram.Append(" " + ConvertedCommand);                                                                                                
                                        }

                                        if (wait != null)
                                        {
                                            // Only the exact lowercase "no" turns waiting off; any
                                            // other value, including "No", keeps the default of
                                            // waiting.
                                            if (wait == "no")
                                            {
                                                bWait = false;
                                            }
                                        }

                                        //Adding Install Events to the Reference program list
                                        MsiProgramToRun msirun = new MsiProgramToRun(eprogram, browseprogramxml.ProductCode, browseprogramxml.ComponentCode,
                                                                                     CommandLineProgram.ToString(), bWait, ShowWait, bRebootIfRequired);
                                        RunThese.Add(msirun);
                                        
                                        Trace.WriteLine(eprogram + " has been added to the ref program list", TraceEventType.Information.ToString());
                                    }
                                }
                            }
                            //end candidate check
                        }

                    }
                    return;
                }

                Trace.WriteLine("xml file is not available to load for creating program list", TraceEventType.Information.ToString());
                
            }
            catch (Exception e)
            {
                Trace.WriteLine("CreaterefProgramlist crash " + e.Message + " " + e.StackTrace, TraceEventType.Warning.ToString());
            }            
        }

        /// <summary>
        /// Given a fully qualified XMl path, create the program list for it.
        /// </summary>
        /// <param name="xmlFilePath"></param>
        public List<MsiProgramToRun> CreateUninstallProgramList(String xmlFilePath)
        {
            string cmdlinedisplayui = null;
            bool ShowProgress = false;
            bool bWait = true;
            List<MsiProgramToRun> RunThese = new List<MsiProgramToRun>();
            string LoadedXMLFilePath =  props[StateConstants.XMLFILENAME] as string;

            //Load an XML document using XmlDocument
            XmlDocument mydoc = new XmlDocument();

            //Reuse the already loaded document if it is the same file
            if (LoadedXMLFilePath == xmlFilePath)
            {
                // If the stored path matches but no document is stored, mydoc becomes null and
                // SelectSingleNode throws.
                mydoc = props[StateConstants.XMLDOCUMENT] as XmlDocument;
            }
            else
            {
                mydoc.Load(xmlFilePath);
            }

            //Get events section from the XML and make a list of all the programs available
            XmlNode root = mydoc.SelectSingleNode("mainproduct/programs");
            if (root == null)
            {
                // Returns null rather than an empty list, so callers must check for null.
                Trace.WriteLine("InstallEvent: XML file " + Path.GetFileName(xmlFilePath) + " doesn't have mainproduct/programs node returned null", 
                    TraceEventType.Warning.ToString());
                return null;
            }            
            //Get all the program nodes i.e. the root of the xml is mainproduct and set it as root
            foreach(XmlNode myprogram in root.ChildNodes)
            {
                String submaintwithdir = myprogram.Name;
                ProgramInXml myprogxml = new ProgramInXml(mydoc, submaintwithdir );
                //Add this to a list
                Trace.WriteLine(submaintwithdir + " is scheduled to run");
                
                if (myprogxml.ValidEntry)
                {
                    // cmd stuff!... reset for exe program list- its already in the program list
                    StringBuilder CommandLineProgram = new StringBuilder(cmdlinedisplayui);
                    MsiProgramToRun ReferenceProg = new MsiProgramToRun(submaintwithdir, myprogxml.ProductCode, myprogxml.ComponentCode, 
                                                                        CommandLineProgram.ToString(), bWait, ShowProgress, false);
                    RunThese.Add(ReferenceProg);
                }
            }
            return RunThese;
        }


        /// <summary>
        /// Create List of programs to uninstall ordered in a special way
        /// </summary>
        public List<MsiProgramToRun> CreateUninstallProgramList()
        {
            string cmdlinedisplayui = null;
            bool ShowProgress = false;
            bool bWait = true;

            List<MsiProgramToRun> RunThese = new List<MsiProgramToRun>();

            //Load an XML document using XmlDocument
            XmlDocument mydoc = props[StateConstants.XMLDOCUMENT] as XmlDocument;

            //Get events section from the XML and make a list of all the programs available
            XmlNode root = mydoc.SelectSingleNode("mainproduct/programs");
            if (root == null)
            {
                Trace.WriteLine("InstallEvent: XML file setup.xml doesn't have mainproduct/programs node returned null",
                    TraceEventType.Warning.ToString());
                return null;
            }
            //Get all the program nodes i.e. the root of the xml is mainproduct and set it as root
            foreach (XmlNode myprogram in root.ChildNodes)
            {
                String pathname = myprogram.Name;
                ProgramInXml myprogxml = new ProgramInXml(mydoc, pathname);
                //Add this to a list
                Trace.WriteLine(pathname + " is scheduled to run", TraceEventType.Information.ToString());

                if (myprogxml.ValidEntry)
                {
                    // cmdline stuff!... reset for exe program list- its already in the program list
                    StringBuilder CommandLineProgram = new StringBuilder(cmdlinedisplayui);
                    MsiProgramToRun ReferenceProg = new MsiProgramToRun(pathname, myprogxml.ProductCode, myprogxml.ComponentCode, 
                                                        CommandLineProgram.ToString(), bWait, ShowProgress, false);
                    RunThese.Add(ReferenceProg);
                }
            }

            return RunThese;
        }

        /// <summary>
        /// Create Program List-- This function does the job of adding to the list
        /// </summary>
        public List<MsiProgramToRun> CreateProgramList()
        {
            // Returns null if the events node is missing. ProcessXml can also return null part way
            // through the scan.
            XmlDocument mydoc = props[StateConstants.XMLDOCUMENT] as XmlDocument;

            //Get events section from the XML and make a list of all the programs available
            XmlNode root = mydoc.SelectSingleNode("mainproduct/events");
            if (root == null)
            {
                Trace.WriteLine("InstallEvent: XML file setup.xml doesn't have mainproduct/events node returned null", 
                    TraceEventType.Warning.ToString());
                return null;
            }
            // The result mixes direct event entries with entries pulled in from referenced setup
            // files, in document order.
            return ProcessXml(mydoc, root);
        }

        /// <summary>
        /// Process the XMl- events , these will be placed in the reference program list
        /// </summary>
        private List<MsiProgramToRun> ProcessXml(XmlDocument SetupXml, XmlNode events)
        {
            List<MsiProgramToRun> RunThese = new List<MsiProgramToRun>();
            //For all events in the XMl file - if they match the type of event and time of event go ahead and queue them to run later.
            //Check attributes and check if the feature is part of the Changed features - allocated using FeatureDelta sorted list
            //Check also the feature list to see if feature is part of the change- as specified.
            foreach(XmlNode anevent in events.ChildNodes)
            {
                //get the current node attributes
                if (anevent.NodeType == XmlNodeType.Element)
                {
                    XmlAttributeCollection eventatts = anevent.Attributes;
                    // Element names are matched case-insensitively, and elements with any other
                    // name are ignored.
                    if (anevent.Name.ToLower() == "eventrefgroup")
                    {
                        ProcessEventsRefGroup(RunThese, anevent);
                    }
                    else if (anevent.Name.ToLower() == "eventref")
                    {
                        // The same list comes back; ProcessEventRef appends to it in place.
                        RunThese = ProcessEventRef(RunThese, eventatts);
                    }

                    else if (anevent.Name.ToLower() == "event") 
                    {
                        InstallEventType ThisEntryType = InstallEventType.None;
                        InstallEventTime ThisEntryTime = InstallEventTime.None;
                        string eprogram = null;
                        string efeaturelist = null;
                        string eproductcode = null;
                        string eprogramcmd = null;
                        String eventname = null;
                        String ewhen = null;
                        String ipropcmd = null;
                        String upropcmd = null;
                        String wait = null;
                        bool ShowWait = false;

                        //Read all attributes
                        eventname = AttValue(eventatts, "name", true);
                        if (eventname == null)
                        {
                            // A missing required attribute throws away everything gathered so far
                            // and returns null.
                            return null;
                        }

                        eprogram = AttValue(eventatts, "program", true);
                        if (eprogram == null)
                        {
                            return null;
                        }

                        eproductcode = AttValue(eventatts, "productcode", true);
                        if (eproductcode == null)
                        {
                            return null;
                        }
                        
                        bool bRebootIfRequired = this.ReadXmlAtts(eventatts, ref efeaturelist, ref eprogramcmd, ref ewhen, ref ipropcmd, 
                                                                    ref upropcmd, ref wait, ref ShowWait); 
                        
                        //Match attributes and Name to see if we have a match
                        if ("install" == eventname)
                        {
                            ThisEntryType = InstallEventType.EventInstall;
                            ThisEntryTime = InstallEventTime.AfterEvent;
                        }
                        else if ("uninstall" == eventname)
                        {
                            ThisEntryType = InstallEventType.EventUninstall;
                            ThisEntryTime = InstallEventTime.BeforeEvent;
                        }
                        else if ("featureadd" == eventname)
                        {
                            ThisEntryType = InstallEventType.EventFeatureAdd;
                            if (ewhen == null)
                            {
                                string pagelost = "'when' must first be specified for feature add or remove";
                                string newpagelost = re.ReportAnError(Properties.Resources.IDS_EVENT_FEATURE_ADD_REMOVE, pagelost);
                                Trace.WriteLine("Feature add error " + eprogram + " " + newpagelost, TraceEventType.Error.ToString());
                                continue;
                            }
                            ThisEntryTime = ewhen.ToLower() == "after" ?InstallEventTime.AfterEvent : InstallEventTime.BeforeEvent;
                        }
                        else if ("featureremove" == eventname)
                        {
                            ThisEntryType = InstallEventType.EventFeatureRemove;
                            if (ewhen == null)
                            {
                                string pagelost = "'when' must first be specified for feature add or remove";
                                string newpagelost = re.ReportAnError(Properties.Resources.IDS_EVENT_FEATURE_ADD_REMOVE, pagelost);
                                Trace.WriteLine("Feature remove error " + eprogram + " " + newpagelost, TraceEventType.Error.ToString());
                                continue;
                            }
                            ThisEntryTime = ewhen.ToLower() == "after" ? InstallEventTime.AfterEvent : InstallEventTime.BeforeEvent;
                        }
                        else
                        {                            
                            string pagelost = "Unrecognised type of event "  + eventname ;
                            
                            // The unknown name is reported but still passed on with type and time
                            // None.
                            re.ReportAnError(Properties.Resources.IDS_UNRECOGNISED_EVENT + " " + eventname, pagelost);
                        }

                        ProcessCmdLine(SetupXml, RunThese, ThisEntryType, ThisEntryTime, eprogram, efeaturelist, eproductcode, eprogramcmd,
                                       ipropcmd, upropcmd, wait, ShowWait, bRebootIfRequired  );
                    }
                }
            }
            return RunThese;
        }

        /// <summary>
        /// Appends the events of the setup file chosen by the group's reference to RunThese.
        /// Nothing is added when no reference wins.
        /// </summary>
        private void ProcessEventsRefGroup(List<MsiProgramToRun> RunThese, XmlNode anevent)
        {
            //this iterates through EventRefs under EventRefGroup,
            //gets location for just one of them.
            XmlNode EventRef = GroupReturnEventRef(anevent);
            XmlAttributeCollection eventatts = null;
            if (EventRef != null)
            {
                eventatts = EventRef.Attributes;
                //NOw continue checking on this EventRef because we know its for us
                RunThese = ProcessEventRef(RunThese, eventatts);
            }
        }

        //start of process Xml-- set all attributes
        private bool ReadXmlAtts(XmlAttributeCollection eventatts, ref string efeaturelist, ref string eprogramcmd, 
                            ref string ewhen, ref string eipropcmd, ref string eupropcmd, ref string ewait, ref bool ShowWait )
        {            
            bool bRebootIfRequired = false;
            string theReboot = AttValue(eventatts, "rebootifrequired", false);
            // Any value other than "true" or "false" in any case throws a FormatException here,
            // and ProcessXml does not catch it.
            bRebootIfRequired = Convert.ToBoolean(theReboot);
            if (theReboot == null)
            {
                bRebootIfRequired = false;
            }

            efeaturelist = AttValue(eventatts, "featurelist", false);
            if (efeaturelist == null)
            {
                efeaturelist = "all";
            }

            //There are two commands- the Command of the program but maybe extended by this one (uppended)
            ewait = AttValue(eventatts, "wait", false);
            eprogramcmd = AttValue(eventatts, "cmd", false);                            
            ewhen = AttValue(eventatts, "when", false);

            string eshowwait = AttValue(eventatts, "showwait", false);
            if (eshowwait != null)
            {
                ShowWait = eshowwait.ToLower() == "true" ? true : false;
            }
            
            eipropcmd = AttValue(eventatts, "ipropcmd", false);

            eupropcmd = AttValue(eventatts, "upropcmd", false);

            return bRebootIfRequired;
        }

        //This routine will only dynamically add to Processxml
        //When the base input xml is  being loaded-- other product events will have to be added
        //after these are over !!
        private void ProcessCmdLine(XmlDocument SetupXml, List<MsiProgramToRun> RunThese, InstallEventType ThisEntryType, InstallEventTime ThisEntryTime,
                                                                string eprogram, string efeaturelist, string eproductcode, string eprogramcmd,
                                                                string eipropcmd, string eupropcmd, string ewait, bool ShowWait, bool bRebootIfRequired )
        {
            //Work out if it this is a candidate to run for this event
            if (ThisEntryType == ReqType && ThisEntryTime == ReqWhen)
            {                
                Trace.WriteLine("InstallEvent Candidate check for " + eprogram + " and feature list " + efeaturelist, 
                    TraceEventType.Information.ToString());

                bool answer = IsFeatureChangeInFeatureList(eproductcode, efeaturelist, ThisEntryType); 

                if (answer == true)
                {
                    bool bWait = true;
                    ProgramInXml browseprogramxml = new ProgramInXml(SetupXml, eprogram);
                    Trace.WriteLine(eprogram + " is scheduled to run", TraceEventType.Information.ToString());
                    if (browseprogramxml.ValidEntry)
                    {
                        //Add all the command line stuff - for our internal install command line i.e. commands are in propertylist as well.
                        //Command line for the program Read from XML - due to install/uninstall
                        StringBuilder CommandLineProgram = new StringBuilder(eprogramcmd);
                        
                        //take care of format strings
                        if (eipropcmd != null)
                        {
                            //substitute items in string
                            PropertyTemplating SubPropCmd = new PropertyTemplating(props,PropertyTemplating.PropertyType.InstallProperties);
                            string install = null;
                            // The install template resolves Install.CurrentXmlFolder to the
                            // property's stored value, so its argument is unchanged unless this
                            // entry holds a different object.
                            var anObject = props["installpropertymanager"] as ManageInstallProperties;
                            if (anObject != null)
                            {
                                install = anObject.GetInstallProperty("Install.CurrentXmlFolder");
                            }
                            string ConvertedCommand = SubPropCmd.ResolveString(eipropcmd, install);
                            Trace.WriteLine("Install command line " + eipropcmd + " resolved to " + ConvertedCommand, TraceEventType.Information.ToString());
                            //arguments are always delimited by space
                            CommandLineProgram.Append(" " + ConvertedCommand);                                                                                                
                        }
                        if (eupropcmd != null)
                        {
                            //substitute items in string
                            PropertyTemplating SubPropCmd = new PropertyTemplating(props, PropertyTemplating.PropertyType.UserProperties);
                            // Passing null keeps the stored values of the XML-folder properties
                            // for user templates.
                            string ConvertedCommand = SubPropCmd.ResolveString(eupropcmd, null);
                            Trace.WriteLine("User command line " + eupropcmd + " resolved to " + ConvertedCommand, TraceEventType.Information.ToString());
                            //arguments are always delimited by space
                            CommandLineProgram.Append(" " + ConvertedCommand);                                                                                                
                        }

                        if (ewait != null)
                        {
                            if (ewait == "no")
                            {
                                bWait = false;
                            }
                        }

                        //Adding Install Events to the Reference program list
                        MsiProgramToRun msirun = new MsiProgramToRun(eprogram, browseprogramxml.ProductCode, browseprogramxml.ComponentCode, 
                                                                        CommandLineProgram.ToString(), bWait, ShowWait, bRebootIfRequired);
                        RunThese.Add(msirun);
                        Trace.WriteLine(eprogram + " has been added to the ref program list", TraceEventType.Information.ToString());
                    }
                }
                //end candidate check
            }                            
        }
        
        /// <summary>
        /// Gets XmlNode having the ID
        /// </summary>
        /// <param name="anevent"></param>
        private XmlNode GroupReturnEventRef(XmlNode anevent)
        {
            Trace.WriteLine("Entered in GroupRetrunEventRef", 
                    TraceEventType.Information.ToString());
            
            XmlNode myreference = null;
            foreach (XmlNode EventRefNode in anevent)
            {
                if (EventRefNode.NodeType != XmlNodeType.Element) { continue; }
                EventRefNode.Name.ToLower();
                List<PrerequisitesMap> pm = props[StateConstants.PREREQUISITESMAP] as List<PrerequisitesMap>;
                
                XmlAttributeCollection EventRefAttributes = EventRefNode.Attributes;
                XmlNode ChooseBynode = EventRefAttributes.GetNamedItem("chooseby");
                XmlNode IDNode = EventRefAttributes.GetNamedItem("id");
                String ChooseBy = null;
                String GroupId = null; // id is reserved
                if (ChooseBynode != null)
                {
                    ChooseBy = ChooseBynode.Value;
                }
                if (IDNode != null)
                {
                    GroupId = IDNode.Value;
                }
                Trace.WriteLine("Checking the " + GroupId + " Reference in the Event Section", 
                    TraceEventType.Information.ToString());

                foreach (PrerequisitesMap smallmap in pm)
                {
                    bool HaveWeaWinner = false;
                    if (smallmap.GetReferenceWinner(ChooseBy, ref HaveWeaWinner, props))
                    {
                        myreference = EventRefNode;
                        break;
                    }
                }
            }
            Trace.WriteLine("Exited from GroupRetrunEventRef...", 
                    TraceEventType.Information.ToString());
            return myreference;
        }

        /// <summary>
        /// Process EventRef given XmlAttributeCollection
		/// Called from both places the list is not empty
        /// </summary>
        private List<MsiProgramToRun> ProcessEventRef(List<MsiProgramToRun> RunThese, XmlAttributeCollection eventatts)
        {
            string refloc = null;
			string location = null;

            string basedir;
            //Is this for us?
            string mainxmlfolder = System.IO.Path.GetDirectoryName(props[StateConstants.XMLFILE] as string);
            //Read this from xmlfolder=
            //If we are uninstalling - we look at owner guid
            if (Helper.DoingModify(props) || Helper.DoingUnInstall(props))
            {
                //Work out which location the event will run from based on ownerguid - product code we are meant to look at
                refloc = AttValue(eventatts, "ownerguid", true); //This is product code {12a3456a-12341234-etc} of the meant product.
                //Xml will always be located in setup.xml
                refloc = System.IO.Path.Combine(refloc, "setup.xml");//Compose location of xml

                // Goes up one more folder so that the owner GUID folder sits beside the current
                // package folder.
                mainxmlfolder = System.IO.Path.GetDirectoryName(mainxmlfolder); //Remove the package directory added by XmlFolder somewhere
            }
            else
            {
                refloc = AttValue(eventatts, "location", true); //get location from xml file- always in root!
            }
			
			// A rooted refloc replaces mainxmlfolder entirely in Path.Combine.
			location = System.IO.Path.Combine(mainxmlfolder,refloc);
			
			basedir = System.IO.Path.GetFullPath(location);

            Trace.WriteLine("  Create program list Xml folder path is " + basedir, TraceEventType.Information.ToString() );

            if (basedir != null)
            {
                CreateReferenceProgramList(ref RunThese, basedir);
            }

			return RunThese;
        }
    }//end class Install Events
}
