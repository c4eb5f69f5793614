/*
 * Finds a Type by name. It tries Type.GetType first, which handles assembly-qualified names, then
 * searches each assembly already loaded in the current AppDomain and takes the first match.
 */
using System;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// Resolves the type names that a configuration gives, assembly-qualified or not.
    /// </summary>
    public static class RuntimeResolver
    {
        public static Type ResolveRuntimeType(string typeName, bool throwOnError)
        {
            Type type = Type.GetType(typeName, false);
            if (type == null)
            {
                // Only assemblies already loaded are searched, so a bare name from an assembly not
                // yet loaded is not found.
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(typeName, false);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            // With throwOnError false, a type that is not found yields null.
            if (type == null && throwOnError)
            {
                throw new TypeLoadException("Type not found: " + typeName);
            }
            return type;
        }
    }
}
