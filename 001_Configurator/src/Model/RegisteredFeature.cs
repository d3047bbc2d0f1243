using System;
using System.Collections.Generic;

namespace Configurator.Model
{
    /// <summary>
    /// What the registry says about one plug-in feature (AssemblyCollection.CollectAssemblies).
    /// </summary>
    public class FeatureParams
    {
        public string m_szClassname;
        public string m_szFeaturename;
        public string m_szLocation;
        public AssemblyType m_Type;
        public int m_ThreadingModel;
        public string m_szProductCode;
        public string m_szDependentPlugins;

        public FeatureParams(string classname, string featurename, string location, AssemblyType type, int threadingModel, string productCode, string dependentPlugins)
        {
            m_szClassname = classname;
            m_szFeaturename = featurename;
            m_szLocation = location;
            m_Type = type;
            m_ThreadingModel = threadingModel;
            m_szProductCode = productCode;
            m_szDependentPlugins = dependentPlugins;
        }
    }

    /// <summary>
    /// A registered plug-in feature, from which FeaturePlugin loads the class. The DependentPlugins
    /// text of the conf_*.xml files is a comma-separated list of "Product.Feature" entries.
    /// </summary>
    public class RegisteredFeature
    {
        public string m_szFeaturename;
        public string m_szClassname;
        public string m_szLocation;
        public int m_ThreadingModel;
        public List<string> m_DependentPlugins = new List<string>();

        public RegisteredFeature(FeatureParams featureParams)
        {
            m_szFeaturename = featureParams.m_szFeaturename;
            m_szClassname = featureParams.m_szClassname;
            m_szLocation = featureParams.m_szLocation;
            m_ThreadingModel = featureParams.m_ThreadingModel;
            if (featureParams.m_szDependentPlugins != null)
            {
                foreach (string dependent in featureParams.m_szDependentPlugins.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    m_DependentPlugins.Add(dependent.Trim());
                }
            }
        }
    }
}
