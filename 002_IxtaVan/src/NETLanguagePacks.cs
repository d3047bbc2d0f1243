namespace IxtaVan
{
    using System;
    using System.Collections;
    using System.Runtime.Serialization;

    /// <summary>
    /// Maps each language name to its msi location, section name and owner guid.
    /// </summary>
    [DataContract]
    public class NETLanguagePacks
    {        
        public NETLanguagePacks()
        {

        }

        /// <summary>
        /// Constructor for NETLanguagePacks that takes
        /// the language name, the location of the msi file, the name
        /// of the section of the xml file where the language is 
        /// found, and the guid of the xml installation file.
        /// </summary>
        /// <param name="NETLanguage">The name of the language</param>
        /// <param name="Location">Path to the msi</param>
        /// <param name="Section">Name of the section of the xml file</param>
        /// <param name="Guid">The guid of the xml file</param>
        public NETLanguagePacks(string NETLanguage, string Location, string Section, string Guid)
        {
            LanguageName = NETLanguage;
            MsiLocation = Location;
            SectionName = Section;
            OwnerGuid = Guid;            
        }

        /// <summary>
        /// Gets a hashtable of the language names (keys) paired with various
        /// stored properties of the retsepctive languages.
        /// </summary>
        /// <returns>The hashtable relating language strings and their properties.</returns>
        public Hashtable GetLanguages()
        {
            // This returns the live table rather than a copy, so changes made by callers are
            // visible here.
            return LanguagePacks;
        }

        /// <summary>
        /// Adds a language to an instantiated NETLanguagePacks
        /// object.  Once the language files are read from the xml,
        /// each language entry is added as it is encountered.
        /// </summary>
        public void AddLanguage()
        {
            // All four values must be set. Only the four-argument constructor sets them, so a
            // parameterless instance adds nothing.
            if (LanguageName != null &&
                MsiLocation != null &&
                SectionName != null &
                OwnerGuid != null)
            {
                // Readers find the values at index 0, 1 and 2 in this order: msi location, section
                // name, owner guid.
                langinfo.Add(MsiLocation);
                langinfo.Add(SectionName);
                langinfo.Add(OwnerGuid);

                // For a duplicate language name the first entry is kept.
                if (!LanguagePacks.ContainsKey(LanguageName))
                {
                    LanguagePacks.Add(LanguageName, langinfo);
                }
            }
        }

        private string LanguageName;
        private string MsiLocation;
        private string SectionName;
        private string OwnerGuid;
        private Hashtable LanguagePacks = new Hashtable();
        private ArrayList langinfo = new ArrayList();
    }
}
