/*
 * Describes one install media entry. The constructor records its name, feature list, media name
 * and product id, SetDVDInfo copies further details from an XML node's attributes, and
 * SetDVDFeatures builds a comma-separated feature string without repeating names. Separately,
 * setFeatureStatus keeps a list of feature names whose last reported status was false, and
 * GetFeatureList joins that list with commas.
 */
using System;
using System.Xml;
using System.Collections;

namespace IxtaVan
{
    [Serializable]
    public class PreInstallFeatureNode
    {
        public string name;
        public string DVDname;
        public string DVDDescription;
        public string DVDVersion;
        public  string DVDFeatures;
        public string featList;
        public string mainproductid;
        public string productId;
        public string responseFilePath;
        public string CustomInstallFolder;
        public string SRegInstallDir;
        /// <summary>
        /// Scratch slot reused for each attribute lookup in SetDVDInfo; afterwards it holds the
        /// last node looked up, or null.
        /// </summary>
        XmlNode xnode;

        /// <summary>
        /// Names whose most recent status was false, in the order they were first added; a true
        /// status removes the name.
        /// </summary>
        ArrayList  Feat_Status= new ArrayList();
        public  PreInstallFeatureNode(string name,string featurelist, string DVD,string prodctId)
        {
            this.name = name;
            this.featList = featurelist;
            this.DVDname = DVD;
            this.productId = prodctId;
        }

        public void SetDVDInfo(XmlNode xn)
        {
            // Attributes is null for nodes that are not elements, and then no field changes; an
            // attribute missing from the node likewise leaves its field as it was, so repeated
            // calls overwrite only what the new node supplies.
            XmlAttributeCollection att = xn.Attributes;
            
            if (att != null)
            {

                xnode = att.GetNamedItem("description");
                if (xnode != null)
                {
                    this.DVDDescription = xnode.Value.ToString();

                }
                xnode = att.GetNamedItem("version");
                if (xnode != null)
                {
                    this.DVDVersion = xnode.Value.ToString();

                }
                xnode = att.GetNamedItem("mainproductid");
                if (xnode != null)
                {
                    this.mainproductid = xnode.Value.ToString();

                }
                xnode = att.GetNamedItem("responsefile");
                if (xnode != null)
                {
                    this.responseFilePath = xnode.Value.ToString();

                }
                xnode = att.GetNamedItem("custominstallfolder");
                if (xnode != null)
                {
                    this.CustomInstallFolder = xnode.Value;
                    
                }
                xnode = att.GetNamedItem("sreginstalldir");
                if (xnode != null)
                {
                    this.SRegInstallDir = xnode.Value;

                }
            }
            
        }

        /// <summary>
        /// Example: ("A", false) twice leaves one "A" because of the Contains check; a later ("A",
        /// true) removes it, and ("B", true) on an absent name does nothing.
        /// </summary>
        public void setFeatureStatus(string FeatureName, bool status)
        {
            if (status == true)
            {
                if (Feat_Status.Contains(FeatureName))
                {
                    Feat_Status.Remove(FeatureName);
                }
            }
            else
            {
                if (!Feat_Status.Contains(FeatureName))
                {
                    Feat_Status.Add(FeatureName);
                }
            }
        }

        /// <summary>
        /// Example: calls with "X", "Y", "X" give "X", then "X,Y", then still "X,Y"; an argument
        /// with commas is compared as one name, so "X,Y" against "X,Y" is not found and the result
        /// becomes "X,Y,X,Y".
        /// </summary>
        public void  SetDVDFeatures(string FeatureList)
        {
            // DVDFeatures starts null, so the first call assigns the argument as is, even when it
            // is null or empty.
            if (this.DVDFeatures==null)
            {
                DVDFeatures = FeatureList;
                return;
            }

            // This compares whole comma-separated names, so only a name already in the list is
            // not appended again.
            if (Array.IndexOf(this.DVDFeatures.Split(','), FeatureList) < 0)
            { this.DVDFeatures = this.DVDFeatures + "," + FeatureList; }


        }

        public string GetFeatureList()
        {
            // Starts null rather than empty, so the method returns null when no feature has a
            // false status; otherwise names come out in list order, so A then C gives "A,C".
            string featlist =null;
            foreach (string feat in Feat_Status)
            {

                if (featlist != null)
                {
                    featlist = featlist + "," + feat;
                }
                else
                {
                    featlist = feat;
                }

                
            }
            return featlist;
        }
    }

    
}
