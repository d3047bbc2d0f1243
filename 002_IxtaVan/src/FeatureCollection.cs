/*
 * Stores FeatureNode objects in a dictionary keyed by "name.guid", or by the bare name when the
 * guid is null, and looks them up by node, by name and guid, or by a dotted string. Enumeration
 * yields the stored nodes in dictionary order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace IxtaVan
{
  [DataContractAttribute]
  public class FeatureCollection : IEnumerable
  {
    public bool CostingComplete;
    [DataMemberAttribute]
    private Dictionary<String, FeatureNode> FeatureList = new Dictionary<String, FeatureNode>();
    public FeatureCollection()
    {
    }
    public int Count
    {
      get { return FeatureList.Count; }
    }
    public FeatureNode this[FeatureNode f]
    {
      get
      {
        return GetFeatureNode(f.FeatureName, f.MSIProdGuid);
      }
    }

    public FeatureNode this[string NameGuidPair]
    {
      get
      {
        // "Core.{A1}" gives ("Core", "{A1}"). Tokens after the second are ignored, and a string
        // without a dot throws IndexOutOfRangeException at sTokens[1].
        String[] sTokens = NameGuidPair.Split('.');
        return this[sTokens[0], sTokens[1]];
      }
    }


    public FeatureNode this[string fname, string guid]
    {
      get
      {
        return GetFeatureNode(fname, guid);
      }
    }

    string MakeIndex(FeatureNode fn)
    {
      return MakeIndex(fn.FeatureName, fn.MSIProdGuid);
    }

    /// <summary>
    /// ("Core", null) gives "Core"; ("Core", "{A1}") gives "Core.{A1}".
    /// </summary>
    string MakeIndex(string fname, string msiguid)
    {
      StringBuilder sb = new StringBuilder();
      if (msiguid == null)
      {
        sb.Append(fname);
      }
      else
      {
        sb.AppendFormat("{0}.{1}", fname, msiguid);
      }
      return sb.ToString();
    }

    /// <summary>
    /// On a collision the key is retried with QPParent prefixed. A second "Core.{A1}" with QPParent
    /// "P" is stored as "P.Core.{A1}", and a third is dropped silently. Prefixed entries are not
    /// found by GetFeatureNode, ContainsKey or RemoveNode, which rebuild the unprefixed key.
    /// </summary>
    public void AddFeature(FeatureNode fn)
    {
      if (fn != null)
      {
        string key = MakeIndex(fn);
        if (FeatureList.ContainsKey(key))
        {
          key = fn.QPParent + "." + key;
          if (FeatureList.ContainsKey(key))
          {
            return;
          }
        }
        FeatureList.Add(key, fn);
      }
    }

    public void AddFeatureRange(FeatureCollection fc)
    {
      if (fc != null)
      {
        foreach (FeatureNode fnLocal in fc)
        {
          AddFeature(fnLocal);
        }
      }
    }

    public FeatureNode GetFeatureNode(string FeatureName, string msiGuid)
    {
      string featurenode = MakeIndex(FeatureName, msiGuid);
      if (FeatureList.ContainsKey(featurenode))
      {
        return FeatureList[featurenode];
      }
      return null;
    }

    // Allowing same featurename to other qp's        

    public void AddFeatureSameFeatureName(FeatureNode fn)
    {
      if (fn != null)
      {
        String key = MakeIndex(fn);
        if (FeatureList.ContainsKey(key))
        {

          // With no QPParent, the key is prefixed with SelectedLists alone; otherwise with
          // QPParent and selectedLists.
          if (fn.QPParent == null)
          {
            key = fn.SelectedLists + "." + key;
          }
          else
          {
            key = fn.QPParent + "." + fn.selectedLists + "." + key;
          }

          if (FeatureList.ContainsKey(key))
          {
            return;
          }
        }
        FeatureList.Add(key, fn);
      }
    }

    /// <summary>
    /// Linear scan returning the first node whose QuickPickItem and Name both match,
    /// case-sensitively; null if none.
    /// </summary>
    public FeatureNode GetFeatureNodeSameFeatureName(string quickpickitem, string FeatureName)
    {
      FeatureNode FTNode = null;
      foreach (KeyValuePair<string, FeatureNode> kvPair in FeatureList)
      {
        if (kvPair.Value.QuickPickItem == quickpickitem)
        {
          if (string.Compare(kvPair.Value.Name, FeatureName) == 0)
          {
            FTNode = kvPair.Value;
            break;
          }
        }
      }
      return FTNode;
    }


    //end of allowing feature Name




    public bool ContainsKey(FeatureNode featureNode)
    {
      string key = MakeIndex(featureNode);
      return (FeatureList.ContainsKey(key));

    }

    /// <summary>
    /// Removes only the entry under the unprefixed key.
    /// </summary>
    public bool RemoveNode(FeatureNode featureNode)
    {
      Boolean FNodeFound = false;
      String key = MakeIndex(featureNode);
      if (FeatureList.ContainsKey(key))
      {
        FeatureList.Remove(key);
        FNodeFound = true;
      }
      return FNodeFound;
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
      return FeatureList.Values.GetEnumerator();
    }
  }
}
