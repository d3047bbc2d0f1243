/*
 * Saves chosen entries of the shared setup property table to an XML file and loads them back, so
 * setup can resume in a later run. A fixed list of key names selects what is written. Each kept
 * pair is wrapped in CreateEntry, and the list goes through DataContractSerializer, whose known
 * types come from CreateEntry's attributes. SetAppPathLocation must run first to set the file
 * path. Loading copies every saved entry back into the caller's table and rebuilds each quick-pick
 * node's parent list from its serialised string list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace IxtaVan
{
    public class XMLHashSerialization
    {
        /// <summary>
        /// Whitelist of property keys written by SerializeHashTable; the names must match keys
        /// exactly, case included.
        /// </summary>
        private ArrayList ListOfEntriesNeedToSerialize = new ArrayList();

        /// <summary>
        /// File name joined to the folder given to SetAppPathLocation.
        /// </summary>
        public const string XMLHashTableFile = "aaSerialize.dat";

        /// <summary>
        /// Null until SetAppPathLocation runs. While it is null, DeserializeHashTable finds no file
        /// and returns false, and serializing fails inside its catch.
        /// </summary>
        private string XMLLocation;

        public void SetAppPathLocation(string appPath)
        {
            XMLLocation = appPath;
            XMLLocation = Path.Combine(XMLLocation, XMLHashTableFile);
        }

        SortedList<string, ArrayList> FeaturesRemovedPerMsi = new SortedList<string, ArrayList>();

        /// <summary>
        /// Initializes a new instance of the <see cref="XMLHashSerialization"/> class.
        /// </summary>
        public XMLHashSerialization()
        {
            //Add the items that need to be serialized
            ListOfEntriesNeedToSerialize.Add("featuresaddedpermsi");
            ListOfEntriesNeedToSerialize.Add("featuresremovedpermsi"); 
            ListOfEntriesNeedToSerialize.Add("requiremsiremove");          
            ListOfEntriesNeedToSerialize.Add("listfeaturenodes"); 
            ListOfEntriesNeedToSerialize.Add("listquickpicknodes");
            ListOfEntriesNeedToSerialize.Add("listmsiproductguids");
            ListOfEntriesNeedToSerialize.Add("listmsis");
            ListOfEntriesNeedToSerialize.Add("featurenodesadded"); 
            ListOfEntriesNeedToSerialize.Add("qpselected");
            ListOfEntriesNeedToSerialize.Add("xmlfile"); 
            ListOfEntriesNeedToSerialize.Add("prespecifiedfeatures");                             
            ListOfEntriesNeedToSerialize.Add("quickpickselectmode");
            ListOfEntriesNeedToSerialize.Add("selectedquickpicks");
            ListOfEntriesNeedToSerialize.Add("productsbeingupgraded");
            ListOfEntriesNeedToSerialize.Add("upgraderules");
            ListOfEntriesNeedToSerialize.Add("upgradeguid");
            ListOfEntriesNeedToSerialize.Add("custominstallationcheck");
            ListOfEntriesNeedToSerialize.Add("dontshowfeatureform");                     
            ListOfEntriesNeedToSerialize.Add("maininstallfolder");
            ListOfEntriesNeedToSerialize.Add("productguid");
            ListOfEntriesNeedToSerialize.Add("productchanges");
            ListOfEntriesNeedToSerialize.Add("installaction");
            ListOfEntriesNeedToSerialize.Add("isreturnlater");
            ListOfEntriesNeedToSerialize.Add("installSQLServerManually");
            ListOfEntriesNeedToSerialize.Add("independentComponentFrommsi");
            ListOfEntriesNeedToSerialize.Add("unavailableproductguids");
        }

        #region Functions

        /// <summary>
        /// Creates the file stream the state is written to.
        /// </summary>
        /// <returns></returns>
        private FileStream GetSerializedFileStream()
        {
            // FileMode.Create truncates any earlier save, so each save replaces the whole state.
            return new FileStream(XMLLocation, FileMode.Create, FileAccess.Write);
        }

        /// <summary>
        /// Deletes the serialized file.
        /// </summary>
        public void DeleteSerializedFile()
        {
        }

        /// <summary>
        /// Serializes the hash table.
        /// </summary>
        /// <param name="hashProps">The hash props.</param>
        public Hashtable SerializeHashTable(Hashtable hashProps)
        {
            // All failures are logged and swallowed. A failed WriteObject deletes the partly
            // written file, so a later load finds no saved state.
            try
            {
                //Open the file stream to serialize the hashtable
                FileStream fs = GetSerializedFileStream();
                Hashtable serialHash = new Hashtable();
                // Shallow clone: keys are removed from the copy only, and the values are shared
                // with the caller's table.
                serialHash = hashProps.Clone() as Hashtable;

                //Take out the items that do not need to be serialized
                foreach (object s in hashProps.Keys)
                {
                    bool flag = false;
                    foreach (object serialentry in ListOfEntriesNeedToSerialize)
                    {
                        // Each key is compared by its text with every whitelisted name. Keys
                        // "xmlfile", "listmsis" and "tempdata" leave only the first two, so two
                        // entries are written.
                        if (s.ToString().CompareTo(serialentry.ToString()) == 0)
                        {
                            flag = true;
                        }
                    }
                    if (!flag)
                    {
                        serialHash.Remove(s);
                    }
                }

                // Capacity is the whitelist size, an upper bound on the entries kept.
                List<CreateEntry> serialObjects = new List<CreateEntry>(ListOfEntriesNeedToSerialize.Count);

                foreach (object key in serialHash.Keys)
                {
                    serialObjects.Add(new CreateEntry(key, serialHash[key]));
                }

                // The serializer is built for List<CreateEntry>; a value whose type is not among
                // CreateEntry's known types makes WriteObject throw.
                DataContractSerializer bformatter = new DataContractSerializer(new List<CreateEntry>().GetType());


                try
                {
                    //Serialize the entries as XML
                    bformatter.WriteObject(fs, serialObjects);
                }
                catch (Exception serex)
                {
                    Trace.WriteLine("Unexpected exception while serializing binary stream" + serex.Message + " " + serex.StackTrace, TraceEventType.Error.ToString());
                    fs.Close();
                    File.Delete(XMLLocation);
                }

                //Close the file stream and set the object to null
                fs.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Unexpected exception " + ex.Message + " " + ex.StackTrace, TraceEventType.Error.ToString());
            }
            // Returns the caller's table unchanged, not the filtered copy.
            return hashProps;
        }


        /// <summary>
        /// Deserializes the hash table.
        /// </summary>
        /// <param name="HashProps">The hash props.</param>
        /// <returns></returns>
        public bool DeserializeHashTable(ref Hashtable HashProps)
        {
            // No saved file, or no location set, means there is nothing to restore.
            if (!File.Exists(XMLLocation))
            {
                return false;
            }

            using (FileStream fs = new FileStream(XMLLocation, FileMode.Open))
            {
                DataContractSerializer bformatter = new DataContractSerializer(new List<CreateEntry>().GetType());
                // Read and parse errors are not caught here and reach the caller.
                List<CreateEntry> serialObjects = (List<CreateEntry>)bformatter.ReadObject(fs);
                foreach (var entry in serialObjects)
                {
                    // Key names match ignoring case here, unlike the filter used when saving.
                    // Every saved entry overwrites the caller's value for that key.
                    if (String.Compare(entry.Key.ToString(), "featuresaddedpermsi", true) == 0) 
                    {
                        HashProps[entry.Key] = entry.Value;
                    }
                    else if (String.Compare(entry.Key.ToString(), "listquickpicknodes", true) == 0)
                    {
                        // The node list is read back through StateConstants.LISTQUICKPICKNODES,
                        // and each node's parent list is rebuilt before the list is stored again.
                        HashProps[entry.Key] = entry.Value;
                        FeatureCollection m_quickpickList = HashProps[StateConstants.LISTQUICKPICKNODES] as FeatureCollection;
                        foreach (FeatureNode quickpicknode in m_quickpickList)
                        {
                            if (quickpicknode.QPParentListSerialisation.Count > 0)
                            {
                                // Each name gets a leading comma: ["A", "B"] becomes ",A,B". Nodes
                                // with an empty list keep their deserialized QPParentList.
                                StringBuilder qpprentlist = new StringBuilder();
                                foreach (string currentnode in quickpicknode.QPParentListSerialisation)
                                {
                                    qpprentlist.Append(",");
                                    qpprentlist.Append(currentnode);
                                }
                                quickpicknode.QPParentList = qpprentlist;
                            }
                        }
                        HashProps[entry.Key] = m_quickpickList;
                    }
                    else
                        HashProps[entry.Key] = entry.Value;
                    
                }
                fs.Close();

                // True once every entry has been copied.
                return true;
            }

            
            
        }

        #endregion
    }
}
