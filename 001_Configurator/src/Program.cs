using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using Configurator.Common;
using Configurator.Core;
using Configurator.Model;

namespace Configurator
{
    /// <summary>
    /// The Configurator's run, started by App once culture and theme are set: parse the command
    /// line, find, update, load and initialize the plug-ins, then configure them silently from the
    /// response file or show the main window.
    /// </summary>
    public static class Program
    {
        public static MessageHandler resourceManager;

        public static void ProgramMain(string[] args)
        {
            CustomLogger.LogTrace("Function ProgramMain Begin");
            // Not disposed: its listener stays registered with Trace, and App still logs after
            // ProgramMain returns; the file closes with the process.
            new DebugTracing();
            CommandLineParser parser = ParseCommandLine(args);
            resourceManager = new MessageHandler(parser.Silent);

            // Started without a command (only App's /culture and /theme), the Configurator
            // shows every registered plug-in.
            bool standalone = args.All(arg => arg.StartsWith(Constants.CMDCULTURE, StringComparison.OrdinalIgnoreCase)
                || arg.StartsWith(Constants.CMDTHEME, StringComparison.OrdinalIgnoreCase));
            if (parser.ErrorMsg != null && !standalone)
            {
                CustomLogger.LogError("Function ProgramMain: " + parser.ErrorMsg);
                resourceManager.DisplayMessage(parser.ErrorMsg);
                NativeMethods.ProcessCommandHelp();
                return;
            }

            if (parser.Silent)
            {
                RunSilent(parser);
            }
            else
            {
                RunWithWindow(parser);
            }
            Cleaner.DeleteEntries();
            CustomLogger.LogTrace("Function ProgramMain End");
        }

        internal static CommandLineParser ParseCommandLine(string[] args)
        {
            CommandLineParser parser = new CommandLineParser();
            // Parse skips the text before the first '/'.
            parser.Parse(" " + string.Join(" ", args));
            return parser;
        }

        /// <summary>
        /// The "log" messages of a silent run go to the silent log.
        /// </summary>
        private static void RunSilent(CommandLineParser parser)
        {
            using (SilentLogging silentLog = new SilentLogging())
            {
                ConfigStatusTraceListener listener = new ConfigStatusTraceListener(silentLog);
                Trace.Listeners.Add(listener);
                List<FeaturePluginCollection> plugins = LoadPlugins(parser);
                if (parser.ResponseFile != null)
                {
                    ListDictionary responses = new GetSilentResponses(parser.ResponseFile).GetResponsePropertyValues();
                    foreach (FeaturePluginCollection fpc in plugins)
                    {
                        foreach (FeaturePlugin fp in fpc)
                        {
                            SetResponses(responses, fp.ProductName, fp.NameOfMsiFeature, fp.ClassObject);
                        }
                    }
                }
                Trace.Listeners.Remove(listener);
            }
        }

        /// <summary>
        /// The window's status list shows the "log" messages, from loading on.
        /// </summary>
        private static void RunWithWindow(CommandLineParser parser)
        {
            NGConfigurator.View.Configurator window = new NGConfigurator.View.Configurator();
            ConfigStatusTraceListener listener = new ConfigStatusTraceListener(window);
            Trace.Listeners.Add(listener);
            window.ShowPlugins(LoadPlugins(parser));
            Trace.Listeners.Remove(listener);
        }

        /// <summary>
        /// Creates the plug-ins found, each product's sorted by order, then calls LoadFeature on
        /// all at once and Initialize on each.
        /// </summary>
        public static List<FeaturePluginCollection> LoadPlugins(CommandLineParser parser)
        {
            List<FeaturePluginCollection> plugins = new List<FeaturePluginCollection>();
            foreach (AssemblyData product in FindPlugins(parser))
            {
                FeaturePluginCollection fpc = new FeaturePluginCollection(product.m_szProductname);
                foreach (RegisteredFeature rf in product)
                {
                    FeaturePlugin fp = new FeaturePlugin(rf, parser.InstallAction, product.m_szProductname, parser.Silent,
                        parser.Action == CommandLineParser.eAction.Remove, rf.m_DependentPlugins, parser.Upgrading);
                    // A class that could not be created has logged why and is left out.
                    if (fp.ClassObject != null)
                    {
                        fpc.Add(fp);
                    }
                }
                plugins.Add(fpc);
            }
            new LoadFeatureCaller(plugins);
            new CallInitialize(plugins);
            return plugins;
        }

        /// <summary>
        /// The registered plug-ins of the products on the command line (all products when none is
        /// named), only the features asked for, each brought up to a newer copy in PluginUpdates.
        /// </summary>
        internal static List<AssemblyData> FindPlugins(CommandLineParser parser)
        {
            List<Product> requested = parser.ProductList;
            AssemblyCollection found = requested.Count == 0
                ? new AssemblyCollection(true)
                : new AssemblyCollection(requested.Select(p => p.ProductName).ToArray());
            CheckForNewPlugin updater = new CheckForNewPlugin();
            List<AssemblyData> products = new List<AssemblyData>();
            foreach (AssemblyData product in found)
            {
                Product asked = requested.Find(p => string.Equals(p.ProductName, product.m_szProductname, StringComparison.OrdinalIgnoreCase));
                if (asked != null)
                {
                    product.RemoveAll(rf => !asked.Features.Exists(f => string.Equals(f.FeatureName, rf.m_szFeaturename, StringComparison.OrdinalIgnoreCase)));
                }
                foreach (RegisteredFeature rf in product)
                {
                    updater.UpdatePlugins(rf.m_szLocation);
                }
                products.Add(product);
            }
            return products;
        }

        /// <summary>
        /// Sets the plug-in's properties and calls its methods named in the response file
        /// ("Prod.Feat.Property=value", "Method.Prod.Feat.Name"), in the file's order.
        /// </summary>
        internal static void SetResponses(ListDictionary responses, string product, string feature, object plugin)
        {
            List<MethodOrPropertyItem> items = new CollectPropertiesAndMethods(product, feature).AllPropertiesAndMethods(plugin, plugin.GetType());
            foreach (DictionaryEntry response in responses)
            {
                foreach (MethodOrPropertyItem item in items)
                {
                    if (string.Equals(item.ObjectName, (string)response.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        item.DoCall(response.Value as string);
                    }
                }
            }
        }

        /// <summary>
        /// The window's Configure for a plug-in shown in the property grid or as a control: its
        /// Configure method, called as a response file's Method.Product.Feature.Configure line calls it.
        /// </summary>
        internal static void ConfigurePlugin(string product, string feature, object plugin)
        {
            ListDictionary responses = new ListDictionary();
            responses.Add("Method." + product + "." + feature + ".Configure", 1);
            SetResponses(responses, product, feature, plugin);
        }
    }
}
