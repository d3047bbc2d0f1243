/*
 * Turns a slash-separated command line into settings: the silent flag, the add or remove action,
 * products with their features, the response file, the upgrade state and the install action, all
 * exposed through read-only properties. Parse treats each name=value piece as an option. After the
 * loop it records in ErrorMsg which required option (silent, action or feature) was not seen. A
 * loadfile option parses a file's text in place of the rest of the line. ParseProductsAndFeatures
 * groups the requested features by product.
 */
using System;
using System.Windows;

using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Configurator.Model;
using System.Windows.Interop;
using Configurator.Common;


namespace Configurator.Core
{
    public class CommandLineParser
    {
        private bool _silent;

        public enum UpgradeStatus { Unknown, Upgrading, NotUpgrading }

        public enum eAction { Add, Remove, Not_defined };

       private eAction _action = eAction.Not_defined;
       private List<Product> _productList = new List<Product>();

       private UpgradeStatus MyUpgradeStatus = UpgradeStatus.Unknown;

        private String m_responsefile;
        private String errstring;

        /// <summary>
        /// Only the keys matter; the value 1 just marks a required option as seen. The table
        /// persists across nested Parse calls.
        /// </summary>
        private Hashtable RequiredOptions = new Hashtable();

        private String installaction = String.Empty;

        public string InstallAction 
        {
            get { return installaction; }
        }
        public bool Silent
        {
            get { return _silent; }
        }
        public eAction Action
        {
            get { return _action; }
        }
        public List<Product> ProductList
        {
            get { return _productList; }
        }
        public String ResponseFile
        {
            get { return m_responsefile; }
        }
        public UpgradeStatus Upgrading
        {
            get { return MyUpgradeStatus; }
        }

        public String ErrorMsg
        {
            get { return errstring; }
        }
        public void Parse(string CmdLine)
        {
            CustomLogger.LogTrace("Function Parse Begin");

            // A '/' inside a value, such as a path written with forward slashes, starts a new
            // piece. For example, "Configurator.exe /silent=true /action=add" splits into
            // "Configurator.exe ", "silent=true " and "action=add".
            string[] arglist = CmdLine.Split(new char[] { '/' });

            // We need to skip the first character
            arglist.SetValue(" ", 0);
            // Piece 0 holds whatever came before the first '/', usually the program path; it was
            // replaced with a blank so it is skipped.
            foreach (String arg in arglist)
            {
                // if the arg string will not be empty as the first character was a /
                if (arg.Trim().Length != 0)
                {
                    // Pieces without '=', or with nothing before it, are ignored.
                    int nIndex = arg.IndexOf("=");
                    if (nIndex > 0)
                    {
                        // Arg name is up until = sign.
                        String keyname = arg.Substring(0, nIndex).ToLower();
                        // Arg value is the rest
                        String value = arg.Remove(0, nIndex + 1).Trim();
                        // Most options read this lowercased, unquoted form. The feature and
                        // installaction options use the original value, which keeps its case.
                        String argvaluelwr = value.ToLower();
                        argvaluelwr = RemoveQuotes(argvaluelwr);
                        switch (keyname)
                        {

                            // Returns right after the nested Parse, so options after loadfile on
                            // this line are dropped, while options before it stay set. The file's
                            // text must start with '/', because its first piece is discarded like
                            // a program path.
                            case "loadfile":
                                // Read the command line args from the file specified
                                String newcmdline = GetLoadFile(value);
                                Parse(newcmdline);

                                return;
                            // An empty value gives false and still counts as given. Any value
                            // other than true or false makes Convert.ToBoolean throw
                            // FormatException.
                            case "silent":
                                if (String.IsNullOrEmpty(argvaluelwr))
                                    _silent = false;
                                else
                                _silent = Convert.ToBoolean(argvaluelwr);
                                RequiredOptions["silent"] = 1;
                                break;
                            // The response path is stored lowercased and unquoted; an empty value
                            // is stored as null.
                            case "response":
                                m_responsefile = argvaluelwr;

                                if (String.IsNullOrEmpty(m_responsefile))
                                {
                                    m_responsefile = null;
                                    break;
                                }

                                break;
                            // An unrecognised value leaves the action undefined and unmarked, so
                            // the missing-action error is reported later.
                            case "action":
                                if (argvaluelwr == "add")
                                {
                                    _action = eAction.Add;
                                    RequiredOptions["action"] = 1;
                                }
                                else if (argvaluelwr == "remove")
                                {
                                    _action = eAction.Remove;
                                    RequiredOptions["action"] = 1;
                                }
                                else
                                {
                                    _action = eAction.Not_defined;
                                }
                                break;
                            // The option counts as given even when its value is empty, so
                            // "/feature=" does not produce featurenotspecified.
                            case "feature":
                                if (String.IsNullOrEmpty(value) == false)
                                {
                                    value = RemoveQuotes(value);
                                    ParseProductsAndFeatures(value);
                                }

                                if (RequiredOptions.ContainsKey("feature") == false)
                                {
                                    RequiredOptions["feature"] = 1;
                                }

								
                                break;
                            // Any value other than true or false, including an empty one, makes
                            // Convert.ToBoolean throw FormatException.
                            case "upgrade":
                                Boolean upgrade = Convert.ToBoolean(argvaluelwr);
                                this.MyUpgradeStatus = (upgrade) ? UpgradeStatus.Upgrading : UpgradeStatus.NotUpgrading;
                                break;
                            // Stored exactly as given, with quotes and case kept.
                            case "installaction":
                                installaction = value;
                                break;

                        }
                    }
                }
            }

            // The checks run in order and each overwrites the last, so when several options are
            // missing the reported one is feature, then action, then silent. ErrorMsg stays null
            // when all three were given.
            if (!RequiredOptions.ContainsKey("silent"))
                errstring = "silentnotspecified";
            if (!RequiredOptions.ContainsKey("action"))
                errstring = "actionnotspecified";
            if (!RequiredOptions.ContainsKey("feature"))
                errstring = "featurenotspecified";

            CustomLogger.LogTrace("Function Parse End");
        }

