/*
 * Finds the ACL id that governs an item and resolves type names or object instances to their
 * mapped types. Files supply their own ACLID, while content, free-field and addition items borrow
 * it from their parent file. Name and instance lookups are delegated to the injected ITypeMapping.
 */
using Evvovio.BusinessModel;
using Evvovio.Core;
using Evvovio.Data.TypeMapping;
using Evvovio.Security.Model;
using System;

namespace Evvovio.Security.Legacy
{
    public class EvvovioSecurityResolver : IOrganizationalUnitResolver, ITypeResolver
    {
        private readonly ITypeMapping typeMapping;

        public EvvovioSecurityResolver(ITypeMapping typeMapping)
        {
            this.typeMapping = typeMapping;
        }

        public object? GetOrganizationalUnitId(object item)
        {
            return item
            switch
            {
                // Child items whose Akt reference is null yield null, and any unrecognized item
                // type yields a null Guid.
                IAkt akt => akt.ACLID,
                IAktInhalt aktInhalt => aktInhalt.Akt?.ACLID,
                IAktFreiesFeld aktFreiesFeld => aktFreiesFeld.Akt?.ACLID,
                IAktZusatz aktZusatz => aktZusatz.Akt?.ACLID,
                _ => (Guid?)null,
            };
        }

        public Type? ResolveType(string typeName)
        {
            ArgumentGuard.ThrowIfNullOrEmpty(typeName);

            return typeMapping.GetTypeByName(typeName);
        }

        public Type? ResolveType(object item)
        {
            ArgumentGuard.ThrowIfNull(item);

            return typeMapping.GetInterfaceType(item.GetType());
        }
    }
}
