/*
 * Tracks two string lists for one MSI GUID that is fixed at construction: required GUIDs, which
 * AddGuid keeps free of duplicates, and a feature list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxtaVan.Models
{
    public class NonIndReqByIndCompDetails
    {

        string msiguid;
        public NonIndReqByIndCompDetails(string Msiguid)
        {
            this.msiguid = Msiguid;
            requiredguids= new List<string>();
            featurelist=new List<string>();  

        }

        public string MSIGuid
        {
            get { return this.msiguid; }
            
        }


        List<string> requiredguids;
        public List<string> RequiredGuids
        {
            get { return this.requiredguids; }
            set { this.requiredguids = value; }
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, so the same GUID in different letter case
        /// is stored twice; if RequiredGuids has been set to null, Add and Remove do nothing.
        /// </summary>
        public void AddGuid(string guid)
        {
            if ((requiredguids != null && !requiredguids.Contains(guid)))
                requiredguids.Add(guid);
        }

        public void RemoveGuid(string guid)
        {
            if ((requiredguids != null && requiredguids.Contains(guid)))
                requiredguids.Remove(guid);
        }

        List<string> featurelist;
         public List<string> FeatureList
        {
            get { return this.featurelist; }
            set { this.featurelist = value; }
        }
    }
}
