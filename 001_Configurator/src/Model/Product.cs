using System.Collections.Generic;

namespace Configurator.Model
{
    /// <summary>
    /// A product named by /feature=Prod:Feat with the features asked for.
    /// </summary>
    public class Product
    {
        public Product(string productName)
        {
            ProductName = productName;
            Features = new List<Feature>();
        }

        public string ProductName { get; private set; }

        public List<Feature> Features { get; private set; }
    }
}
