/*
 * Holds three strings (a name, a location and a section), all set together by the constructor and
 * each readable and replaceable through its property; nothing is checked, so null or empty values
 * are stored exactly as given.
 */
namespace IxtaVan.Core_BL
{
    public class SQLAnalysisDetails
    {
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
            }
        }

        public string Section
        {
            get
            {
                return section;
            }
            set
            {
                section = value;
            }
        }

        private string name;
        private string location;
        private string section;

        public SQLAnalysisDetails(string _name, string _location, string _section)
        {
            name = _name;
            location = _location;
            section = _section;
        
        }
    } 
}
