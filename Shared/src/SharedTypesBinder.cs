using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Shared
{
    /// <summary>
    /// Lets BinaryFormatter make only this assembly's classes and a few system types; any other type
    /// throws. The server and the client read with it.
    /// </summary>
    public class SharedTypesBinder : SerializationBinder
    {
        private static readonly string[] allowedSystemTypes =
        {
            "System.String", "System.Boolean", "System.Int32", "System.Int64",
            "System.Single", "System.Double", "System.DateTime"
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            string assembly = (assemblyName ?? "").Split(',')[0].Trim();
            if (assembly == "Shared")
            {
                return null;
            }
            if (assembly == "mscorlib" &&
                (allowedSystemTypes.Contains(typeName.TrimEnd('[', ']')) ||
                 typeName.StartsWith("System.Collections.Generic.List`1[[")))
            {
                return null;
            }
            throw new SerializationException("Type not allowed: " + typeName);
        }
    }
}
