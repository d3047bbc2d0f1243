/*
 * Builds one AssemblyData for each product subkey under the plugin key in HKLM. Each holds a
 * RegisteredFeature for every usable feature subkey of that product, and the collection is walked
 * with foreach through AssemblyEnum. The constructors choose either all products or only those the
 * caller names, compared case-insensitively. For each feature the code reads the location, class
 * name, product code, type and threading model, fills in defaults, and asks
 * ParseProductDependentXml for the dependent plugins. Features with no location, or with no
 * product code at either the product or the feature level, are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using Configurator.Model;
using Configurator.Common;
using System.Windows;

namespace Configurator.Core
{
    /// <summary>
    /// Store all the <c>assemblies</c> for a given product and enumerate
    /// </summary>
    class AssemblyCollection : System.Collections.IEnumerable
    {
        /// <summary>
        /// Starts empty, so enumerating works even when the registry has no plugins. Each
        /// CollectAssemblies call that finds plugin subkeys replaces the whole array.
        /// </summary>
        public AssemblyData[] Assemblies = new AssemblyData[0];

        // Registry path for plugins
        private const String PLUGINS_REGKEY = @"SOFTWARE\Galleto\Archestra\Plugins";
        /// <summary>
        /// The subkey named common holds shared plugins. Subkey names are lowercased before they
        /// are compared with these constants.
        /// </summary>
        private const String COMMON_PLUGINKEYNAME = "common";
        private const String PLUGIN_PRODUCTCODE = "productcode";
        private const String PLUGIN_LOCATION = "location";
        private const String PLUGIN_THREADING = "threadingmodel";
        private const String PLUGIN_TYPE = "type";
        private const String PLUGIN_CLASSNAME = "classname";
        private const String PLUGIN_TYPE_FORM = "form";
        private const String PLUGIN_TYPE_PROPERTYGRID = "propertygrid";
        private const String PLUGIN_TYPE_USERCONTROL = "usercontrol";
       
        public AssemblyCollection(string szProduct)
        {
            CollectAssemblies(false, new String[] { szProduct });
        }

        public AssemblyCollection(string[] lstProducts)
        {
            CollectAssemblies(false, lstProducts);
        }


        /// <summary>
        /// The argument is ignored: this overload always loads every product.
        /// </summary>
        public AssemblyCollection(Boolean bLoadAllAssemblies)
        {
            CollectAssemblies(true, null);
        }


        /// <summary>
        /// When bLoadAllAssemblies is false, lstProducts must be non-null, because its Length is
        /// read for every subkey. The result is left in Assemblies.
        /// </summary>
        public void CollectAssemblies(Boolean bLoadAllAssemblies, string[] lstProducts)
        {
            CustomLogger.LogTrace("Function CollectAssemblies Begin");
            String szClassName;
            String szLocation;
            String szProductCode = null;
            Boolean bIsCommon;

            RegistryKey rk = Registry.LocalMachine;
            rk = rk.OpenSubKey(PLUGINS_REGKEY);

            // A missing key, or one with no subkeys, returns without touching Assemblies.
            if ((rk == null) || (rk.SubKeyCount == 0))
            {
                CustomLogger.LogTrace("Function CollectAssemblies: Load All Assemblies = " + bLoadAllAssemblies.ToString() + " No Plugins key on system");
                return;
            }


            List<RegisteredFeature> featuredata;

            // One slot per subkey, because every product is taken.
            if (bLoadAllAssemblies == true)
            {
                // Allocate enough lists to hold the products
                Assemblies = new AssemblyData[rk.SubKeyCount];
            }
            else
            {
                // The first pass counts matching subkeys so the array has exactly one slot per
                // match. Because of the break, a subkey named twice in the list still counts once.
                // For example, with the list {"WIS","wis"} and subkeys WIS and Common, the count
                // is 1.
                int nNumProducts = 0;

                foreach (string productname in rk.GetSubKeyNames())
                {
                    for (int i = 0; i < lstProducts.Length; i++)
                    {
                        if (lstProducts[i].ToLower() == productname.ToLower())
                        {
                            nNumProducts++;
                            break;
                        }

                    }
                }

                Assemblies = new AssemblyData[nNumProducts];

                if (nNumProducts == 0)
                {
                    CustomLogger.LogTrace("Function CollectAssemblies: Num Products is zero");
                    return;
                }

            }
            int nProd = 0;

            // This pass must use the same matching test as the counting pass, so that nProd never
            // runs past the array's length.
            foreach (string productname in rk.GetSubKeyNames())
            {
                String sName;
                String szProductName;

                szClassName = null;
                szProductName = null;

                if (bLoadAllAssemblies == false)
                {
                    Boolean bIsProduct = false;
                    for (int i = 0; i < lstProducts.Length; i++)
                    {
                        if (lstProducts[i].ToLower() == productname.ToLower())
                        {
                            bIsProduct = true;
                            break;
                        }

                    }
                    if (bIsProduct == false)
                    {
                        continue;
                    }
                }
                RegistryKey rkProduct = Registry.LocalMachine;
                rkProduct = rkProduct.OpenSubKey(PLUGINS_REGKEY + @"\" + productname);

                // For the common subkey the product name is set to an empty string, not null, so
                // its features pass the product-code check below even when they have no code of
                // their own.
                if (productname.ToLower() == COMMON_PLUGINKEYNAME)
                {
                    // This is the common plugins area let's note it
                    bIsCommon = true;
                    szProductName = "";
                    CustomLogger.LogTrace("Function CollectAssemblies : Common assemblies specified");
                }
                else
                {
                    bIsCommon = false;

                    // If a product has no productcode value, szProductName stays null, and each of
                    // its features must supply its own code or it is skipped.
                    object oProductName = rkProduct.GetValue(PLUGIN_PRODUCTCODE);
                    if (oProductName != null)
                    {
                        szProductName = oProductName.ToString();
                        CustomLogger.LogTrace("Function CollectAssemblies: Using product code " + szProductName);
                    }
                }

                // Create a collection for these assemblies
                featuredata = new List<RegisteredFeature>();

                // Iterate through every plugin key
                foreach (string featurename in rkProduct.GetSubKeyNames())
                {
                    // The product-level code is reset on each feature; a feature's own productcode
                    // value then overrides it.
                    sName = szProductName;

                    RegistryKey rkFeature = Registry.LocalMachine;
                    rkFeature = rkFeature.OpenSubKey(PLUGINS_REGKEY + @"\" + productname + @"\" + featurename);
                    CustomLogger.LogTrace("Function CollectAssemblies : Searching for key product " + productname + " feature " + featurename);

                    Object prop = rkFeature.GetValue(PLUGIN_LOCATION);
                    if (prop == null)
                    {
                        CustomLogger.LogTrace("Function CollectAssemblies: " + featurename + " has no location registry entry - skipping");
                        continue;
                    }
                    szLocation = prop.ToString();

                    // With no classname value, the feature subkey name serves as the class name.
                    Object prop1 = rkFeature.GetValue(PLUGIN_CLASSNAME);
                    if (prop1 == null)
                    {
                        szClassName = featurename;
                    }
                    else
                    {
                        szClassName = rkFeature.GetValue(PLUGIN_CLASSNAME).ToString();
                    }
                    Object prop2 = rkFeature.GetValue(PLUGIN_PRODUCTCODE);
                    if (prop2 != null)
                    {
                        sName = prop2.ToString();
                    }

                    if (sName == null)
                    {
                        CustomLogger.LogTrace("Function CollectAssemblies: " + featurename + " has no ProductCode registry entry - skipping");
                        continue;
                    }

                    CustomLogger.LogTrace("Function CollectAssemblies: Class for feature " + featurename + " of " + productname + " is " + szClassName + " at " + szLocation);


                    // The type defaults to Form. Any value that is not form, propertygrid or
                    // usercontrol (compared lowercased) also maps to eForm.
                    Object prop3 = rkFeature.GetValue(PLUGIN_TYPE);
                    String szType = null;
                    if (prop3 == null)
                    {
                        szType = "Form";
                    }
                    else
                    {
                        szType = rkFeature.GetValue(PLUGIN_TYPE).ToString();
                    }

                    AssemblyType eType;

                    if (szType.ToLower() == PLUGIN_TYPE_FORM)
                    {
                        eType = AssemblyType.eForm;
                    }
                    else if (szType.ToLower() == PLUGIN_TYPE_PROPERTYGRID)
                    {
                        eType = AssemblyType.ePropertyGrid;
                    }
                    else if (szType.ToLower() == PLUGIN_TYPE_USERCONTROL)
                    {
                        eType = AssemblyType.eUserControl;
                    }
                    else
                    {
                        eType = AssemblyType.eForm;
                    }

                    int nThreadingModel = 0;

                    Object prop5 = rkFeature.GetValue(PLUGIN_THREADING);
                    if (prop5 != null)
                    {
                        // A threadingmodel value that is not an integer makes Int32.Parse throw
                        // FormatException, which escapes this method. A missing value gives 0.
                        nThreadingModel = Int32.Parse(prop5.ToString());
                    }

                    // get the depended plugins list
                    ParseProductDependentXml objDependentPlugins = new ParseProductDependentXml();
                    string strPhysicalName;
                    // Dependent plugins are looked up by the resolved class name, not by the
                    // subkey name.
                    strPhysicalName = objDependentPlugins.GetDependentPlugins(szClassName);

                    rkFeature.Close();

                    // Push that item on to the list
                    FeatureParams FeatureData = new FeatureParams(szClassName, featurename, szLocation, eType, nThreadingModel, sName, strPhysicalName);
                    RegisteredFeature rfCommon = new RegisteredFeature(FeatureData);

                    featuredata.Add(rfCommon);
                }
                // Add it to the main list
                Assemblies[nProd] = new AssemblyData(productname, bIsCommon, featuredata);
                rkProduct.Close();
                // Every matched product takes a slot, even if all its features were skipped and
                // its list is empty, so the array fills from index 0 up to its length.
                nProd++;
            }
            rk.Close();
            CustomLogger.LogTrace("Function CollectAssemblies End");
        }
        /// <summary>
        /// retrives the IEnumerator
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            return new AssemblyEnum(Assemblies);
        }
    }
}
