/*
 * Pairs a feature plugin with the configurator object it works with, both read-only after
 * construction, so the two can be passed as a single state object.
 */
using System;

namespace Configurator.Core
{
    public class AsyncInfo
    {
        private FeaturePlugin fp;
        private Object ConfiguratorForm;

        public AsyncInfo(FeaturePlugin _fp, Object _ConfigForm)
        {
            fp = _fp;
            ConfiguratorForm = _ConfigForm;
        }

        public FeaturePlugin ThePlugin 
        {
            get { return fp; }
            
        }

        public Object TheConfigurator 
        {
            get{return ConfiguratorForm;}
        }
    }
}
