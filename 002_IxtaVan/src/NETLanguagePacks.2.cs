/*
 * Holds one language pack's name, MSI location, section name and owner GUID, and AddLanguage files
 * the last three as a list under the language name in a Hashtable that GetLanguages returns.
 */
using System;
using System.Collections;

namespace IxtaVan
{
    [Serializable]
    public class NETLanguagePacks
    {
            private string LanguageName;
            private string MsiLocation;
            private string SectionName;
            private string OwnerGuid;

           private Hashtable LanguagePacks = new Hashtable();
           private ArrayList langinfo = new ArrayList();

           public NETLanguagePacks()
           {

           }
           
            public NETLanguagePacks(string NETLanguage, string Location, string Section, string Guid)
            {
                LanguageName = NETLanguage;
                MsiLocation = Location;
                SectionName = Section;
                OwnerGuid = Guid;
            }

            public Hashtable GetLanguages()
            {
                return LanguagePacks;
            }

            public void AddLanguage()
            {
                // If any of the four values is null, as after the parameterless constructor,
                // nothing is added.
                if(LanguageName!=null && MsiLocation!=null && SectionName!=null && OwnerGuid!=null)
                {
                    // The values go into the one list langinfo held by this instance; a second
                    // call appends three more items to that same list, making it six long.
                    langinfo.Add(MsiLocation);
                    langinfo.Add(SectionName);
                    langinfo.Add(OwnerGuid);

                    // A language already in the table keeps its first entry.
                    if(!LanguagePacks.ContainsKey(LanguageName))
                    {
                        LanguagePacks.Add(LanguageName, langinfo);
                    }

                }
            }

        
    }
}
