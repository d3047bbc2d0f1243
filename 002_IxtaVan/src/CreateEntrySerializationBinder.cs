using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace IxtaVan
{
    /// <summary>
    /// Accepts only the type CreateEntry, which the formatter names with its namespace, and
    /// throws for any other name. For that name it returns null from BindToType.
    /// </summary>
    public class CreateEntrySerializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(CreateEntry).FullName)
            {
                return null;
            }

            throw new ArgumentException("Unexpected type", "typeName");
        }

    }


    
}
