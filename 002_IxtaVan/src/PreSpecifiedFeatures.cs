/*
 * Collects distinct feature names in a hashtable, each stored as both key and value, and answers
 * membership and count queries.
 */
using System;

namespace IxtaVan
{
    [Serializable]
    public class PreSpecifiedFeatures
    {
        System.Collections.Hashtable FeatureList = new System.Collections.Hashtable();

        public void Add(string Feature)
        {
            // Skipping known names avoids the ArgumentException that Hashtable.Add throws on
            // duplicates, so Count counts distinct names.
            if (!this.FeatureList.Contains(Feature))
            {
                this.FeatureList.Add(Feature, Feature);
            }
        }

        public bool ContainsFeature(string featurename)
        {
            return FeatureList.ContainsKey(featurename);
        }

        public Int32 Count
        {
            get
            {
                return FeatureList.Count;
            }
        }
    }
}
