/*
 * Holds a single feature name that can be read and replaced through FeatureName.
 */
namespace Configurator.Model
{
    public class Feature
    {
        public Feature(string featureName)
        {
            name = featureName;
        }
        private string name;
        public string FeatureName { get { return name; } set { name = value; } }
    }
}