        /// <summary>
        /// Splits "WIS:Feat1,WIS:Feat2,Other:F" into product WIS with Feat1 and Feat2, and product
        /// Other with F. Repeated products are merged into the first entry, matched by ProductName
        /// with ==.
        /// </summary>
        private void ParseProductsAndFeatures(string FeatureString)
        {
            CustomLogger.LogTrace("Function ParseProductsAndFeatures Begin");
            string[] ProdsAndFeats = FeatureString.Split(new char[] { ',' });

            
            
            foreach (String pf in ProdsAndFeats)
            {
                String[] prodfeat = pf.Split(new char[] { ':' });

                // Pieces without exactly one ':' are silently ignored.
                if (prodfeat.Length == 2)
                {
                    Product product = new Product(prodfeat[0]);
                    Feature feat = new Feature(prodfeat[1]);
                    bool bProductFound = false;

                    for (int jj = 0; jj < _productList.Count; jj++)
                    {
                        if (_productList[jj].ProductName == product.ProductName)
                        {
                            _productList[jj].Features.Add(feat);
                            bProductFound = true;
                            break;
                        }
                    }

                    if (bProductFound == false)
                    {
                        product.Features.Add(feat);
                        _productList.Add(product);
                    }
                }
            }

            CustomLogger.LogTrace("Function ParseProductsAndFeatures End");
        }
        
        /// <summary>
        /// Returns the file's whole text; a missing or unreadable file throws from the
        /// StreamReader.
        /// </summary>
        private string GetLoadFile(string pathvalue)
        {
            // pathvalue is the full name of the file
            using (System.IO.StreamReader readfile = new System.IO.StreamReader(pathvalue))
            {
                string items = readfile.ReadToEnd();
                return items;
            }

        }
        /// <summary>
        /// Strips one pair of surrounding quotes, so "\"a b\"" becomes "a b", while "\"abc" is
        /// returned unchanged.
        /// </summary>
        private static String RemoveQuotes(String value)
        {
            if (value.StartsWith("\"") && value.EndsWith("\""))
            {
                value = value.Substring(1, value.Length - 2);
            }
            return value;
        }
    }

}
