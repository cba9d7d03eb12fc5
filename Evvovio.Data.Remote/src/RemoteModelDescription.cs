namespace Evvovio.Data.Remote
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Evvovio.Core.Extensions;

    /// <summary>
    /// The model as the remote context sees it: the kind of each registered type and the back
    /// references of collection properties.
    /// </summary>
    public class RemoteModelDescription
    {
        /// <summary>
        /// The registered types and their kinds.
        /// </summary>
        private readonly Dictionary<Type, ModelTypeKind> typeKinds = new Dictionary<Type, ModelTypeKind>();

        /// <summary>
        /// The back references by declaring type and collection property name.
        /// </summary>
        private readonly Dictionary<(Type Type, string PropertyName), PropertyInfo> backReferences = new Dictionary<(Type Type, string PropertyName), PropertyInfo>();

        /// <summary>
        /// Registers the kind of a type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="kind">The kind.</param>
        public void RegisterType(Type type, ModelTypeKind kind)
        {
            this.typeKinds[type] = kind;
        }

        /// <summary>
        /// Registers the property on the item type that points back to the owner of a collection.
        /// </summary>
        /// <param name="type">The type declaring the collection.</param>
        /// <param name="collectionProperty">The collection property.</param>
        /// <param name="backReference">The back reference property of the item type.</param>
        public void RegisterCollectionBackReference(Type type, PropertyInfo collectionProperty, PropertyInfo backReference)
        {
            this.backReferences[(type, collectionProperty.Name)] = backReference;
        }

        /// <summary>
        /// Gets the kind of a type. Collections of registered entity or complex types are
        /// <see cref="ModelTypeKind.Collection"/>; everything else not registered is a scalar.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The kind.</returns>
        public ModelTypeKind GetTypeKind(Type type)
        {
            if (this.typeKinds.TryGetValue(type, out var kind))
            {
                return kind;
            }

            if (type != typeof(string) && type.TryGetEnumerableItemType(out var itemType) && this.typeKinds.ContainsKey(itemType))
            {
                return ModelTypeKind.Collection;
            }

            return ModelTypeKind.Scalar;
        }

        /// <summary>
        /// Gets the back reference of a collection property, or null if none is registered.
        /// </summary>
        /// <param name="type">The type declaring the collection.</param>
        /// <param name="propertyName">The collection property name.</param>
        /// <returns>The back reference property.</returns>
        public PropertyInfo GetBackReferenceProperty(Type type, string propertyName)
        {
            return this.backReferences.TryGetValue((type, propertyName), out var property) ? property : null;
        }
    }
}
