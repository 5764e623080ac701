/*
 * Resolves a requested type by joining the type and assembly names into an assembly-qualified name
 * and passing it to Type.GetType, which returns null if the type cannot be found.
 */
using System;
using System.Globalization;
using OEMFDTContainer.Runtime.ComponentImplementation.Utilities;

namespace SydaRio.FdtContainer.DbAdapter
{
    internal sealed class IconDeserializationBinder : TypeBinderBase
    {
        protected override Type BindToTypeUnsafe(string assemblyName, string typeName)
        {
            return Type.GetType(String.Format(CultureInfo.InvariantCulture, "{0}, {1}", typeName, assemblyName));
        }
    }
}
