/*
 * Reads and writes installer response files: XML with a responsefile root, an install element
 * whose text holds key=value lines, and an optional installdirectories element of feature name and
 * location entries. FormTempResponseFile copies an existing response file with its feature-list
 * line replaced, or writes a minimal one; GenerateResponseFile writes a new one from a pre-install
 * feature node. Both set tempResponseFile, which RemoveTempResponseFile deletes, so removal only
 * makes sense after one of them. GetResponsePropertyValues parses the file named in the
 * constructor into a Hashtable and adds the feature install directories under one extra key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Xml;
using System.Collections.Generic;

namespace IxtaVan
{
    [Serializable]
    public class SetupResponses
    {
        /// <summary>
        /// The file GetResponsePropertyValues reads; the write methods take their own paths and do
        /// not use it.
        /// </summary>
        private string responseFileName;
        /// <summary>
        /// Set by either write method and deleted by RemoveTempResponseFile; it is null before a
        /// write method runs.
        /// </summary>
        public string tempResponseFile;
        public SetupResponses(string fileName)
        {
            this.responseFileName = fileName;
        }
        /// <summary>
        /// Returns 1 on success and 0 on any exception, such as a null path before any write method
        /// has run. File.Delete does not throw for a file that does not exist, so that case also
        /// returns 1.
        /// </summary>
        public int RemoveTempResponseFile()
        {
            try
            {
                File.Delete(this.tempResponseFile);
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public int FormTempResponseFile(string responseFile, string featList)
        {
            // A fixed path, set before the empty-list check, so it is set even when that check
            // returns 0; an existing file there is overwritten.
            this.tempResponseFile = "C:\\tempresponse.txt";

            string line = "";


            // An empty or null list returns 0 and writes nothing.
            if (String.IsNullOrEmpty(featList) == true)
            {
                Trace.WriteLine("FormTempResponseFile: Feature list is empty.", TraceEventType.Information.ToString());
                return 0;
            }

            try
            {
                Trace.WriteLine("FormTempResponseFile: Feature List = " + featList, TraceEventType.Information.ToString());
                using (TextReader tr = new StreamReader(responseFile))
                {
                    using (TextWriter tw = new StreamWriter(tempResponseFile))
                    {
                        // Other lines are copied verbatim, and featList goes in unescaped here,
                        // unlike the fallback below.
                        line = tr.ReadLine();
                        while (line != null)
                        {
                            // Every line containing "FeatureForm.SFeatureList" is replaced by the
                            // single feature-list line; the other FeatureForm keys are kept.
                            if (line.Contains("FeatureForm.SFeatureList") == true)
                            {
                                tw.WriteLine("FeatureForm.SFeatureList=" + featList);
                            }
                            else
                            {
                                tw.WriteLine(line);
                            }
                            line = tr.ReadLine();
                        }
                        tw.Close();
                    }
                    tr.Close();
                }
            }
            catch (Exception e)
            {
                // Any failure in the copy, such as a missing source file, lands here; the temp
                // file is reopened and overwritten with a minimal response file. An exception in
                // this write is not caught.
                Trace.WriteLine("No response file found.  Creating a response file based on PreInstallFeatures tag " + e.Message + " " + e.StackTrace, TraceEventType.Information.ToString());
                using (TextWriter tw = new StreamWriter(tempResponseFile))
                {
                    tw.WriteLine("<responsefile>");
                    tw.WriteLine("<install>");
                    // Escape replaces <, >, &, " and ' with XML entities, so "A&B" is written as
                    // "A&amp;B".
                    tw.WriteLine("FeatureForm.SFeatureList=" + System.Security.SecurityElement.Escape(featList));
                    tw.WriteLine("</install>");
                    tw.WriteLine("</responsefile>");
                    tw.Close();
                }
            }

            // Returns 1 after either the copy or the fallback file.
            return 1;
        }
 #region LRNInstaller functions
        /// <summary>
        /// Returns 1 also when featureAndCustomList or preFeatureNode is null, in which case no
        /// file is written. isMultipleFeatureFormCreated picks the MultiDirFeatureForm key prefix
        /// and the installdirectories block instead of the plain FeatureForm keys.
        /// </summary>
        public int GenerateResponseFile(string responseFilePath, string featureList, PreInstallFeatureNode preFeatureNode, SortedList<string, string> featureAndCustomList ,bool isMultipleFeatureFormCreated=false)
        {
            this.tempResponseFile = Path.Combine(responseFilePath, "tempresponse.txt");
            Trace.WriteLine("TempResponse file path = " + this.tempResponseFile, TraceEventType.Information.ToString());

            try
            {
                if (featureAndCustomList != null && preFeatureNode!=null)
                {
                    using (TextWriter tw = new StreamWriter(this.tempResponseFile))
                    {
                        tw.WriteLine("<responsefile>");
                        tw.WriteLine("<install>");

                        if (isMultipleFeatureFormCreated)
                        {
                            // CustomInstallFolder wins; SRegInstallDir is written only when the
                            // custom folder is null, and neither line when both are null.
                            if(preFeatureNode.CustomInstallFolder != null)
                            {
                                tw.WriteLine("MultiDirFeatureForm.SInstallDir=" + System.Security.SecurityElement.Escape(preFeatureNode.CustomInstallFolder.Trim()));
                            }
                            else if (preFeatureNode.SRegInstallDir != null)
                            {
                                tw.WriteLine("MultiDirFeatureForm.SRegInstallDir=" + System.Security.SecurityElement.Escape(preFeatureNode.SRegInstallDir.Trim()));
                            }

                            tw.WriteLine("MultiDirFeatureForm.SFeatureList=" + System.Security.SecurityElement.Escape(featureList));
                            tw.WriteLine("</install>");

                            // Written after </install> as its own element, so
                            // GetResponsePropertyValues reads it separately from the key=value
                            // lines; entries come out in the SortedList's key order.
                            if (featureAndCustomList.Count > 0)
                            {
                                // A key Core with value C:\App produces <feature name="Core"
                                // location ="C:\App"/>.
                                tw.WriteLine("<installdirectories>");
                                foreach (var kvp in featureAndCustomList)
                                {
                                    // Names and paths are XML-escaped, so a quote or '&' reads
                                    // back as written.
                                    tw.WriteLine("<feature name=" + '"'+ System.Security.SecurityElement.Escape(kvp.Key) + '"' + " location =" + '"' + System.Security.SecurityElement.Escape(kvp.Value) +'"' + "/>");
                                }
                                tw.WriteLine("</installdirectories>");
                            }
                        }
                        else
                        {
                            if(preFeatureNode.CustomInstallFolder !=null)
                            {
                                tw.WriteLine("FeatureForm.SInstallDir=" + System.Security.SecurityElement.Escape(preFeatureNode.CustomInstallFolder.Trim()));
                            }
                            else if (preFeatureNode.SRegInstallDir != null)
                            {
                                tw.WriteLine("FeatureForm.SRegInstallDir=" + System.Security.SecurityElement.Escape(preFeatureNode.SRegInstallDir.Trim()));
                            }
                            
                            tw.WriteLine("FeatureForm.SFeatureList=" + System.Security.SecurityElement.Escape(featureList));
                            tw.WriteLine("</install>");
                        }
                        tw.WriteLine("</responsefile>");
                        tw.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as an unwritable folder, is logged as a warning and returns
                // 0.
                Trace.WriteLine("Temp response file cannot be generated. Error = " + e.Message, TraceEventType.Warning.ToString());
                return 0;
            }

            return 1;
        }
        
#endregion
        /// <summary>
        /// Get the properties from the response file
        /// </summary>
        /// <returns></returns>
        public Hashtable GetResponsePropertyValues()
        {
            Hashtable tmp = new Hashtable();
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops the load from fetching external DTDs or entities.
            xmlDoc.XmlResolver = null;
            try
            {

                xmlDoc.Load(this.responseFileName);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error opening response file " + this.responseFileName + " " + e.Message, TraceEventType.Warning.ToString());
                // A load failure returns null, not an empty table, so callers must check for null.
                return null;
            }

            //
            // Read the keys from the responseFile.
            //
            XmlNode node = xmlDoc.SelectSingleNode("responsefile/install");
            XmlNode installDirectoires = xmlDoc.SelectSingleNode(StateConstants.INSTALL_DIRECTORIES_NODE);

            if (node != null)
            {
                // Only the first child's text is read, so all key=value lines must sit in that one
                // text node.
                string datatoread = node.FirstChild.InnerText;

                StringReader s = new StringReader(datatoread);
                try
                {
                    string currline = null;

                    // Empty lines are skipped, but a line of only spaces has no '=' and makes the
                    // method return null.
                    while ((currline = s.ReadLine()) != null)
                    {
                        if (string.IsNullOrEmpty(currline) == false)
                        {


                            // Split on the first '=' only, so "A.B=x=y" gives the value "x=y". A
                            // line with no '=' makes the file unreadable. A repeated key makes
                            // Hashtable.Add throw.
                            string[] innerArray = currline.Split(new char[] { '=' }, 2);
                            // Only the key is trimmed: " FeatureForm.SInstallDir = C:\X" gives the
                            // key "FeatureForm.SInstallDir" and the value " C:\X" with its spaces.
                            if (innerArray.Length < 2)
                            {
                                Trace.WriteLine("Error reading response file " + this.responseFileName + ". The line '" + currline + "' is missing an = between the parameter name and value.");
                                // One bad line discards everything read so far.
                                return null;
                            }
                            //
                            // The trims may not be necessary but are being done in case the config file
                            // contains an extra blank.
                            //
                            tmp.Add(innerArray[0].Trim(), innerArray[1]);
                        }
                    }
                }
                finally
                {
                    if (s != null)
                    {
                        ((IDisposable)s).Dispose();
                    }
                }
            }
            // Runs even without an install element, so the returned table always holds the
            // directories entry, possibly empty.
            ReadInstallDirectories(installDirectoires, tmp);
            return tmp;
        }

        /// <summary>
        /// Builds a feature-name-to-location map from the attributes of each child, using the
        /// attribute names StateConstants.NAME and StateConstants.LOCATION, and stores it in tmp
        /// even when it is empty.
        /// </summary>
        private void ReadInstallDirectories(XmlNode installDirectoires, Hashtable tmp)
        {
            Dictionary<string, string> installDirectories = new Dictionary<string, string>();
            if (installDirectoires != null && installDirectoires.ChildNodes.Count > 0)
            {
                // ChildNodes also includes comments and text, whose Attributes is null; those are
                // logged and skipped.
                foreach (XmlNode eachFeature in installDirectoires.ChildNodes)
                {
                    XmlAttributeCollection attrCollection = eachFeature.Attributes;
                    if (attrCollection != null && attrCollection.Count > 0)
                    {
                        XmlNode nameAttr = attrCollection.GetNamedItem(StateConstants.NAME);
                        XmlNode location = attrCollection.GetNamedItem(StateConstants.LOCATION);

                        if (nameAttr != null && location != null)
                        {
                            string nameKey = nameAttr.Value;
                            string locAttr = location.Value;

                            // A name or location that is empty or only whitespace is skipped.
                            if (!string.IsNullOrWhiteSpace(nameKey) && !string.IsNullOrWhiteSpace(locAttr))
                            {
                                // The first entry for a name wins; later duplicates are only
                                // logged. Names are compared case-sensitively.
                                if (!installDirectories.ContainsKey(nameKey))
                                {
                                    installDirectories.Add(nameKey, locAttr);
                                }
                                else
                                {
                                    Trace.WriteLine(nameKey + "- is a duplicate entry", TraceEventType.Information.ToString());
                                }

                            }
                            else
                            {
                                Trace.WriteLine("feature name or location is empty", TraceEventType.Information.ToString());
                            }
                        }
                        else
                        {
                            Trace.WriteLine("name or location node is null", TraceEventType.Information.ToString());
                        }

                    }
                    else
                    {
                        Trace.WriteLine(eachFeature.ToString() + " - attribute collection is empty", TraceEventType.Information.ToString());
                    }
                }
            }
            else
            {
                Trace.WriteLine("No Install directories found", TraceEventType.Information.ToString());
            }
            // The indexer, unlike Add, replaces any value already under this key instead of
            // throwing.
            tmp[StateConstants.FEATURE_INSTALL_DIRECTORIES] = installDirectories;
        }

    }
}
