using System.Reflection;
using System.Collections.Generic;

namespace Configurator.Common
{
    /// <summary>
    /// Gets properties and methods from the type passed 
    /// </summary>
    internal class CollectPropertiesAndMethods
    {
        /// <summary>
        /// Used as name prefixes: product "P", feature "F", property "Days" gives "P.F.Days".
        /// </summary>
        string m_Product;
        string m_Feature;

        // constructor
        public CollectPropertiesAndMethods(string _product, string _feature)
        {
            m_Product = _product;
            m_Feature = _feature;
        }

        /// <summary>
        /// All properties and methods from the type in one list
        /// parm o is the object 
        /// paof t is the Type
        /// </summary>
        public List<MethodOrPropertyItem> AllPropertiesAndMethods(object o, System.Type t)
        {
            CustomLogger.LogTrace("Function AllPropertiesAndMethods Begin");
            List<MethodOrPropertyItem> tempList = new List<MethodOrPropertyItem>();

            // collect only new properties, not inherited ones
            PropertyInfo[] pis = t.GetProperties(
                BindingFlags.Public
                    | BindingFlags.DeclaredOnly
                    | BindingFlags.Instance
                    );

            foreach (PropertyInfo pi in pis)
            {
                string name = m_Product + "." + m_Feature + "." + pi.Name;
                CallInfo callit = new CallInfo(t, BindingFlags.SetProperty, o);

                tempList.Add(new MethodOrPropertyItem(name, pi.Name, false, callit, m_Product, m_Feature));
                CustomLogger.LogTrace("Function AllPropertiesAndMethods : Added property " + name + " for " + pi.Name);
            }

            // collect only new methods, not inherited ones
            MethodInfo[] mis = t.GetMethods(
                BindingFlags.Public
                    | BindingFlags.DeclaredOnly
                    | BindingFlags.Instance
                    );

            foreach (MethodInfo mi in mis)
            {
                // The "Method." prefix is the same marker GetSilentResponses accepts on a line
                // with no value.
                string name = "Method." + m_Product + "." + m_Feature + "." + mi.Name;
                CallInfo callit = new CallInfo(t, BindingFlags.InvokeMethod, o);
                tempList.Add(new MethodOrPropertyItem(name, mi.Name, true, callit, m_Product, m_Feature));
                CustomLogger.LogTrace("Function AllPropertiesAndMethods : Added method " + name + " for " + mi.Name);
            }
            CustomLogger.LogTrace("Function AllPropertiesAndMethods End");

            return tempList;
        }

    }
}
