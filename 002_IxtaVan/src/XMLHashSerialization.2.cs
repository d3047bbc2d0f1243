/*
 * Saves selected entries of the shared property table to a binary file and restores them later.
 * SetAppPathLocation must be called first to set the file location. SerializeHashTable keeps only
 * keys on a fixed allow list, wraps each pair in a CreateEntry and writes the list with
 * BinaryFormatter. DeserializeHashTable reads that list back and copies each pair into the
 * caller's table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Diagnostics;
using IxtaVan;

namespace IxtaVan
{
    public class XMLHashSerialization
    {
        #region Class Variables
        public const string XMLHashTableFile = "aaSerialize.dat";
        /// <summary>
        /// Null until SetAppPathLocation runs; after that it is the given folder joined with the
        /// file name above.
        /// </summary>
        private string XMLLocation = null;
        public void SetAppPathLocation(string appPath)
        {
            XMLLocation = appPath;
            XMLLocation = System.IO.Path.Combine(XMLLocation, XMLHashTableFile);
        }
        /// <summary>
        /// Allow list of property keys that get saved; a key must match one of these strings
        /// exactly, including case.
        /// </summary>
        ArrayList ListOfEntriesNeedToSerialize = new ArrayList();
        #endregion

        public XMLHashSerialization()
        {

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

        }

        private FileStream GetSerializedFileStream()
        {
            FileStream fstream = null;
            // FileMode.Create replaces any existing file, so each save overwrites the previous
            // one.
            fstream = new FileStream(XMLLocation, FileMode.Create, FileAccess.Write);
            return fstream;
        }


        public void DeleteSerializedFile()
        {
        }

        /// <summary>
        /// Returns the original table untouched, including keys that were not saved. Errors, such
        /// as a null location or a value that cannot be serialized, are traced rather than thrown.
        /// </summary>
        public Hashtable SerializeHashTable(Hashtable hashProps)
        {
            try
            {
                FileStream ostream = this.GetSerializedFileStream();
                BinaryFormatter formatter = new BinaryFormatter();

                Hashtable ht = new Hashtable();
                // Keys are removed from a clone so the loop can keep enumerating the original
                // table's keys while entries are dropped.
                ht = (Hashtable)hashProps.Clone();
                foreach (object hashKey in hashProps.Keys)
                {
                    bool isFound = false;
                    foreach (Object AllowedKey in this.ListOfEntriesNeedToSerialize)
                    {
                        // Keys are compared by their string form, so a non-string key whose
                        // ToString matches an allowed name is also kept.
                        if (hashKey.ToString().CompareTo(AllowedKey.ToString()) == 0)
                        {
                            isFound = true;
                        }
                    }
                    if (isFound == false)
                    {
                        ht.Remove(hashKey);
                    }
                }
                // The capacity is the size of the allow list, which is the most entries that can
                // pass the filter.
                List<CreateEntry> SerializeableData = new List<CreateEntry>(this.ListOfEntriesNeedToSerialize.Count);
                foreach (object hashKey in ht.Keys)
                {
                    SerializeableData.Add(new CreateEntry(hashKey, ht[hashKey]));
                }
                try
                {
                    formatter.Serialize(ostream, SerializeableData);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Unexpected exception while serializing binary stream" + ex.Message + " " + ex.StackTrace, TraceEventType.Error.ToString());
                }
                ostream.Close();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Unexpected exception " + ex.Message + " " + ex.StackTrace, TraceEventType.Error.ToString());
            }
            return hashProps;
        }


        /// <summary>
        /// Returns false when no file exists, including when the location was never set. Otherwise
        /// each saved pair is written into HashProps, replacing values under the same key and
        /// leaving other keys alone. Read and format exceptions reach the caller.
        /// </summary>
        public bool DeserializeHashTable(ref Hashtable HashProps)
        {
            if (!File.Exists(this.XMLLocation))
                return false;
            using (FileStream stream = new FileStream(this.XMLLocation, FileMode.Open))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                List<CreateEntry> lst = (List<CreateEntry>)formatter.Deserialize(stream);
                foreach (var item in lst)
                {
                    HashProps[item.Key] = item.Value;
                }
                stream.Close();
                return true;
            }
        }
    }

    /// <summary>
    /// Marked serializable so BinaryFormatter can write a list of these; each holds one key and
    /// value from the property table, and those values must be serializable too.
    /// </summary>
    [Serializable()]
    public class CreateEntry
    {
        public Object Key = null;
        public Object Value = null;
        public CreateEntry()
        {
            //do nothing;
        }
        public CreateEntry(Object key, Object value)
        {
            Key = key;
            Value = value;
        }
    }
}
