/*
 * Describes a component by name, GUID and assembly strings, fixed at construction and exposed only
 * through read-only properties.
 */
namespace IxtaVan.Core_BL
{
    /// <summary>
    /// Binary serialization of a Serializable type stores the private fields by name, so renaming
    /// them breaks reading previously saved data.
    /// </summary>
    [System.Serializable()]
    public class IndependentComponent
    {
        private string componentName;
        private string componentGuid;
        private string componentAssembly;

        /// <summary>
        /// Leaves all three fields null; with no setters they stay null unless filled by
        /// deserialization.
        /// </summary>
        public IndependentComponent()
        {
        }

        public IndependentComponent(string _componentName, string _componentGuid, string _componentAssembly)
        {
            componentName = _componentName;
            componentGuid = _componentGuid;
            componentAssembly = _componentAssembly;
        }

        #region public_methods

        public string ComponentName
        {
            get { return componentName; }
        }

        public string ComponentGuid
        {
            get { return componentGuid; }
        }

        public string ComponentAssembly
        {
            get { return componentAssembly; }
        }

        #endregion public_methods
    }
}
