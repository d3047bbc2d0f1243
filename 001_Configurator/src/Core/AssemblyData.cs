/*
 * Holds one product's registered features as a list, tagged with the product's registry key name
 * and whether it is the shared common entry. The constructor adds the given features to this list.
 */
using System;
using System.Collections.Generic;
using Configurator.Model;

namespace Configurator.Core
{
    /// <summary>
    /// Encapsulates all data <c>needed</c> to create an assembly instance
    /// </summary>
    class AssemblyData : List<RegisteredFeature>
    {
        public String m_szProductname;
        public Boolean m_bIsCommon;

        public AssemblyData(String szProductname, Boolean bIsCommon, List<RegisteredFeature> lstFeatures)
        {
            this.m_szProductname = szProductname;
            this.AddRange(lstFeatures);
            this.m_bIsCommon = bIsCommon;
        }
    }
}
