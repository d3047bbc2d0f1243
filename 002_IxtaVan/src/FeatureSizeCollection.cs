/*
 * Keeps an installation size for each feature of each product, keyed by product guid and feature
 * name. The list can be written to an XML file and read back with XmlSerializer, so a stored
 * collection can be reloaded later.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;


namespace IxtaVan
{
	public class OneFeatureSize
	{
		public string FeatureName;
		public string ProductGuid;
		public Int64 FeatureSize;

		public OneFeatureSize () { }

		public OneFeatureSize (string Guid, string Feat, Int64 sz)
		{
			ProductGuid = Guid;
			FeatureName = Feat;
			FeatureSize = sz;
		}
	}

	public class FeatureSizeCollection
	{
		#region "Fields"

		/// <summary>
		/// Left as a public field because XmlSerializer only writes and reads public members, so
		/// this list is all that goes into the file.
		/// </summary>
		public List<OneFeatureSize> AllSizes = new List<OneFeatureSize>();

		#endregion

		#region "Constructor"

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to rebuild the object when it
		/// reads the file.
		/// </summary>
		public FeatureSizeCollection () { }

		#endregion 

		public void AddFeatureSize (string ProductGuid, string FeatureName, Int64 size)
		{
			OneFeatureSize oneItem = new OneFeatureSize (ProductGuid, FeatureName, size);
			AllSizes.Add (oneItem);
		}

		/// <summary>
		/// Scans the list in order and returns the first entry whose guid and name both match
		/// exactly. An unknown pair returns 0, which looks the same as a feature of size 0.
		/// </summary>
		public Int64 GetFeatureSize (string ProductGuid, string FeatureName)
		{
			foreach (OneFeatureSize oneItem in AllSizes)
			{
				if (oneItem.ProductGuid == ProductGuid && oneItem.FeatureName == FeatureName)
					return oneItem.FeatureSize;
			}
			return 0;
		}

		public static void SerializeData (FeatureSizeCollection fsc, string FilePath)
		{
			XmlSerializer serializer = new XmlSerializer (fsc.GetType ());
			using (StreamWriter sw = new StreamWriter (FilePath))
			{
				serializer.Serialize (sw, fsc);
			}
		}

		public static FeatureSizeCollection GetSizes (string FilePath)
		{
			XmlSerializer serializer = new XmlSerializer (typeof (FeatureSizeCollection));
			using (StreamReader sr = new StreamReader (FilePath))
			{
				return serializer.Deserialize (sr) as FeatureSizeCollection;
			}
		}

	}
}
