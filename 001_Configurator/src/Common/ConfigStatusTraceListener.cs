using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Configurator.ViewModel;
using NGConfigurator.View;
using Configurator.Model;

namespace Configurator.Common
{
    /// <summary>
    /// A CustomTraceListener class which extends the TraceListener class to log to 
    /// configuration status.
    /// </summary>
    internal class ConfigStatusTraceListener : TraceListener
    {
        /// <summary>
        /// Receives Trace output. Only the "log" category is handled: it is shown in the form's
        /// status list, or written to the silent log when there is no form.
        /// </summary>
        private Window m_ConfiguratorForm = null;
        private SilentLogging SLog;

        public ConfiguratorListViewModel m_ConfiguratorViewModel = new ConfiguratorListViewModel();

        /// cTor
        public ConfigStatusTraceListener(Window ConfiguratorForm)
        {
            m_ConfiguratorForm = ConfiguratorForm;
            // Only a Configurator form gets a fresh message collection and a listbox bound to the
            // view model's list.
            NGConfigurator.View.Configurator c = m_ConfiguratorForm as NGConfigurator.View.Configurator;
            if (c != null)
            {
                c.m_MessageObjectCollection = new System.Collections.Generic.List<MessageObject>();
                c.listBox.ItemsSource = m_ConfiguratorViewModel.m_ConfiguratorListModelList;
            }
        }

        /// <summary>
        /// logging only happens if category is "Log"
        /// </summary>
        /// <param name="o"></param>
        /// <param name="category"></param>
        public override void WriteLine(object o, string category)
        {
            bool isLog = category.ToLower() == "log";

            // The base overload forwards o.ToString() to the string overload, so the category
            // filtering below still applies.
            base.WriteLine(o, category);
        }

        /// <summary>
        /// Constructor for silent runs: with no form set, "log" messages go to SLog.
        /// </summary>
        public ConfigStatusTraceListener(SilentLogging _slog)
        {
            SLog = _slog;
        }


        /// <summary>
        /// sends a status message if category is "log"
        /// </summary>
        /// <param name="message"></param>
        /// <param name="category"></param>
        public override void WriteLine(string message, string category)
        {
            // Matched ignoring case; a null category throws.
            if (category.ToLower() == "log") 
            { 
                MessageObject mo = null;
                // A leading '<' marks an XML status message, and malformed XML throws out of
                // WriteLine. Plain text becomes a message with the current time and no product or
                // feature.
                if (message.Trim().StartsWith("<")) // xml 
                {
                    mo = XmlMessageHandling.ParseXML(message);
                }
                else
                {
                    mo = new MessageObject(message, DateTime.Now);
                }

                if (m_ConfiguratorForm != null)
                {
                    // create the status message for the status listbox
                    ListBoxItemObject Li = new ListBoxItemObject(mo.ShortMessage, mo);

                    NGConfigurator.View.Configurator c = m_ConfiguratorForm as NGConfigurator.View.Configurator;
                    if (c != null)
                    {
                        // Every message is kept in the collection. It is shown in the listbox only
                        // when its product and feature match the selected node, ignoring case.
                        c.m_MessageObjectCollection.Add(mo);
                        c.SetGotMessages();

                        // find if the message pertains to the current featurenode
                        FeaturePluginModel currNode = c.GetCurrentSelectedNode();

                        if (currNode != null)
                        {
                            Core.FeaturePlugin pd = null;
                            pd = c.GetPluginDetails(currNode, pd); 

                            // this might be null on short run through
                            if (pd != null)
                            {
                                string productname = pd.ProductName.ToLower();
                                string featname = pd.FeatureNameForDisplay.ToLower();

                                if (mo.ProductName.ToLower() == productname
                                    && mo.FeatureName.ToLower() == featname)
                                {
                                    AddStatusText(c.listBox, Li);
                                }
                            }
                        }
                    }
                }
                else if (SLog != null)
                {
                    // The raw text is written, not the parsed message.
                    SLog.WriteLog(message);
                }
            }

        }

        /// <summary>
        /// Writes without a category are dropped, so only WriteLine with a category reaches the
        /// status list.
        /// </summary>
        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }

        /// <summary>
        /// AddStatusText adds text to the listbox on the form.
        /// </summary>
        /// <param name="StatusListBox">The listbox to add to.</param>
        /// <param name="Li">The item to add.</param>
        private void AddStatusText(ListBox StatusListBox, ListBoxItemObject Li)
        {
            // Check to see if we're on the main thread, or not.
            if (!StatusListBox.Dispatcher.CheckAccess())
            {
                // We're running on a different thread, so create
                // a delegate and invoke ourselves.
                AddStatusTextDelegate d = new AddStatusTextDelegate(AddStatusText);
                // Queued asynchronously, so the item may appear after WriteLine has returned.
                StatusListBox.Dispatcher.BeginInvoke(d, new object[] { StatusListBox, Li });
            }
            else
            {
                // We're running on the same thread, so just do
                // our bit of work...
                m_ConfiguratorViewModel.AddItemsToList(Li);                
            }
        }
    }
}
