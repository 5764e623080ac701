/*
 * Limits binary deserialization to a fixed list of known types. Each requested type is compared
 * with that list by assembly simple name and by full type name. DtmBitmapItem names that carry a
 * version are first rewritten to one fixed form on both sides, so the versions cannot prevent a
 * match. A match is resolved against this assembly, the runtime assembly, the bitmap list type, or
 * Type.GetType. Any other request throws SerializationException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;

namespace SydaRio.FdtContainer.DbAdapter
{
    internal sealed class DbAdapterVersionIndepenentDeserializationBinder : SerializationBinder
    {
        private static readonly Assembly CurrentAssembly = Assembly.GetExecutingAssembly();
        private static readonly string CurrentAssemblyName = CurrentAssembly.GetName().Name;
        private static readonly Assembly RuntimeAssembly = typeof(RuntimeFactory).Assembly;
        private static readonly string RuntimeAssemblyName = RuntimeAssembly.GetName().Name;

        private static readonly Type BitmapListType = typeof(List<DtmBitmapItem>);
        /// <summary>
        /// Trims the full name at its first comma. For List&lt;DtmBitmapItem&gt; that leaves
        /// "System.Collections.Generic.List`1[[SydaRio.FdtContainer.DbAdapter.DtmBitmapItem", a
        /// prefix that does not depend on the item's assembly version.
        /// </summary>
        private static readonly string BitmapListName = GetBitmapListName();

        const string _pattern = @"SydaRio.FdtContainer.DbAdapter.DtmBitmapItem, SydaRio\.FdtContainer\.DbAdapter, Version=([1-9])\.([0-9]){1,2}\.([0-9]){1,6}\.([0-9]){1,7}, Culture=neutral, PublicKeyToken=(ffa0f8a804da1931|null)";
        const string _replacement = "SydaRio.FdtContainer.DbAdapter.DtmBitmapItem, SydaRio.FdtContainer.DbAdapter, Version=0.0.0.0, Culture=neutral, PublicKeyToken=ffa0f8a804da1931";
        private static readonly Regex _regexp = new Regex(_pattern, RegexOptions.Compiled);

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type[] knownTypes = new[] { typeof(int), typeof(bool), typeof(string), typeof(List<>), typeof(Dictionary<string, string>), typeof(KeyValuePair<string, string>),
                               typeof(Guid), typeof(string), typeof(List<DtmBitmapItem>), typeof(DtmBitmapItem), typeof(FdtImageId) };

            // The match is taken once on the incoming name. Later Replace calls on text that is
            // already rewritten change nothing.
            Match m = _regexp.Match(typeName);

            foreach (Type knownType in knownTypes)
            {
                string knownTypeName = knownType.FullName;

                if (m != null && m.Success)
                {
                    typeName = _regexp.Replace(typeName, _replacement, 1);
                    // A known generic list's full name embeds its item's assembly-qualified name
                    // with the real version, so both sides are normalized before they are
                    // compared.
                    knownTypeName = _regexp.Replace(knownTypeName, _replacement, 1);
                }

                // Only the simple assembly name is compared, so the requested version, culture and
                // token are ignored there. Type names must match exactly.
                if (String.Compare(knownType.Assembly.GetName().Name, new AssemblyName(assemblyName).Name, StringComparison.InvariantCulture) == 0 &&
                    String.Compare(knownTypeName, typeName, StringComparison.InvariantCulture) == 0)
                {
                    return BindToTypeUnsafe(assemblyName, typeName);
                }
            }

            throw new SerializationException("Attempt to deserialize an unexpected type.");
        }

        private static string GetBitmapListName()
        {
            string name = BitmapListType.FullName;
            int n = name.IndexOf(',');
            if (n != -1)
            {
                name = name.Substring(0, n);
            }
            return name;
        }

        /// <summary>
        /// Tries the resolution paths in order, and the first that applies returns. Type.GetType
        /// returns null when nothing is found.
        /// </summary>
        private Type BindToTypeUnsafe(string assemblyName, string typeName)
        {
            if (assemblyName == null)
            {
                throw new ArgumentNullException("assemblyName");
            }

            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            // A full assembly name begins with its simple name, so a case-insensitive prefix test
            // catches any version of this assembly.
            if (assemblyName.StartsWith(CurrentAssemblyName, StringComparison.OrdinalIgnoreCase))
            {
                return CurrentAssembly.GetType(typeName);
            }

            if (assemblyName.StartsWith(RuntimeAssemblyName, StringComparison.OrdinalIgnoreCase))
            {
                return RuntimeAssembly.GetType(typeName);
            }

            // A list of bitmap items reports the framework's core assembly, so neither assembly
            // check above catches it. It is recognized by its trimmed name prefix instead.
            if (typeName.StartsWith(BitmapListName, StringComparison.OrdinalIgnoreCase))
            {
                return BitmapListType;
            }

            return Type.GetType(String.Format(CultureInfo.InvariantCulture, "{0}, {1}", typeName, assemblyName));
        }
    }
}
