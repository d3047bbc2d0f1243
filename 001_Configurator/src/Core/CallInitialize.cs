/*
 * Runs the first Initialize pass over plugins as soon as it is constructed. It walks each plugin
 * of each collection in list order, calls Initialize on class objects that implement IWWFeature,
 * then traces ConfigurationAllowed and the feature status.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Configurator.Model;
using Configurator.Common;

namespace Configurator.Core
{
    class CallInitialize
    {
        List<FeaturePluginCollection> Plugs;

        public CallInitialize(List<FeaturePluginCollection> _pfp)
        {
            Plugs = _pfp;
            DoCalls();
        }

        public void DoCalls()
        {
            foreach (FeaturePluginCollection fpc in Plugs)
            {
                foreach (FeaturePlugin fp in fpc)
                {
                    // The as cast gives null for objects that do not implement IWWFeature; those
                    // are traced but not initialized.
                    IWWPluginInterfaces.IWWFeature iwwf = fp.ClassObject as IWWPluginInterfaces.IWWFeature;

                    Trace.WriteLine("Calling First Initialize for " + fp.ProductName + " " + fp.NameOfMsiFeature);
                    if (iwwf != null)
                    {
                        iwwf.Initialize();
                        // Both values are read after Initialize and used only for the trace line.
                        bool bConfigAllowed = iwwf.ConfigurationAllowed;
                        eFeatureStatus fs = fp.FeatureStatus;
                        Trace.WriteLine("First Initialize for " + fp.NameOfMsiFeature + " returned ConfigurationAllowed " + bConfigAllowed.ToString() + " status " + fs.ToString());
                    }
                }
            }
        }
    }
}
