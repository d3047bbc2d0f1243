using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;


namespace IxtaVan
{
  /// <summary>
  /// Writes all the OneFeatureSize classes in FeatureSize Collection to an XML file when the Identity Service returns
  /// with Feature Sizes 
  /// </summary>
#pragma warning disable 1591
  public class OneFeatureSize
  {
    public String FeatureName;
    public String ProductGuid;
    public long FeatureSize;

    /// <summary>
    /// The parameterless constructor is needed by XmlSerializer.
    /// </summary>
    public OneFeatureSize() { } // so we can serialize

    public OneFeatureSize( String Guid, String Feat, long sz)
    {
      ProductGuid = Guid;
      FeatureName = Feat;
      FeatureSize = sz;
    }
  }

  public class FeatureSizeCollection
  {
    public List<OneFeatureSize> AllSizes = new List<OneFeatureSize>();

    public FeatureSizeCollection() { } // so we can serialize

    public void AddFeatureSize(String ProductGuid, String FeatureName, long size)
    {
      OneFeatureSize f = new OneFeatureSize(ProductGuid, FeatureName, size);
      AllSizes.Add(f);
    }

    /// <summary>
    /// Returns the first matching size, or 0 when none matches, so a missing entry cannot be told
    /// apart from a true size of 0.
    /// </summary>
    public long GetFeatureSize(String ProductGuid, String FeatureName)
    {
      foreach (OneFeatureSize f in AllSizes)
      {
        if ((f.ProductGuid == ProductGuid) && (f.FeatureName == FeatureName))
          return f.FeatureSize;
      }
      return 0;
    }
    public static void SerializeData( FeatureSizeCollection fsc, String FilePath)
    { 
      //Open the stream & serialize the object.
      XmlSerializer ser = new XmlSerializer(fsc.GetType());
      // StreamWriter overwrites any existing file at FilePath.
      using (StreamWriter writer = new StreamWriter(FilePath))
      {
        ser.Serialize(writer, fsc);
      }
    }

    public static FeatureSizeCollection GetSizes(String FilePath)
    {
      XmlSerializer ser = new XmlSerializer(typeof(FeatureSizeCollection));
      using (StreamReader reader = new StreamReader(FilePath))
      {
        object res = ser.Deserialize(reader);
        // Returns null if the root element deserializes to a different type; a missing file
        // throws.
        return res as FeatureSizeCollection;
      }

    }
  }
#pragma warning restore 1591
}
