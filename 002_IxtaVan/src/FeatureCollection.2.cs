namespace IxtaVan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Defines the <see cref="FeatureCollection" />
    /// </summary>
    [Serializable]
    public class FeatureCollection : IEnumerable
    {
        /// <summary>
        /// Gets or sets a value indicating whether CostingComplete
        /// </summary>
        public bool CostingComplete;

        /// <summary>
        /// Gets or sets the FeatureList
        /// </summary>
        private Dictionary<String, FeatureNode> FeatureList = new Dictionary<String, FeatureNode>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureCollection"/> class.
        /// </summary>
        public FeatureCollection() { }

        /// <summary>
        /// Gets the Count
        /// </summary>
        public int Count => FeatureList.Count;

        /// <summary>
        /// The this
        /// </summary>
        /// <param name="f">The f<see cref="FeatureNode"/></param>
        /// <returns>The <see cref="FeatureNode"/></returns>
        public FeatureNode this[FeatureNode f]
        {
            get
            {
                String s = f.FeatureName;
                String g = f.MSIProdGuid;
                return GetFeatureNode(s, g);
            }
        }

        /// <summary>
        /// The this
        /// </summary>
        /// <param name="NameGuidPair">The NameGuidPair<see cref="String"/></param>
        /// <returns>The <see cref="FeatureNode"/></returns>
        public FeatureNode this[String NameGuidPair]
        {
            // The key must contain a '.'. Otherwise s1[1] throws IndexOutOfRangeException. Only
            // the first two parts are used, so names or guids containing '.' resolve to a
            // different key.
            get
            {
                String[] s1 = NameGuidPair.Split('.');
                String s2 = s1[0];
                String s3 = s1[1];
                return this[s2, s3];
            }
        }

        /// <summary>
        /// The this
        /// </summary>
        /// <param name="fname">The fname<see cref="String"/></param>
        /// <param name="guid">The guid<see cref="String"/></param>
        /// <returns>The <see cref="FeatureNode"/></returns>
        public FeatureNode this[String fname, String guid] => GetFeatureNode(fname, guid);

        /// <summary>
        /// The MakeIndex
        /// </summary>
        /// <param name="fn">The fn<see cref="FeatureNode"/></param>
        /// <returns>The <see cref="String"/></returns>
        private String MakeIndex(FeatureNode fn)
        {
            String FeatureName = fn.FeatureName;
            String GuidName = fn.MSIProdGuid;
            return MakeIndex(FeatureName, GuidName);
        }

        /// <summary>
        /// The MakeIndex
        /// </summary>
        /// <param name="fname">The fname<see cref="String"/></param>
        /// <param name="msiguid">The msiguid<see cref="String"/></param>
        /// <returns>The <see cref="String"/></returns>
        private String MakeIndex(String fname, String msiguid)
        {
            var sb = new StringBuilder();
            if (msiguid == null)
            {
                _ = sb.Append(fname);
            }
            else
            {
                _ = sb.AppendFormat("{0}.{1}", fname, msiguid);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The AddFeature
        /// </summary>
        /// <param name="fn">The fn<see cref="FeatureNode"/></param>
        public void AddFeature(FeatureNode fn)
        {
            // Null nodes are ignored. A key already taken is retried as QPParent + "." + key, such
            // as "P.Core.{A1}". GetFeatureNode never builds that form, so such nodes are reached
            // only by enumeration. A second clash is dropped without notice.
            if (fn != null)
            {
                String s = MakeIndex(fn);
                if (FeatureList.ContainsKey(s))
                {
                    s = fn.QPParent + "." + s;
                    if (FeatureList.ContainsKey(s))
                    {
                        return;
                    }
                }

                FeatureList.Add(s, fn);
            }
        }

        /// <summary>
        /// The AddFeatureRange
        /// </summary>
        /// <param name="fc">The fc<see cref="FeatureCollection"/></param>
        public void AddFeatureRange(FeatureCollection fc)
        {
            if (fc != null)
            {
                foreach (FeatureNode f in fc)
                {
                    AddFeature(f);
                }
            }
        }

        /// <summary>
        /// The GetFeatureNode
        /// </summary>
        /// <param name="FeatureName">The FeatureName<see cref="String"/></param>
        /// <param name="msiGuid">The msiGuid<see cref="String"/></param>
        /// <returns>The <see cref="FeatureNode"/></returns>
        public FeatureNode GetFeatureNode(String FeatureName, String msiGuid)
        {
            String s = MakeIndex(FeatureName, msiGuid);
            if (FeatureList.ContainsKey(s))
            {
                return FeatureList[s];
            }

            return null;
        }

        /// <summary>
        /// The ContainsKey
        /// </summary>
        /// <param name="featureNode">The featureNode<see cref="FeatureNode"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool ContainsKey(FeatureNode featureNode)
        {
            String Idx = MakeIndex(featureNode);
            return FeatureList.ContainsKey(Idx);
        }

        /// <summary>
        /// The System.Collections.IEnumerable.GetEnumerator
        /// </summary>
        /// <returns>The <see cref="IEnumerator"/></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates nodes only, not their keys.
            return FeatureList.Values.GetEnumerator();
        }
    }
}
