/*
 * Creates an object from a type name, falling back to a default concrete type.
 */
namespace VALRELIO.Runtime.Messaging.Core
{
    using System;
    using Common;

    internal static class MessageUtils
    {
        public static TInterface CreateInstance<TInterface, TType>(String typeName) where TInterface : class where TType : TInterface, new()
        {
            // Example: a null or empty name, or a name the resolver cannot resolve, leaves target
            // null and returns new TType(); a resolved type that does not implement TInterface
            // throws VALRELIOMessagingException.
            TInterface target = default(TInterface);
            if (!String.IsNullOrEmpty(typeName))
            {
                var actualType = RuntimeResolver.ResolveRuntimeType(typeName, false);
                if (actualType != null)
                {
                    if (typeof(TInterface).IsAssignableFrom(actualType))
                    {
                        // Activator needs a public parameterless constructor on the resolved type.
                        target = (TInterface)Activator.CreateInstance(actualType);
                    }
                    else
                    {
                        throw new VALRELIOMessagingException("000005$TYPE_NOT_IMPLEMENT_INTERFACE", typeName, typeof(TInterface).Name);
                    }
                }
            }

            return target == null ? new TType() : target;
        }
    }
}
