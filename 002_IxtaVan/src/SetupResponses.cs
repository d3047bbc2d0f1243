/*
 * Produces and parses installer response files: XML with a responsefile root whose install element
 * holds name=value lines as text. FormTempResponseFile rewrites an existing response file with a
 * new feature list. GenerateResponseFile writes a fresh one from a pre-install feature node. Both
 * store the written path in tempResponseFile, which RemoveTempResponseFile later deletes.
 * GetResponsePropertyValues reads the file named at construction into a Hashtable of properties
 * and adds a per-feature install directory dictionary taken from the installdirectories element.
 * Most failures are logged and reported as a 0 or null return value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Linq;
using System.Runtime.Serialization;

namespace IxtaVan
{
    [DataContract]
    public class SetupResponses
    {
        /// <summary>
        /// File read by GetResponsePropertyValues; it is set only by the constructor.
        /// </summary>
        string responseFileName;
        /// <summary>
        /// Path of the last file written by FormTempResponseFile or GenerateResponseFile, and the
        /// file RemoveTempResponseFile deletes; it is null until one of those runs.
        /// </summary>
        public string tempResponseFile;

        public SetupResponses(string fileName)
        {
            responseFileName = fileName;
        }
        /// <summary>
        /// Returns 1 when File.Delete completes, which includes a path where no file exists.
        /// Returns 0 when it throws, for example while tempResponseFile is still null or the file
        /// is locked.
        /// </summary>
        public int RemoveTempResponseFile()
        {
            try
            {
                File.Delete(tempResponseFile);
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Copies responseFile line by line, replacing every line that contains "FeatureForm.SFeatureList" with
        /// one feature-list line. Returns 0 only when featList is empty.
        /// </summary>
        public int FormTempResponseFile(string responseFile, string featList)
        {
            // Assigned before the empty check, so even a 0 result leaves tempResponseFile pointing
            // at this fixed path.
            tempResponseFile = @"C:\tempresponse.txt";

            string tempResponse = "";

            if (string.IsNullOrEmpty(featList))
            {
                Trace.WriteLine("FormTempResponseFile: Feature list is empty.", TraceEventType.Information.ToString());
                return 0;
            }

            try
            {
                Trace.WriteLine("FormTempResponseFile: Feature List = " + featList, TraceEventType.Information.ToString());

                // Both files stay open together, so lines are streamed one at a time instead of
                // being loaded whole.
                using (TextReader tr = new StreamReader(responseFile))
                {
                    using (TextWriter tw = new StreamWriter(tempResponseFile))
                    {
                        tempResponse = tr.ReadLine();

                        while (tempResponse != null)
                        {
                            // This matches anywhere in the line, including MultiDirFeatureForm
                            // lines. With featList "b,c", "FeatureForm.SFeatureList=a" becomes
                            // "FeatureForm.SFeatureList=b,c", and "FeatureForm.SInstallDir=X" is
                            // kept as is.
                            if (tempResponse.Contains("FeatureForm.SFeatureList"))
                            {
                                tw.WriteLine("FeatureForm.SFeatureList=" + featList);
                            }
                            else
                            {
                                tw.WriteLine(tempResponse);
                            }

                            tempResponse = tr.ReadLine();

                        }
                        tw.Close();
                    }
                    tr.Close();
                }
            }
            catch (Exception a_InExp)
            {
                // Any exception from the copy lands here, not only a missing file. The fallback
                // overwrites the temp file with a minimal XML file holding just the feature list,
                // escaped for XML, while the copy path writes featList as is. An exception while
                // writing the fallback is not caught and reaches the caller.
                Trace.WriteLine("No response file found.  Creating a response file based on PreInstallFeatures tag "
                    + a_InExp.Message + " " + a_InExp.StackTrace,
                    TraceEventType.Information.ToString());

                using (TextWriter tw = new StreamWriter(tempResponseFile))
                {
                    tw.WriteLine("<responsefile>");
                    tw.WriteLine("<install>");
                    tw.WriteLine("FeatureForm.SFeatureList=" + System.Security.SecurityElement.Escape(featList));
                    tw.WriteLine("</install>");
                    tw.WriteLine("</responsefile>");
                    tw.Close();
                }
            }
            // 1 covers both the copied file and the fallback file.
            return 1;
        }

        public int GenerateResponseFile(string responseFilePath,
            string featureList,
            PreInstallFeatureNode preFeatureNode,
            SortedList<string, string> featureAndCustomList,
            Dictionary<string, string> minGuiXmlValues,
            bool isMultipleFeatureFormCreated = false)
        {
            // Unlike FormTempResponseFile, the temp file goes into the folder the caller gives.
            tempResponseFile = Path.Combine(responseFilePath, "tempresponse.txt");
            Trace.WriteLine("TempResponse file path = " + tempResponseFile, TraceEventType.Information.ToString());
            try
            {
                // With either argument null nothing is written, yet the method still returns 1 and
                // tempResponseFile names a file that may not exist.
                if (featureAndCustomList != null && preFeatureNode != null)
                {
                    using (TextWriter tw = new StreamWriter(tempResponseFile))
                    {
                        tw.WriteLine("<responsefile>");
                        tw.WriteLine("<install>");

                        // The flag picks the property prefix: MultiDirFeatureForm when true,
                        // FeatureForm otherwise. Only the multi-directory form also gets the
                        // installdirectories element.
                        if (isMultipleFeatureFormCreated) 
                        {  
                            // A custom folder takes precedence over SRegInstallDir, and if both
                            // are null no directory line is written. Values are trimmed and
                            // escaped so characters such as & survive XML loading.
                            if (preFeatureNode.CustomInstallFolder != null)
                            {
                                tw.WriteLine("MultiDirFeatureForm.SInstallDir=" + System.Security.SecurityElement.Escape(preFeatureNode.CustomInstallFolder.Trim()));
                            }
                            else if (preFeatureNode.SRegInstallDir != null)
                            {
                                tw.WriteLine("MultiDirFeatureForm.SRegInstallDir=" + System.Security.SecurityElement.Escape(preFeatureNode.SRegInstallDir.Trim()));
                            }


                            tw.WriteLine("MultiDirFeatureForm.SFeatureList=" + System.Security.SecurityElement.Escape(featureList));

                            if (minGuiXmlValues != null)
                            {
                                // Each extra key=value line is written after the feature list;
                                // keys are written as they are and only values are escaped.
                                foreach (KeyValuePair<string, string> individualMinGuiData in minGuiXmlValues)
                                {
                                    tw.WriteLine(individualMinGuiData.Key + "=" + System.Security.SecurityElement.Escape(individualMinGuiData.Value));
                                }
                            }
                            // install is closed before installdirectories, so the directory list
                            // is a sibling of install inside responsefile.
                            tw.WriteLine("</install>");

                            #region Writing install dirctory list
                            // An empty list writes no installdirectories element at all;
                            // SortedList enumerates in sorted key order, so features appear sorted
                            // by name.
                            if (featureAndCustomList.Count > 0)
                            {
                                tw.WriteLine("<installdirectories>");
                                foreach (var individualFolderCustomization in featureAndCustomList)
                                {
                                    // Each entry becomes one self-closing feature element; for
                                    // example, key Core with value D:\App gives name="Core"
                                    // location ="D:\App".
                                    tw.WriteLine("<feature name=\"" + System.Security.SecurityElement.Escape(individualFolderCustomization.Key) + "\" location =\"" + System.Security.SecurityElement.Escape(individualFolderCustomization.Value) + "\"/>");
                                }
                                tw.WriteLine("</installdirectories>");
                            }
                            #endregion
                        }
                        else
                        {
                            if (preFeatureNode.CustomInstallFolder != null)
                            {
                                tw.WriteLine("FeatureForm.SInstallDir=" + System.Security.SecurityElement.Escape(preFeatureNode.CustomInstallFolder.Trim()));
                            }
                            else if (preFeatureNode.SRegInstallDir != null)
                            {
                                tw.WriteLine("FeatureForm.SRegInstallDir=" + System.Security.SecurityElement.Escape(preFeatureNode.SRegInstallDir.Trim()));
                            }

                            tw.WriteLine("FeatureForm.SFeatureList=" + System.Security.SecurityElement.Escape(featureList));
                            if (minGuiXmlValues != null)
                            {
                                foreach (KeyValuePair<string, string> individualMinGuiData in minGuiXmlValues)
                                {
                                    tw.WriteLine(individualMinGuiData.Key + "=" + System.Security.SecurityElement.Escape(individualMinGuiData.Value));
                                }
                            }
                            tw.WriteLine("</install>");
                        }
                        tw.WriteLine("</responsefile>");
                        tw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in either branch, such as an unwritable folder, returns 0 after
                // logging; the using block still closes any partly written file.
                Trace.WriteLine("Temp response file cannot be generated. Error = " + ex.Message, TraceEventType.Warning.ToString());
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Returns null when the file fails to load as XML or a property line lacks '='. Otherwise
        /// it returns a table from property name to value, plus the feature directory dictionary.
        /// </summary>
        public Hashtable GetResponsePropertyValues()
        {
            Hashtable hashtable = new Hashtable();

            XmlDocument doc = new XmlDocument();
            XmlNode installNode, installDirectoiresNode;

            try
            {
                doc.Load(responseFileName);
            }
            catch (Exception excep)
            {
                Trace.WriteLine("Error opening response file " + responseFileName + " " + excep.Message, TraceEventType.Warning.ToString());

                return null;
            }

            // Property lines live in the text of install's first child, so they are read as plain
            // lines, not as XML elements.
            installNode = doc.SelectSingleNode("responsefile/install");
            
            installDirectoiresNode = doc.SelectSingleNode(StateConstants.INSTALL_DIRECTORIES_NODE);

            if (installNode != null)
            {
                using (StringReader reader = new StringReader(installNode.FirstChild.InnerText))
                {
                    string inputLine = null;
                    char[] delimiter = new char[] { '=' };

                    while ((inputLine = reader.ReadLine()) != null)
                    {
                        // Trimming before the checks lets indented lines, blank lines and comment
                        // lines be handled alike.
                        inputLine = inputLine.Trim();

                        // skip over blank lines and comments
                        if (string.IsNullOrEmpty(inputLine) || inputLine.StartsWith("//"))
                        {
                            continue;
                        }
                        // Splitting into at most 2 parts keeps any later '=' in the value:
                        // "A.B=x=y" gives key "A.B" and value "x=y".
                        string[] tokens = inputLine.Split(delimiter, 2);
                        // One malformed line rejects the whole file and discards the properties
                        // already read.
                        if (tokens.Length < 2)
                        {
                            Trace.WriteLine("Error reading response file " + responseFileName + ". The line '" + inputLine + "' is missing an = between the parameter name and value.");

                            return null;
                        }
                        // Hashtable.Add throws on a repeated property name, and nothing in this
                        // method catches it.
                        hashtable.Add(tokens[0], tokens[1]);
                    }
                }
            }

            // The marker is added only when the file has no configurator element; a file that
            // already sets IsConfigurator.ResponseFile inside install makes this Add throw.
            if (doc.SelectSingleNode("responsefile/configurator") == null)
            {
                hashtable.Add("IsConfigurator.ResponseFile", "true");
            }

            // Runs even without an install node, so a successful result always carries the
            // directory dictionary.
            ReadInstallDirectories(installDirectoiresNode , hashtable);

            return hashtable;
        }

        /// <summary>
        /// Collects feature-to-folder pairs from the children of the given node; children that are
        /// skipped are only traced.
        /// </summary>
        private void ReadInstallDirectories( XmlNode installDirectoires, Hashtable tmp)
        {
            Dictionary<string, string> featInstallDirs = new Dictionary<string,string>();
            
            if (installDirectoires != null  && installDirectoires.ChildNodes.Count > 0)
            {
                // Non-element children such as comments have null Attributes and fall through to
                // the last else branch.
                foreach (XmlNode featureNode in installDirectoires.ChildNodes)
                {
                    XmlAttributeCollection nodeAttributeCollection = featureNode.Attributes;

                    if (nodeAttributeCollection!=null && nodeAttributeCollection.Count>0)
                    {
                        XmlNode featureNameNode = nodeAttributeCollection.GetNamedItem(StateConstants.NAME);
                        XmlNode featureLocationNode = nodeAttributeCollection.GetNamedItem(StateConstants.LOCATION);
                        if (featureNameNode!=null && featureLocationNode!=null)
                        {
                            string featureName = featureNameNode.Value;
                            string location = featureLocationNode.Value;
                            // Names or locations that are whitespace only count as empty.
                            if (!string.IsNullOrWhiteSpace(featureName) && !string.IsNullOrWhiteSpace(location))
                            {
                                // For a repeated feature name the first location is kept, and
                                // later ones are only traced.
                                if (!featInstallDirs.ContainsKey(featureName))
                                {
                                    featInstallDirs.Add(featureName, location);
                                }
                                else 
                                {
                                    Trace.WriteLine(featureName + "- is a duplicate entry", TraceEventType.Information.ToString());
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
                        Trace.WriteLine(featureNode.ToString() + " - attribute collection is empty", TraceEventType.Information.ToString());
                    }
                }
            }
            else 
            {
                Trace.WriteLine("No Install directories found", TraceEventType.Information.ToString());
            }
            
            // The indexer overwrites any earlier value, and an empty dictionary is stored when no
            // entry qualifies.
            tmp[StateConstants.FEATURE_INSTALL_DIRECTORIES] = featInstallDirs; 
        }
    } 
}
