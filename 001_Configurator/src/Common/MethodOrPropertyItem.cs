using System;
using System.Diagnostics;

namespace Configurator.Common
{
    /// <summary>
    /// One public property or parameterless method of a plugin instance, identified by ObjectName.
    /// </summary>
    internal class MethodOrPropertyItem
    {
        // properties for the item
        public string ObjectName;    // full name of method/property e.g., InSQL.IndustrialHistorian.HistorianRetentionDays
        public string ActualName;    // name of method/property e.g., HistorianRetentionDays
        public bool ItsMethod;       // true if method
        // what we are going to set for properties
        public string PropertyValueToSet;

        private CallInfo callit;     // wraps all the info we need to call a method, including inherited methods
        public string ProductName;
        public string FeatureName;

        // cTor
        public MethodOrPropertyItem(string _oname, string _actualname, bool _method, CallInfo _c,string _prod,string _feat)
        {
            ObjectName = _oname;
            ActualName = _actualname;
            ItsMethod = _method;
            callit = _c;
            ProductName = _prod;
            FeatureName = _feat;
        }

        // when called, will call or set the item either as a Method, or as a Property. 
        // Currently there will be no methods with parameters, which is why there is only one parm called parm
        public void DoCall(string parm)
        {
            CustomLogger.LogTrace("Function DoCall Begin");
            if (ItsMethod)
            {
               
                CustomLogger.LogTrace("Function DoCall: Calling method " + ActualName + " from " + ObjectName);
                try
                {
                    // An overloaded name is ambiguous and throws; the exception is caught below.
                    callit.TheType.InvokeMember(ActualName, callit.Flags, null, callit.Underlying, null);
                }
                catch (Exception e)
                {
                    IWWPluginInterfaces.CreateMessage cm = new IWWPluginInterfaces.CreateMessage(ProductName, FeatureName);
                    // The stamp uses yyyyMMddHHmmss, the format ParseXML expects for time.
                    string desiredMessage = cm.CreateXmlMessage(Environment.UserName, e.StackTrace, DateTime.Now.ToString("yyyyMMddHHmmss"), e.Message, ActualName, "Error");
                    CustomLogger.LogError("Function DoCall : " + desiredMessage);

                }
            }
            else
            {
                // Written without a category, so ConfigStatusTraceListener drops it.
                Trace.WriteLine("Setting property " + ActualName + " in " + ObjectName + " to " + parm);

                try
                {
                    // for properties, the parameter passed is an array that contains just one string
                    callit.TheType.InvokeMember(ActualName, callit.Flags, null, callit.Underlying, new object[] { parm });
                }
                catch (Exception e)
                {
                    IWWPluginInterfaces.CreateMessage cm = new IWWPluginInterfaces.CreateMessage(ProductName, FeatureName);
                    string desiredMessage = cm.CreateXmlMessage(Environment.UserName, e.StackTrace, DateTime.Now.ToString("yyyyMMddHHmmss"), e.Message, ActualName, "Error");
                    CustomLogger.LogError("Function DoCall : " + desiredMessage);
                }
            }
            CustomLogger.LogTrace("Function DoCall End");
        }

    }
}
