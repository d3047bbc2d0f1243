/*
 * Reads the language entries of setup.xml into a list of models that MainWindow shows and indexes.
 * The constructor fixes the file path, ParseAndPopulateLocalizedLanguages loads the document and
 * adds one model per valid language element, and GetIndex maps an LCID back to its list position.
 * Attribute reads go through GetAttributeValue, which turns a missing attribute into an empty
 * string so the validity check rejects the entry. The listed file and XML errors are logged and
 * leave the list with whatever was added before them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Media.Imaging;
using System.Xml;


namespace LanguageSelector.ViewModel
{
    /// <summary>
    /// Locality Language Selector ViewModel
    /// </summary>
    public class LanguageSelectorViewModel
    {
        /// <summary>
        /// Full path of setup.xml, fixed by the constructor and read only by
        /// ParseAndPopulateLocalizedLanguages.
        /// </summary>
        private string sSetupXmlPath;
        private XmlDocument xSetupDocumnt;

        /// <summary>
        /// Filled in document order by ParseAndPopulateLocalizedLanguages; entries are appended
        /// without clearing or removing duplicate codes, so a second call adds every language
        /// again.
        /// </summary>
        private List<Model.LanguageSelectorModel> languageList = new List<Model.LanguageSelectorModel>();

        public List<Model.LanguageSelectorModel> LanguageList
        {
            get { return languageList; }
            set { languageList = value; }
        }

        /// <summary>
        /// Constructor for LanguageSelectorViewModel
        /// </summary>
        /// <param name="setupXmlPath">setup xml file path</param>
        public LanguageSelectorViewModel(string setupXmlPath)
        {
            // A relative argument resolves against the current working directory, and the argument
            // names a folder to which setup.xml is appended, e.g. Media becomes <current
            // dir>\Media\setup.xml.
            sSetupXmlPath = Path.GetFullPath(setupXmlPath);
            sSetupXmlPath = Path.Combine(sSetupXmlPath, "setup.xml");
        }

        /// <summary>
        /// Return the value of the xml attribute
        /// </summary>
        /// <param name="attributeCollection">XmlAttributeCollection of the XmlNode</param>
        /// <param name="attributename">Name of the attribute</param>
        /// <returns>Value of the attribute</returns>
        public string GetAttributeValue(XmlAttributeCollection attributeCollection, string attributename)
        {
            string strattributevalue = string.Empty;
            try
            {
                // A missing attribute makes the indexer return null, and the
                // NullReferenceException from Value is caught, so the method returns an empty
                // string instead of failing.
                strattributevalue = attributeCollection[attributename].Value;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("GetAttributeValue: Exception occurred for Attribute - {0} with Message - {1}", attributename, ex.Message), TraceEventType.Information.ToString());
            }
            return strattributevalue;
        }

        /// <summary>
        /// Gets the index of LanguageID in list
        /// </summary>
        /// <param name="uLanguageId">language id to look up</param>
        /// <returns>index of the language in the list, 0 if not found</returns>
        public uint GetIndex(uint uLanguageId)
        {
            // Returns the first matching position, with 0 meaning both the first entry and not
            // found; with codes 1031 and 1033, a lookup of 1033 gives 1 and of 1036 gives 0.
            uint nIndex=0;
            for (int i = 0; i < languageList.Count();i++)
            {
               if(languageList[i].ULanguageID.CompareTo(uLanguageId)==0)
               {
                    nIndex = (uint)i; break;
               }
            }
            return nIndex;
        }

        /// <summary>
        /// Parses the Setup xml and populates the language list
        /// </summary>
        public void ParseAndPopulateLocalizedLanguages()
        {
            try
            {
                xSetupDocumnt = new XmlDocument();
                // With no resolver, external entities and DTDs referenced by the file are not
                // fetched while loading.
                xSetupDocumnt.XmlResolver = null;
                xSetupDocumnt.Load(sSetupXmlPath);
                XmlNodeList xLanguageNodes = xSetupDocumnt.SelectNodes(LanguageSelector.Constants.LOCALIZATION_XMLNODE);

                if (xLanguageNodes != null && xLanguageNodes.Count > 0)
                {
                    foreach (XmlNode xNode in xLanguageNodes)
                    {
                        XmlAttributeCollection attributes = xNode.Attributes;
                        
                        string strLanguageName = GetAttributeValue(attributes, LanguageSelector.Constants.LANGUAGE_NAME);
                        string strLanguageDescription = GetAttributeValue(attributes, LanguageSelector.Constants.LANGUAGE_DESCRIPTION);
                        string strLanguageCode = GetAttributeValue(attributes, LanguageSelector.Constants.LANGUAGE_CODE);
                        string strIconName = GetAttributeValue(attributes, LanguageSelector.Constants.LANGUAGE_ICON_NAME);

                        // Builds <ExePath>\Lang\<name>\<iconname>, e.g. name de-DE and iconname
                        // flag.png give <ExePath>\Lang\de-DE\flag.png; a missing iconname leaves
                        // the language folder itself, which File.Exists rejects.
                        strIconName = Path.Combine(strLanguageName, strIconName); //append directory
                        strIconName = Path.Combine(App.ExePath, "Lang", strIconName);//append lang directory

                        uint nLangCode = 0;
                        // TryParse accepts only decimal digits within range, so 1031 is kept while
                        // a hex form such as 0x407 or a negative value makes the entry invalid.
                        bool bIsValidLangCode = UInt32.TryParse(strLanguageCode, out nLangCode);

                        // The icon is optional, but name, description and a parsable code are all
                        // required.
                        if (!string.IsNullOrEmpty(strLanguageName) && !string.IsNullOrEmpty(strLanguageDescription) && !string.IsNullOrEmpty(strLanguageCode) && bIsValidLangCode)
                        {
                            LanguageSelector.Model.LanguageSelectorModel model = new LanguageSelector.Model.LanguageSelectorModel();
                            model.ImagePath = strIconName;
                            model.LanguageName = strLanguageName;
                            model.ULanguageID = nLangCode;
                            model.LanguageDescription = strLanguageDescription;
                            // A model without an icon file still joins the list, just with no
                            // Image.
                            if (File.Exists(model.ImagePath))
                            {
                                model.Image = new BitmapImage(new Uri(model.ImagePath, UriKind.RelativeOrAbsolute));
                            }
                            languageList.Add(model);
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                // Each listed exception is logged the same way and ends the parse, keeping entries
                // added so far; C# requires derived types such as FileNotFoundException to precede
                // their base IOException, and other exception types propagate.
                Trace.WriteLine("Xml Load Error with StackTrace - " + ex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (ArgumentNullException ex)
            {
                Trace.WriteLine("Xml Load Error with StackTrace - " + ex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (ArgumentException ex)
            {
                Trace.WriteLine("Xml Load Error with StackTrace - " + ex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (PathTooLongException ex)
            {
                Trace.WriteLine("Xml Load Error with StackTrace - " + ex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (DirectoryNotFoundException ex)
            {
                Trace.WriteLine("Xml Load Error with StackTrace - " + ex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (FileNotFoundException ex)
            {
                Trace.WriteLine("Xml Load Error with StackTrace - " + ex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (IOException ex)
            {
                Trace.WriteLine("Xml Load Error with StackTrace - " + ex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (UnauthorizedAccessException ex)
            {
                Trace.WriteLine("Xml Load Error with StackTrace - " + ex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (NotSupportedException ex)
            {
                Trace.WriteLine("Xml Load Error with StackTrace - " + ex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (SecurityException ex)
            {
                Trace.WriteLine("Xml Load Error with StackTrace - " + ex.StackTrace, TraceEventType.Error.ToString());
            }           
        }
    }
}
