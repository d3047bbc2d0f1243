/*
 * Holds a name, location and section string plus a flag marking whether SQL is optional for one
 * analysis entry.
 */
namespace IxtaVan.Core_BL
{
    public class SQLAnalysisDetails
    {
        private string name;
        private string location;
        private string section;
        /// <summary>
        /// The constructor does not set this, so it starts false and becomes true only through the
        /// SqlOptional setter.
        /// </summary>
        private bool sqloptional;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Location
        {
            get { return location; }
            set { location = value; }
        }

        public string Section
        {
            get { return section; }
            set { section = value; }
        }

        public bool SqlOptional
        {
            get
            {
                return sqloptional;
            }
            set
            {
                sqloptional = value;
            }
        }

        /// <summary>
        /// Takes the three strings only; callers needing an optional entry must set SqlOptional
        /// after construction.
        /// </summary>
        public SQLAnalysisDetails(string _name,
                                    string _location,
                                    string _section
                                  )
        {
            name = _name;
            location = _location;
            section = _section;
        }
    }
}
