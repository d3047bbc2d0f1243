/*
 * Builds the lists of MsiProgramToRun entries that an install, uninstall or feature change should
 * run. It reads event, eventref and eventrefgroup elements from the setup XML held in the shared
 * state Hashtable and from secondary XML files those references point to. The constructor fixes
 * the wanted event type and timing and picks the added- or removed-features table.
 * CreateProgramList walks mainproduct/events through ProcessXml, which handles plain events with
 * ReadXmlAtts and ProcessCmdLine, and follows references through ProcessEventRef and
 * GroupReturnEventRef into CreateReferenceProgramList. An entry is kept only when its type and
 * time match the requested pair, its feature list meets a changed feature of its product, and
 * ProgramInXml reports a valid entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;


namespace IxtaVan
{
    /// <summary>
    /// One instance serves one requested event type and time; plugin order values gathered by its
    /// calls stay on the instance until ProcessXml copies them into the state.
    /// </summary>
    public class InstallEvents
    {
        /// <summary>
        /// None is also what an event with an unrecognised name attribute gets, so such an event
        /// only passes the filter when the requester asked for None as well.
        /// </summary>
        public enum InstallEventType { EventInstall, EventUninstall, EventFeatureAdd, EventFeatureRemove, None };
        /// <summary>
        /// Plain install events are always AfterEvent and uninstall events always BeforeEvent; only
        /// feature add and remove events take their timing from the when attribute.
        /// </summary>
        public enum InstallEventTime { BeforeEvent, AfterEvent, None };
        const string configuratorcomponentguid = "{744DCD87-115D-482A-9B67-EAC1942ECF8A}"; //have a central place for this


        /// <summary>
        /// Shared install state: read for the setup document, file names, options, error reporter,
        /// prerequisite map and feature tables, and written with the plugin product order.
        /// </summary>
        Hashtable props;
        /// <summary>
        /// Product code to list of feature names the MSI changed for the current operation; null
        /// when the state has no table of this exact type, which makes every feature check return
        /// false.
        /// </summary>
        SortedList<string, System.Collections.ArrayList> Changed;
        /// <summary>
        /// With ReqWhen, the only pairing of event type and timing this instance collects; events
        /// with any other pairing are parsed but dropped.
        /// </summary>
        InstallEventType ReqType = InstallEventType.None;
        InstallEventTime ReqWhen = InstallEventTime.None;
        /// <summary>
        /// Error sink for missing required attributes and malformed event definitions.
        /// </summary>
        ReportErrors re;
        /// <summary>
        /// Set from the productorder attribute of the latest eventref processed, or null when that
        /// attribute is absent; CreateReferenceProgramList pairs it with each plugin name found in
        /// the referenced file, so it must be assigned before that call.
        /// </summary>
        public string pluginOrder;
        // This dictionary stores the product order and the product code.
        Dictionary<string, string> productPluginOrder = new Dictionary<string, string>();

        /// <summary>
        /// Kept in uppercase with braces because AreWeRunningConfigurator uppercases only the GUID
        /// it compares against this value.
        /// </summary>
        public static string ConFiguratorComponentGuid
        { get { return configuratorcomponentguid; } }

        /// <summary>
        /// Copies the requested filter and caches the changed-feature table and error reporter
        /// once, so replacing those state entries later is not seen by this instance.
        /// </summary>
        public InstallEvents( Hashtable _state, InstallEventType _reqeventtype, InstallEventTime _reqentrytime)
        {
            props = _state;
            ReqType = _reqeventtype;
            ReqWhen = _reqentrytime;

     
            // Uninstall and feature removal look at the features removed per MSI; every other
            // requested type, None included, looks at the features added.
            if ( ReqType == InstallEventType.EventFeatureRemove || ReqType == InstallEventType.EventUninstall)
            {
                Changed = props[StateConstants.FEATURESREMOVEDPERMSI] as SortedList<string, System.Collections.ArrayList>;
            }
            else
            {
                Changed = props[StateConstants.FEATURESADDEDPERMSI] as SortedList<string, System.Collections.ArrayList>;
            }
            re = props[StateConstants.REPORTERRORS] as ReportErrors;

        }

        /// <summary>
        /// Writes a command line into a timestamped text file under the user's local application
        /// data folder and returns a loadfile= argument naming that file instead of the command
        /// itself.
        /// </summary>
        public static string BuildandWriteConfigRebootCommandLine(string ActualCommandLine)
        {
            string outputPath = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
         
           // The name uses year, month, day, a 12-hour hour with no AM/PM marker, minutes and
           // seconds; two calls in the same second get the same name and the second StreamWriter
           // overwrites the first file.
           string filename = "Cfg" + System.DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt";
           string Filepath = System.IO.Path.Combine(outputPath, filename);

            // create the file and add the command to the file
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(Filepath))
            {
                sw.WriteLine(ActualCommandLine);
                sw.Flush();

                // pass the file path on the command line
                return "loadfile=" + Filepath;
            }
        }

        /// <summary>
        /// Merges the feature lists of several configurator commands joined by &amp;&amp; into the
        /// quoted /feature= value of the first command and drops the later commands. Example:
        /// /feature="a,b" /x &amp;&amp; /feature="c" /y gives /feature="c,a,b" /x plus the space
        /// that stood before &amp;&amp;.
        /// </summary>
        public static string GenerateConfiguratorCmd(string ConsolidateCmd)
        {
            // Without && there is only one command, so it comes back unchanged, even if it has no
            // /feature= at all.
            if (!ConsolidateCmd.Contains("&&"))
            {
                // nothing to do here
                return ConsolidateCmd;
            }

            // Stays empty if any step below throws, so malformed input yields an empty string
            // rather than an exception.
            string ConfiguratorCmd = string.Empty;
            try
            {
                const string featureStr = "/feature=";
                // Offset past the /feature= prefix, used to cut the value out of each later
                // command.
                int sIdx = featureStr.Length;
            
                // Only the first && splits the text: the part before it is the command that is
                // kept, and the rest, starting at &&, is scanned only for further /feature=
                // values.
                int separateIndex = ConsolidateCmd.IndexOf("&&");
                ConfiguratorCmd = ConsolidateCmd.Substring(0, separateIndex);
                string resCmd = ConsolidateCmd.Substring(separateIndex);
                string additionalFeatures = string.Empty;

                int idxFirst = resCmd.IndexOf(featureStr);
                while (idxFirst >= 0)
                {
                    // Each collected value runs from /feature= up to the next " /". A /feature=
                    // value with no later switch after it runs to the next "&&", or else to the
                    // end of the command, less trailing spaces.
                    resCmd = resCmd.Substring(idxFirst);
                    int index = resCmd.IndexOf(" /");
                    if (index < 0)
                    {
                        index = resCmd.IndexOf("&&");
                    }
                    if (index < 0)
                    {
                        // TrimEnd only shortens the cut so trailing spaces do not end up inside
                        // the value; resCmd itself keeps them.
                        index = resCmd.TrimEnd().Length;
                    }

                    // /feature="c" becomes "c" once the prefix is dropped, and then c once the
                    // first and last characters, the surrounding quotes, are removed.
                    string tmpCmd = resCmd.Substring(0, index);
                    tmpCmd = tmpCmd.Substring(sIdx);
                    tmpCmd = tmpCmd.Substring(1, tmpCmd.Length - 2);
                    // Features of later commands are collected first, each followed by a comma, so
                    // they precede the kept command's own features in the result.
                    additionalFeatures = additionalFeatures + tmpCmd + ",";
                    // Scanning resumes after the consumed value, so each /feature= occurrence is
                    // taken once.
                    resCmd = resCmd.Substring(index);
                    idxFirst = resCmd.IndexOf(featureStr);
                } // end while

                // The kept command must hold /feature= followed by a quoted value; with no
                // /feature= the start index is -1, IndexOf throws, and the catch returns an empty
                // string.
                int firstIdx = ConfiguratorCmd.IndexOf(featureStr);
                int openQuote = ConfiguratorCmd.IndexOf('\"', firstIdx);
                int closeQuote = ConfiguratorCmd.IndexOf('\"', openQuote+1);
                // Text strictly between the two quotes, for example a,b.
                string features = ConfiguratorCmd.Substring(openQuote+1, closeQuote-openQuote-1);
                string all = additionalFeatures + features;
                // sort out all the features into unique ones
                HashSet<string> allFeatures = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                List<string> sortUniq = new List<string>();
                // Duplicates are dropped ignoring case and surrounding spaces, keeping the first
                // spelling seen, and the list keeps first-seen order with no sorting taking place:
                // c,A,a,b gives c,A,b. The trailing comma left by the collection loop produces an
                // empty entry that RemoveEmptyEntries discards.
                foreach (var f0 in all.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string ftmp = f0.Trim();
                    if (allFeatures.Add(ftmp))
                    {
                        sortUniq.Add(ftmp);
                    }
                }
                string sorted = string.Join(",", sortUniq);
                // Rebuilds the kept command with the merged list in place of its original quoted
                // value, leaving both quotes and everything outside them as they were.
                ConfiguratorCmd = ConfiguratorCmd.Substring(0, openQuote+1) + sorted + ConfiguratorCmd.Substring(closeQuote);
            } // end try

            catch (Exception ex)
            {
                // A parse failure is only traced; the empty result is what tells the caller that
                // nothing usable was built.
                Trace.WriteLine("Exception caught in GenerateConfiguratorCmd: " + ex.Message);
                ConfiguratorCmd = string.Empty;
            }
            return ConfiguratorCmd;
        }

        /// <summary>
        /// Decides whether an event's featurelist touches a feature the MSI changed for the given
        /// product. Example: FeatureList "Core, Docs" with Changed[product] holding " Docs" returns
        /// true once both sides are trimmed; holding only "docs" returns false, because the final
        /// comparison is case-sensitive.
        /// </summary>
        bool IsFeatureChangeInFeatureList(string ProductCode, string FeatureList, InstallEventType WhatsGoingOn)
        {
            // No table for this operation means nothing changed, so no event qualifies.
            if (Changed == null)
            {
                Trace.WriteLine("No features were changed for " + ProductCode + "- returning false", TraceEventType.Information.ToString());
                return false;
            }
            if (!Changed.ContainsKey(ProductCode))
            {
                Trace.WriteLine("The list of changed MSI features does not include this MSI product code " + ProductCode + "-  returning false", TraceEventType.Information.ToString());
                return false;
            }
            // A null list counts as every feature; ProcessXml and CreateReferenceProgramList
            // already turn a missing featurelist attribute into all before calling.
            if (FeatureList == null)
            {
                Trace.WriteLine("Feature list is null for " + ProductCode + " - returning true", TraceEventType.Information.ToString());
                return true;
            }
            // all is recognised in any case, unlike the individual feature names compared below.
            if (FeatureList.ToLower() == "all")
            {
                Trace.WriteLine("Feature list is all for " + ProductCode + "- returning true", TraceEventType.Information.ToString());
                return true;
            }
            ArrayList features = Changed[ProductCode];

            // One match between any listed name and any changed feature is enough to return true.
            foreach (string specifiedfeaturename in FeatureList.Split(','))
            {
                string specfeaturename = specifiedfeaturename.Trim();
                foreach (object changedfeature in features)
                {
                    // Trimming both sides lets padded names in either list still match.
                    string feature = (changedfeature as string).Trim();
                    Trace.WriteLine("Comparing changed feature " + feature + " with " + specfeaturename, TraceEventType.Information.ToString());
                    if (feature == specfeaturename)
                    {
                        return true;
                    }

                }

            }
            return false;
        }
        /// <summary>
        /// Reads one attribute by its exact, case-sensitive name. A missing attribute yields null
        /// and, when required, is also reported through the error reporter; the caller still
        /// decides whether to stop.
        /// </summary>
        private string AttValue(XmlAttributeCollection eventatts, string attname, bool required)
        {
            XmlAttribute att = eventatts[attname];
            if (att == null)
            {
                if (required)
                {
                    // The log text and the user text built from a resource string are passed to
                    // ReportAnError separately.
                    string m1 = String.Format("{0} \"{1}\" {2}", " The attribute", attname, "must be specified in an event");
                    string u1 = String.Format("{0} \"{1}\"", "The attribute ", attname);
                    re.ReportAnError(u1 + " " + Properties.Resources.IDS_EVENT_ATTRIBUTE_SPEC, m1);
                }
                return null;
            }
            return att.Value.ToString();
        }
        /// <summary>
        /// True when any entry carries the configurator's component GUID; a null or empty list
        /// gives false. Only the entry's GUID is uppercased, so case does not matter but the braced
        /// form used by the constant is needed.
        /// </summary>
        public bool AreWeRunningConfigurator( List<MsiProgramToRun> thelist)
        {
            if (thelist == null)
            {
                return false;
            }
            if (thelist.Count == 0) { return false; }

            foreach (MsiProgramToRun prog in thelist)
            {
                if (prog.ComponentGuid.ToUpper() == InstallEvents.ConFiguratorComponentGuid)
                {
                    return true;
                }

            }
            return false;
        }
        /// <summary>
        /// Reads mainproduct/events from a secondary XML file and appends the matching events, with
        /// commands resolved against that file's folder, to RunThese. The list is filled in place,
        /// so the caller's list receives the entries without the ref being reassigned, and entries
        /// added before a failure stay in it.
        /// </summary>
        public void CreateReferenceProgramList( ref List<MsiProgramToRun> RunThese, string FileLocation)
        
        {
            string referenceXmlFileLocation = null;
            // GetFullPath makes a relative FileLocation absolute against the process's current
            // directory.
            referenceXmlFileLocation = Path.GetFullPath(FileLocation);
            string message;

            //Location of the second xml file(remote prerequsite xml file) folder
            string referenceXMLFolderLocation = Path.GetDirectoryName(referenceXmlFileLocation);
            // The folder goes to ResolveString already wrapped in double quotes, and this same
            // quoted text is what RefXMLFileLocation later stores.
            referenceXMLFolderLocation = '"' + referenceXMLFolderLocation + '"';

            try
            {
                XmlDocument referencedoc = new XmlDocument();

                // A missing file is only traced and RunThese is left as it was.
                if (File.Exists(referenceXmlFileLocation))
                {
                    referencedoc.Load(referenceXmlFileLocation);

                    // Without an events section there is nothing to schedule, so the method
                    // returns before looking at any event.
                    XmlNode referenceevents = referencedoc.SelectSingleNode("mainproduct/events");
                    if (referenceevents == null)
                    {
                        Trace.WriteLine("InstallEvent: XML file " + Path.GetFileName(referenceXmlFileLocation) + " doesn't have mainproduct/events node returned null", TraceEventType.Warning.ToString());
                        return;
                    }
                    foreach (XmlNode node in referenceevents.ChildNodes)
                    {

                        // Comments and text nodes are skipped; every element is treated as an
                        // event definition whatever its tag name, unlike ProcessXml, which
                        // dispatches on the tag.
                        if (node.NodeType == XmlNodeType.Element)
                        {
                            XmlAttributeCollection eventatts = node.Attributes;

                            InstallEventType eventtype = InstallEventType.None;
                            InstallEventTime eventtime = InstallEventTime.None;

                            string eprogram = null;
                            string efeaturelist = null;
                            string eproductcode = null;
                            string eprogramcmd = null;
                            string etype = null;
                            string ewhen = null;
                            string eipropcmd = null;
                            string eupropcmd = null;
                            string ewait = null;
                            bool ShowWait = false;
                            // now variables to nab the values

                            // lets just crash on these few and not attempt to carry on
                            // if someone has missed one of these required atrributes 
                            // as it will be a while until we know what is really needed to 
                            // make an install succeed
                            etype = AttValue(eventatts, "name", true);
                            if (etype == null) { return; } // need this so no point in carrying on
                            eprogram = AttValue(eventatts, "program", true);
                            // A missing name, program or productcode stops the whole file, not
                            // just this event, and events already added stay in RunThese.
                            if (eprogram == null) { return; }

                            bool bRebootIfRequired = false;
                            string rebootIfRequired = AttValue(eventatts, "rebootifrequired", false);
                            // Convert.ToBoolean gives false for null and accepts true or false in
                            // any case; any other text throws FormatException, which the outer
                            // catch turns into abandoning the rest of this file.
                            bRebootIfRequired = Convert.ToBoolean(rebootIfRequired);
                            if (rebootIfRequired == null)
                                bRebootIfRequired = false;


                            efeaturelist = AttValue(eventatts, "featurelist", false);
                            if (efeaturelist == null)
                            {
                                efeaturelist = "all"; // means do it for all features
                            }
                            ewait = AttValue(eventatts, "wait", false);
                            eprogramcmd = AttValue(eventatts, "cmd", false);
                            ewhen = AttValue(eventatts, "when", false);

                            // these have to exist as the installers work off it
                            eproductcode = AttValue(eventatts, "productcode", true);
                            if (eproductcode == null) { return; }

                            // showwait counts as true only for the text true in any case; any
                            // other value, or none, leaves ShowWait false.
                            string showWaitString = AttValue(eventatts, "showwait", false);
                            if (showWaitString != null)
                            {
                                ShowWait = showWaitString.ToLower() == "true" ? true : false;
                            }

                            // what installer properties does it need to pass to its commandline?
                            eipropcmd = AttValue(eventatts, "ipropcmd", false);

                            // what user properties  does it need to pass to its commandline?
                            eupropcmd = AttValue(eventatts, "upropcmd", false);

                            // install is always timed AfterEvent and uninstall always BeforeEvent,
                            // whatever the when attribute says.
                            if (etype == "install")
                            {
                                eventtype = InstallEventType.EventInstall;
                                eventtime = InstallEventTime.AfterEvent;
                            }
                            else if (etype == "uninstall")
                            {
                                eventtype = InstallEventType.EventUninstall;
                                eventtime = InstallEventTime.BeforeEvent;
                            }
                            else if (etype == "featureadd")
                            {
                                eventtype = InstallEventType.EventFeatureAdd;
                                // A feature event without when cannot be timed, so the error is
                                // reported and only this event is skipped.
                                if (ewhen == null)
                                {
                                    message = "'when' must first be specified for feature add or remove";
                                    string s = re.ReportAnError(Properties.Resources.IDS_EVENT_FEATURE_ADD_REMOVE, message);
                                    Trace.WriteLine("Feature add error " + eprogram + " " + s, TraceEventType.Information.ToString());
                                    continue;
                                }
                                else
                                {
                                    // Only after, in any case, means AfterEvent; every other
                                    // value, before or anything else, means BeforeEvent.
                                    eventtime = (ewhen.ToLower() == "after") ? InstallEventTime.AfterEvent : InstallEventTime.BeforeEvent;
                                }

                            }
                            else if (etype == "featureremove")
                            {
                                eventtype = InstallEventType.EventFeatureRemove;
                                if (ewhen == null)
                                {
                                    message = "'when' must first be specified for feature add or remove";
                                    string s = re.ReportAnError(Properties.Resources.IDS_EVENT_FEATURE_ADD_REMOVE, message);
                                    Trace.WriteLine("Feature remove error " + eprogram + " " + s, TraceEventType.Information.ToString());
                                    continue;
                                }
                                else
                                {
                                    eventtime = (ewhen.ToLower() == "after") ? InstallEventTime.AfterEvent : InstallEventTime.BeforeEvent;
                                }
                            }
                            else
                            {
                                // An unrecognised name is reported but not skipped; its type and
                                // time stay None, so it falls out at the filter below unless the
                                // requested pair is also None and None.
                                message = "Unrecognised type of event " + etype;
                                re.ReportAnError(Properties.Resources.IDS_UNRECOGNISED_EVENT + " " + etype, message);
                            }
                            // Only events matching both the requested type and the requested time
                            // go on to the feature check.
                            if (eventtype == ReqType && eventtime == ReqWhen)
                            {

                                Trace.WriteLine("InstallEvent Candidate check in ref program list for " + eprogram + " and feature list " + efeaturelist, TraceEventType.Information.ToString());
                                if (this.IsFeatureChangeInFeatureList(eproductcode, efeaturelist, eventtype))
                                {
                                    bool dowait = true;

                                    // The program is looked up in the same reference document that
                                    // held the event, not in the main setup XML.
                                    ProgramInXml progtested = new ProgramInXml(referencedoc, eprogram);
                                    Trace.WriteLine(eprogram + " is scheduled to run from ref program list", TraceEventType.Information.ToString());
                                    if (progtested.ValidEntry)
                                    {
                                        string originalIPropCommand = null;
                                        string originalUPropCommand = null;
                                        string originalEProgramCpmmand = null;
                                        string originalRefXmlLocation = null;

                                        originalEProgramCpmmand = eprogramcmd;

                                        // A null cmd starts the builder empty; resolved install
                                        // and then user property strings are appended, each after
                                        // one space. Example: cmd /q with install properties
                                        // resolving to A=1 gives /q A=1.
                                        StringBuilder cmdline = new StringBuilder(eprogramcmd);

                                        if (eipropcmd != null)
                                        {
                                            originalIPropCommand = eipropcmd;
                                            originalRefXmlLocation = referenceXMLFolderLocation;

                                            PropertyTemplating iproptemplater = new PropertyTemplating(props, PropertyTemplating.PropertyType.InstallProperties);
                                            // Install properties are resolved with the quoted
                                            // folder of the reference file as the folder argument.
                                            string res = iproptemplater.ResolveString(eipropcmd, referenceXMLFolderLocation);
                                            Trace.WriteLine("Install command line in ref program list " + eipropcmd + " resolved to " + res, TraceEventType.Information.ToString());
                                            cmdline.Append(" " + res);
                                        }

                                        if (eupropcmd != null)
                                        {
                                            originalUPropCommand = eupropcmd;

                                            PropertyTemplating upropwaiter = new PropertyTemplating(props, PropertyTemplating.PropertyType.UserProperties);
                                            // Here user properties also get the reference folder,
                                            // whereas ProcessCmdLine passes null for them.
                                            string res = upropwaiter.ResolveString(eupropcmd, referenceXMLFolderLocation);
                                            cmdline.Append(" " + res);
                                        }


                                        if (ewait != null)
                                        {
                                            // Only the exact lowercase no turns waiting off; any
                                            // other value, No included, keeps dowait true.
                                            if (ewait == "no")
                                                dowait = false;
                                        }



                                        MsiProgramToRun EventProg = new MsiProgramToRun(eprogram,
                                                                        progtested.ProductCode,
                                                                        progtested.ComponentCode,
                                                                        cmdline.ToString(),
                                                                        dowait,
                                                                        ShowWait,
                                                                        bRebootIfRequired);

                                        // if utility measure restore the original properties
                                        if ((props[StateConstants.OPTIONS] as CInstallOptions).Contains(CInstallOptions.Options.Readytoinstallprereqandprod))
                                        {
                                            if (originalUPropCommand != null)
                                                EventProg.OriginalUPropCommand = originalUPropCommand;

                                            if (originalIPropCommand != null)
                                                EventProg.OriginalIPropCommand = originalIPropCommand;

                                            if (originalEProgramCpmmand != null)
                                                EventProg.OriginalEProgramCommand = originalEProgramCpmmand;

                                            if (originalRefXmlLocation != null)
                                                EventProg.RefXMLFileLocation = originalRefXmlLocation;

                                            EventProg.ReferenceEventsCalled = true;
                                        }

                                        // The plugin key joins the program's product code and the
                                        // name taken from the cmd's /feature= value: product code
                                        // P with cmd setup /feature="Alpha:1" gives P:Alpha.
                                        string pluginName = null;
                                        if (!string.IsNullOrEmpty(eprogramcmd))
                                        {
                                            pluginName = GetPluginName(eprogramcmd);
                                        }
                                        if (pluginName != null)
                                        {
                                            pluginName = progtested.ProductCode + ":" + pluginName;
                                        }
                                        // The order stored is the productorder of the eventref
                                        // that led here; the first order stored for a key wins and
                                        // later ones for the same key are ignored.
                                        if (pluginOrder != null)
                                        {
                                            if (pluginName != null)
                                            {
                                                if (!productPluginOrder.ContainsKey(pluginName))
                                                {
                                                    productPluginOrder.Add(pluginName, pluginOrder);
                                                }
                                            }
                                        }
                                        RunThese.Add(EventProg);
                                        Trace.WriteLine(eprogram + " has been added to the ref program list", TraceEventType.Information.ToString());

                                    }

                                }
                            }


                        }
                    }
                }

                else
                {
                    Trace.WriteLine("xml file is not available to load for creating program list", TraceEventType.Information.ToString());

                }
            }

            catch( Exception ex)
            {
                // Any exception, whether from loading, attribute conversion or property
                // resolution, ends processing of this file with a warning; the caller carries on
                // with whatever was already added.
                Trace.WriteLine("CreaterefProgramlist crash " + ex.Message + " " + ex.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// Returns the text after /feature=" up to the first colon, or null when /feature= is
        /// absent or sits at position 0, since featStart must be greater than zero. Example: x
        /// /feature="Alpha:1,Beta" gives Alpha; without a colon, everything after the opening quote
        /// comes back, closing quote included.
        /// </summary>
        public string GetPluginName(string command)
        {

            const string featureStr = "/feature=";

            int featStart = command.IndexOf(featureStr);
            string pluginname = null;
            
            if (featStart > 0)
            {
                command = command.Substring(featStart);

                int equalIdx = command.IndexOf("=");
                // equalIdx + 2 steps over the equals sign and the opening quote expected right
                // after it.
                pluginname = (command.Substring(equalIdx+2)).Split(':')[0];   
            }
            return pluginname;
        }
        /// <summary>
        /// Lists each valid program under mainproduct/programs of the given file for uninstall,
        /// with none of the event, type or feature filters used elsewhere. Every entry gets an
        /// empty command line, waits, has ShowWait false and requests no reboot. Returns null when
        /// no programs section can be found.
        /// </summary>
        public List<MsiProgramToRun> CreateUninstallProgramList(String xmlFilePath)
            
        {
            bool rebootIfRequired = false;
            string efeaturelist = null;
            bool dowait = true;
            List<MsiProgramToRun> RunThese = new List<MsiProgramToRun>();
            string xmlFileName = props[StateConstants.XMLFILENAME] as string;
            XmlNode programs = null;

            XmlDocument SetupXml = new XmlDocument();
            // When the path is exactly the setup file already loaded into the state, that document
            // is reused rather than read again; the comparison is ordinal and case-sensitive, so a
            // differently written path to the same file is loaded afresh.
            if (xmlFileName == xmlFilePath)
            {
                SetupXml = props[StateConstants.XMLDOCUMENT] as XmlDocument;
            }
            else
            {
                try
                {
                    // A failed load is only traced, not rethrown.
                    SetupXml.Load(xmlFilePath);
                }
                catch (Exception e)
                {
                    Trace.Write("Exception Caught while loading the file " + xmlFilePath, TraceEventType.Warning.ToString());
                    Trace.Write("Exception Message is " + e.Message, TraceEventType.Warning.ToString());
                }
            }
            // SetupXml is null only when the reused state entry is missing or not an XmlDocument;
            // programs then stays null and the method returns null.
            if (SetupXml != null)
            {
                programs = SetupXml.SelectSingleNode("mainproduct/programs");
            }
           
            if (programs == null)
            {
                Trace.WriteLine("InstallEvent: XML file " + Path.GetFileName(xmlFilePath) + " doesn't have mainproduct/programs node returned null", TraceEventType.Warning.ToString());
                return null;
            }

            foreach (XmlNode node in programs.ChildNodes)
            {
                // The element name itself is the program identifier handed to ProgramInXml.
                string eprogram = node.Name;
                ProgramInXml progtested = new ProgramInXml(SetupXml, eprogram);
                Trace.WriteLine(eprogram + " is scheduled to run");
                if (progtested.ValidEntry)
                {
                   
                    
                    // efeaturelist is always null here, so each command line is the empty string.
                    StringBuilder cmdline = new StringBuilder(efeaturelist);
                    MsiProgramToRun EventProg = new MsiProgramToRun(eprogram,
                                                progtested.ProductCode,
                                                progtested.ComponentCode,
                                                cmdline.ToString(),
                                                dowait, false, rebootIfRequired);


                    RunThese.Add(EventProg);
                 
                }
            }


            return RunThese;
        }
        /// <summary>
        /// Same listing as the overload above, but always from the setup document held in the
        /// state, with no file loading or load-error handling.
        /// </summary>
        public List<MsiProgramToRun> CreateUninstallProgramList()
        {
            bool rebootIfRequired = false;
            string efeaturelist = null;
            bool dowait = true;
            List<MsiProgramToRun> RunThese = new List<MsiProgramToRun>();

            XmlDocument SetupXml = props[StateConstants.XMLDOCUMENT] as XmlDocument;

            XmlNode programs = SetupXml.SelectSingleNode("mainproduct/programs");
            if (programs == null)
            {
                Trace.WriteLine("InstallEvent: XML file setup.xml doesn't have mainproduct/programs node returned null", TraceEventType.Warning.ToString());
                return null;
            }
           
            foreach (XmlNode node in programs.ChildNodes)
            {
                string eprogram = node.Name;
                ProgramInXml progtested = new ProgramInXml(SetupXml, eprogram);
                Trace.WriteLine(eprogram + " is scheduled to run", TraceEventType.Information.ToString());
                if (progtested.ValidEntry)
                {


                    StringBuilder cmdline = new StringBuilder(efeaturelist);
                    MsiProgramToRun EventProg = new MsiProgramToRun(eprogram,
                                                progtested.ProductCode,
                                                progtested.ComponentCode,
                                                cmdline.ToString(),
                                                dowait, false, rebootIfRequired);


                    RunThese.Add(EventProg);

                }
            }


            return RunThese;
        }



        // This method is used to create the program list from the events of the setup xml.
        public List<MsiProgramToRun> CreateProgramList()

        {
            
            // Null from here or from ProcessXml means no list could be built, while an empty list
            // means nothing matched the filter.
            XmlDocument SetupXml = props[StateConstants.XMLDOCUMENT] as XmlDocument;
            XmlNode events = SetupXml.SelectSingleNode("mainproduct/events");
            if (events == null)
            {
                Trace.WriteLine("InstallEvent: XML file setup.xml doesn't have mainproduct/events node returned null", TraceEventType.Warning.ToString());
                return null;
            }

            return ProcessXml(SetupXml, events);


        }

        // This method is used to create program list silently configurator use.
        // Preparing list of all the eligible plugins
        public SortedDictionary<int, string> CreateSilentProgramOrderList()
        {
            // Keys are the integer order values, so the names come out in ascending order whatever
            // their position in the XML: name B with order 2 followed by name A with order 1
            // enumerates as 1:A, 2:B.
            SortedDictionary<int, string> Configurator = new SortedDictionary<int, string>();
            XmlDocument SetupXml = props[StateConstants.XMLDOCUMENT] as XmlDocument;
            XmlNode SilentConfiguratorPlugins = SetupXml.SelectSingleNode("mainproduct/SilentConfiguratorPlugins");
            if (SilentConfiguratorPlugins == null)
            {
                Trace.WriteLine("InstallEvent: XML file setup.xml doesn't have mainproduct/SilentConfiguratorPlugins node returned null", TraceEventType.Warning.ToString());
                return null;
            }
            XmlNodeList plugins = SilentConfiguratorPlugins.ChildNodes;
            if (plugins == null) { return null; }          
            foreach (XmlNode eventrefnode in plugins)
            {
                // Non-element children such as comments are skipped before any attribute is read.
                if (eventrefnode.NodeType != XmlNodeType.Element) { continue; }
                XmlAttributeCollection eventatts = eventrefnode.Attributes;
                XmlNode attNode = eventatts.GetNamedItem("name");
                // A single element without name or order throws away everything collected so far
                // and returns null.
                if (attNode == null) { return null; }
                string attValue = attNode.Value;
                XmlNode orderAttNode = eventatts.GetNamedItem("order");
                if (orderAttNode == null) { return null; }
                // A non-numeric order throws FormatException and a repeated order makes Add throw
                // ArgumentException; neither is caught here.
                int orderValue = Convert.ToInt32(orderAttNode.Value);
                Configurator.Add(orderValue, attValue);
            }
            return Configurator;
        }

        /// <summary>
        /// Walks the events section: eventrefgroup and eventref elements pull events from
        /// referenced XML files into the same list, and event elements are read, typed and filtered
        /// here. Tag names match in any case and other elements are ignored. At the end the
        /// collected plugin order is published into the state.
        /// </summary>
        List<MsiProgramToRun> ProcessXml(XmlDocument SetupXml, XmlNode events)
        {
            string message;
            List<MsiProgramToRun> RunThese = new List<MsiProgramToRun>();

            foreach (XmlNode anevent in events.ChildNodes)
            {
                if (anevent.NodeType == XmlNodeType.Element)
                {
                  
                    XmlAttributeCollection eventatts = anevent.Attributes;

                    if (anevent.Name.ToLower() == "eventrefgroup")
                    {
                        // The group call adds to RunThese in place; its reassignment inside
                        // ProcessEventsRefGroup never reaches this variable, which still refers to
                        // the same list.
                        ProcessEventsRefGroup(RunThese, anevent);
                    }
                    else if (anevent.Name.ToLower() == "eventref")
                    {
                        // ProcessEventRef returns the list it was given, so this assignment keeps
                        // the same instance.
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
                        string etype = null;
                        string ewhen = null;
                        string eipropcmd = null;
                        string eupropcmd = null;
                        string ewait = null;
                        bool ShowWait = false;

                        // lets just crash on these few and not attempt to carry on
                        // if someone has missed one of these required attributes 
                        // as it will be a while until we know what is really needed to 
                        // make an install succeed
                        etype = this.AttValue(eventatts, "name", true);
                        if (etype == null) { return null; } // need this so no point in carrying on
                        eprogram = this.AttValue(eventatts, "program", true);
                        // Unlike CreateReferenceProgramList, a missing required attribute here
                        // discards the whole list, including entries gathered from earlier events
                        // and references.
                        if (eprogram == null) { return null; }

                        eproductcode = this.AttValue(eventatts, "productcode", true);
                        if (eproductcode == null) { return null; }

                        // Optional attributes are read only once the three required ones are
                        // present; the return value is the rebootifrequired flag and the rest
                        // arrive through the ref parameters.
                        bool bRebootIfRequired = ReadXmlAtts(eventatts, 
                                                             ref efeaturelist, 
                                                             ref eprogramcmd, 
                                                             ref ewhen, 
                                                             ref eipropcmd, 
                                                             ref eupropcmd, 
                                                             ref ewait, 
                                                             ref ShowWait);

                        // Same mapping as in CreateReferenceProgramList: install is AfterEvent,
                        // uninstall BeforeEvent, and feature events are timed by when.
                        if (etype == "install")
                        {
                            ThisEntryType = InstallEventType.EventInstall;
                            ThisEntryTime = InstallEventTime.AfterEvent;
                           
                        }
                        else if (etype == "uninstall")
                        {
                            ThisEntryType = InstallEventType.EventUninstall;
                            ThisEntryTime = InstallEventTime.BeforeEvent;
                        }
                        else if (etype == "featureadd")
                        {
                            ThisEntryType = InstallEventType.EventFeatureAdd;
                            if (ewhen == null)
                            {
                                message = "'when' must first be specified for feature add or remove";
                                string s = re.ReportAnError(Properties.Resources.IDS_EVENT_FEATURE_ADD_REMOVE, message);
                                Trace.WriteLine("Feature add error " + eprogram + " " + s, TraceEventType.Error.ToString());
                                // continue skips only this event; later events are still
                                // processed.
                                continue;
                            }
                            else
                            {
                                ThisEntryTime = (ewhen.ToLower() == "after") ? InstallEventTime.AfterEvent : InstallEventTime.BeforeEvent;
                            }

                        }
                        else if (etype == "featureremove")
                        {
                            ThisEntryType = InstallEventType.EventFeatureRemove;
                            if (ewhen == null)
                            {
                                message = "'when' must first be specified for feature add or remove";
                                string s = re.ReportAnError(Properties.Resources.IDS_EVENT_FEATURE_ADD_REMOVE, message);
                                Trace.WriteLine("Feature remove error " + eprogram + " " + s, TraceEventType.Error.ToString());
                                continue;
                            }
                            else
                            {
                                ThisEntryTime =
                    (ewhen.ToLower() == "after") ? InstallEventTime.AfterEvent : InstallEventTime.BeforeEvent;
                            }
                        }
                        else
                        {
                            // Unrecognised names still reach ProcessCmdLine with type and time
                            // None, where the filter drops them unless this instance was built for
                            // None and None.
                            message = "Unrecognised type of event " + etype;
                            re.ReportAnError(Properties.Resources.IDS_UNRECOGNISED_EVENT + " " + etype, message);
                        }

                        // The filter, the feature check, command-line building and the append to
                        // RunThese all happen inside ProcessCmdLine.
                        ProcessCmdLine(SetupXml, RunThese, ThisEntryType, ThisEntryTime, eprogram, efeaturelist, eproductcode, eprogramcmd, eipropcmd, eupropcmd, ewait, ShowWait, bRebootIfRequired);

                    }
                }

            }

            // The dictionary is published only when non-empty, so a PLUGINPRODUCTORDER value
            // already in the state is left untouched when this instance collected nothing.
            if (productPluginOrder.Count > 0)
            {
                props[StateConstants.PLUGINPRODUCTORDER] = productPluginOrder;
            }

            return RunThese;
        }

        /// <summary>
        /// Handles one eventrefgroup by letting GroupReturnEventRef pick a single child and
        /// following that child like a standalone eventref; nothing is added when no child wins.
        /// </summary>
        void ProcessEventsRefGroup(List<MsiProgramToRun> RunThese, XmlNode anevent)
        {
        
                XmlNode tempanevent = GroupReturnEventRef(anevent);
                XmlAttributeCollection eventatts = null;
                if (tempanevent!= null)
                {
                    eventatts = tempanevent.Attributes;
                    RunThese = ProcessEventRef(RunThese, eventatts);

                } 
            
        }

        /// <summary>
        /// Reads the optional attributes shared by every event, defaulting featurelist to all, and
        /// returns the rebootifrequired flag. ShowWait is written only when showwait is present, so
        /// otherwise it keeps the caller's value.
        /// </summary>
        bool ReadXmlAtts(XmlAttributeCollection eventatts, 
                         ref string efeaturelist, 
                         ref string eprogramcmd, 
                         ref string ewhen,
                         ref string eipropcmd, 
                         ref string eupropcmd, 
                         ref string ewait, 
                         ref bool ShowWait)
        {
            bool rebootIfRequired = false;

            // Rebootifrequired determines if a system reboot is required after a prereq installation
            string rebootifrequired = AttValue(eventatts, "rebootifrequired", false);
            // A value other than true or false, in any case, makes Convert.ToBoolean throw
            // FormatException, which nothing in ProcessXml catches.
            rebootIfRequired = Convert.ToBoolean(rebootifrequired);
            if (rebootifrequired == null)
                rebootIfRequired = false;

            

            efeaturelist = AttValue(eventatts, "featurelist", false);
            if (efeaturelist == null)
            {
                efeaturelist = "all"; // means do it for all features
            }
            ewait = AttValue(eventatts, "wait", false);
            eprogramcmd = AttValue(eventatts, "cmd", false);
            ewhen = AttValue(eventatts, "when", false);

             string showWaitString = AttValue(eventatts, "showwait", false);
            if (showWaitString != null)
            {
                ShowWait = showWaitString.ToLower() == "true" ? true : false;
            }

            // what installer properties does it need to pass to its commandline?
            eipropcmd = AttValue(eventatts, "ipropcmd", false);

            // what user properties  does it need to pass to its commandline?
            eupropcmd = AttValue(eventatts, "upropcmd", false);

            return rebootIfRequired;

        }

        /// <summary>
        /// Applies the requested type and time filter and the changed-feature check to one parsed
        /// event, then builds its command line and appends an MsiProgramToRun to RunThese. It
        /// follows the same steps as the inner part of CreateReferenceProgramList, but resolves
        /// install properties against Install.CurrentXmlFolder and user properties with no folder,
        /// and records no plugin order or reference folder.
        /// </summary>
        void ProcessCmdLine(XmlDocument SetupXml, List<MsiProgramToRun> RunThese, InstallEventType ThisEntryType, InstallEventTime ThisEntryTime, string eprogram, string efeaturelist, string eproductcode, string eprogramcmd, string eipropcmd, string eupropcmd, string ewait, bool ShowWait, bool bRebootIfRequired)
        {
            if (ThisEntryType == ReqType && ThisEntryTime == ReqWhen)
            {
                Trace.WriteLine("InstallEvent Candidate check for " + eprogram + " and feature list " + efeaturelist, TraceEventType.Information.ToString());
                if (this.IsFeatureChangeInFeatureList(eproductcode, efeaturelist, ThisEntryType))
                {
                    bool dowait = true;

                    // The program is looked up in the main setup document passed in.
                    ProgramInXml progtested = new ProgramInXml(SetupXml, eprogram);
                    Trace.WriteLine(eprogram + " is scheduled to run", TraceEventType.Information.ToString());
                    if (progtested.ValidEntry)
                    {
                       
                       string originalIPropCommand = null;
                        string originalUPropCommand = null;
                        string originalEProgramCpmmand = null;


                        originalEProgramCpmmand = eprogramcmd;

                        StringBuilder cmdline = new StringBuilder(eprogramcmd);


                        if (eipropcmd != null)
                        {
                            originalIPropCommand = eipropcmd;

                            PropertyTemplating iproptemplater = new PropertyTemplating(props, PropertyTemplating.PropertyType.InstallProperties);


                            string xmlfolderpath = null;
                            // The folder for install property resolution is the
                            // Install.CurrentXmlFolder install property, read through the manager
                            // stored under installpropertymanager; without a manager it stays
                            // null.
                            ManageInstallProperties ManageInstallProperties = props["installpropertymanager"] as ManageInstallProperties;
                            if (ManageInstallProperties != null)
                            {
                                xmlfolderpath = ManageInstallProperties.GetInstallProperty("Install.CurrentXmlFolder");
                            }
                            string res = iproptemplater.ResolveString(eipropcmd, xmlfolderpath);
                            Trace.WriteLine("Install command line " + eipropcmd + " resolved to " + res, TraceEventType.Information.ToString());
                            cmdline.Append(" " + res);

                        }

                        if (eupropcmd != null)
                        {
                            originalUPropCommand = eupropcmd;

                            PropertyTemplating upropwaiter = new PropertyTemplating(props, PropertyTemplating.PropertyType.UserProperties);
                            // User properties are resolved with no folder.
                            string res = upropwaiter.ResolveString(eupropcmd, null);
                            cmdline.Append(" " + res);
                        }

                        if (ewait != null)
                        {
                            if (ewait == "no")
                                dowait = false;
                        }



                        MsiProgramToRun EventProg = new MsiProgramToRun(eprogram,
                                                        progtested.ProductCode,
                                                        progtested.ComponentCode,
                                                        cmdline.ToString(),
                                                        dowait,
                                                        ShowWait,
                                                        bRebootIfRequired);

                        // if utility measure restore the original properties
                        if ((props[StateConstants.OPTIONS] as CInstallOptions).Contains(CInstallOptions.Options.Readytoinstallprereqandprod))
                        {
                            if (originalUPropCommand != null)
                                EventProg.OriginalUPropCommand = originalUPropCommand;

                            if (originalIPropCommand != null)
                                EventProg.OriginalIPropCommand = originalIPropCommand;

                            if (originalEProgramCpmmand != null)
                                EventProg.OriginalEProgramCommand = originalEProgramCpmmand;

                        }


                        RunThese.Add(EventProg);
                        Trace.WriteLine(eprogram + " has been added to the ref program list", TraceEventType.Information.ToString());
                    }

                }
            }
        }
        /// <summary>
        /// Chooses which child of an eventrefgroup to follow. Each child element's chooseby value
        /// is offered to every PrerequisitesMap in the state until one reports a winner; the inner
        /// loop stops at that first winner but the outer loop continues, so when several children
        /// win, the last one is returned. Null means no child won.
        /// </summary>
        XmlNode GroupReturnEventRef(XmlNode anevent)
        {
            Trace.WriteLine("Entered in GroupRetrunEventRef", TraceEventType.Information.ToString());

            XmlNode tempanevent = null;
            foreach (XmlNode eventrefnode in anevent)
            {
                if (eventrefnode.NodeType != XmlNodeType.Element) { continue; }
                // The map list is read from the state again for each child element.
                List<PrerequisitesMap> refmap = props[StateConstants.PREREQUISITESMAP] as List<PrerequisitesMap>;
               
                XmlAttributeCollection eventatts  = eventrefnode.Attributes;
                // Either attribute may be missing: chooseby then reaches GetReferenceWinner as
                // null, and id only appears in the trace.
                XmlNode attNode = eventatts.GetNamedItem("chooseby");
                XmlNode attNode1 = eventatts.GetNamedItem("id");
                string attValue = null;
                string attValue1 = null;
                if(attNode != null)
                {
                    attValue = attNode.Value;
                }
                if(attNode1 != null)
                {
                    attValue1 = attNode1.Value;
                }
                Trace.WriteLine("Checking the " + attValue1 + " Reference in the Event Section", TraceEventType.Information.ToString());
                foreach (PrerequisitesMap item in refmap)
                {
                    bool refcheck = false;
                    if (item.GetReferenceWinner(attValue, ref refcheck, props))
                    {
                        tempanevent = eventrefnode;
                        break;
                    }
                }
            }
            Trace.WriteLine("Exited from GroupRetrunEventRef...", TraceEventType.Information.ToString());
            return tempanevent;

        }


        /// <summary>
        /// Locates the XML file named by an eventref and hands it to CreateReferenceProgramList.
        /// During modify or uninstall the file is ownerguid\setup.xml one folder above the main
        /// setup file's folder; otherwise it is the location attribute taken relative to that
        /// folder. Example: main file C:\m\app\setup.xml with location ..\pre\setup.xml gives
        /// C:\m\pre\setup.xml; in modify with ownerguid G it gives C:\m\G\setup.xml.
        /// </summary>
        List<MsiProgramToRun> ProcessEventRef(List<MsiProgramToRun> RunThese, XmlAttributeCollection eventatts)
        {
            string location = null;
            string referenceXmlFileLocation = null;
            referenceXmlFileLocation = props[StateConstants.XMLFILE] as string;
            referenceXmlFileLocation = Path.GetDirectoryName(referenceXmlFileLocation);
            if ((Helper.DoingModify(props) || Helper.DoingUnInstall(props)))
            {
                // Get the ownerguid to get the owner xml file
                location = AttValue(eventatts, "ownerguid", true);

                // The ownerguid value becomes a folder name below the base folder.
                location = Path.Combine(location, "setup.xml");
                referenceXmlFileLocation = Path.GetDirectoryName(referenceXmlFileLocation);
              
            }
            else
            { 
                // If location is an absolute path, Path.Combine below returns it as is and the
                // main setup folder is ignored.
                location = AttValue(eventatts, "location", true);
            }

            // Set on the instance before the reference file is read so CreateReferenceProgramList
            // can pair it with plugin names; an eventref without productorder resets it to null.
            pluginOrder = AttValue(eventatts, "productorder", false);
            //Location of second xml file
            referenceXmlFileLocation = Path.GetFullPath(Path.Combine(referenceXmlFileLocation, location));
            Trace.WriteLine("Create program list Xml folder path is " + referenceXmlFileLocation, TraceEventType.Information.ToString());
            if (referenceXmlFileLocation != null)
            {
                this.CreateReferenceProgramList(ref RunThese, referenceXmlFileLocation);
               
            }
            return RunThese;
        }
    }
}
