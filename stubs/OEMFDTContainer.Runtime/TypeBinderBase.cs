// Stand-in for the FDT container runtime: the base of its deserialization binders.
using System;
using System.Runtime.Serialization;

namespace OEMFDTContainer.Runtime.ComponentImplementation.Utilities
{
    /// <summary>
    /// Binds a serialized type name through <see cref="BindToTypeUnsafe"/> and refuses names that bind to nothing.
    /// </summary>
    public abstract class TypeBinderBase : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (assemblyName == null) throw new ArgumentNullException("assemblyName");
            if (typeName == null) throw new ArgumentNullException("typeName");
            Type type = BindToTypeUnsafe(assemblyName, typeName);
            if (type == null)
                throw new SerializationException("Cannot bind type '" + typeName + "' of assembly '" + assemblyName + "'.");
            return type;
        }

        protected abstract Type BindToTypeUnsafe(string assemblyName, string typeName);
    }
}
