/*
 * Treats two feature nodes as equal when their feature names match ignoring case; both nodes and
 * names must be non-null.
 */
using System;
using System.Collections.Generic;

namespace IxtaVan
{
    public class FeatureNodeComparer:IEqualityComparer<FeatureNode>
    {

        public bool Equals (FeatureNode fnode1, FeatureNode fnode2)
        {
            return fnode1.FeatureName.Equals(fnode2.FeatureName, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(FeatureNode obj)
        {
            // Uses the same case-insensitive comparer, so names equal by Equals hash alike.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.FeatureName);
        }
    }
}
