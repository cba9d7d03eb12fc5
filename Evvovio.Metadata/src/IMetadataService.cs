using System;
using System.Collections.Generic;
using System.Reflection;
using Evvovio.Core;

namespace Evvovio.Metadata
{
    /// <summary>
    /// Provides the metadata of types and their members.
    /// </summary>
    public interface IMetadataService
    {
        /// <summary>
        /// Raised when the metadata of a type was added.
        /// </summary>
        event EventHandler<ValueEventArgs<TypeMetadata>>? TypeAdded;

        /// <summary>
        /// Gets the metadata of all added types.
        /// </summary>
        IEnumerable<TypeMetadata> TypeMetadata { get; }

        /// <summary>
        /// Adds the types of an assembly that carry a <see cref="Attributes.TypeMetadataAttribute"/>.
        /// </summary>
        /// <param name="assembly">The assembly to scan.</param>
        void ScanAssembly(Assembly assembly);

        /// <summary>
        /// Adds the metadata of the given types.
        /// </summary>
        /// <param name="types">The types to add.</param>
        void AddTypes(IEnumerable<Type> types);

        /// <summary>
        /// Gets the metadata of a type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The metadata of the type.</returns>
        TypeMetadata GetMetadata(Type type);

        /// <summary>
        /// Gets the metadata of a member.
        /// </summary>
        /// <param name="member">The member.</param>
        /// <returns>The metadata of the member.</returns>
        MemberMetadata GetMetadata(MemberInfo member);
    }
}
