using Evvovio.Core.Localization;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace Evvovio.Core
{
    /// <summary>
    /// Provides access to id properties.
    /// </summary>
    public static class IdAccess
    {
        /// <summary>
        /// The default name for identifiers.
        /// </summary>
        public const string IdName = "Id";

        private static readonly ILocalizationService Localizer = Core.Localizer.Instance;

        /// <summary>
        /// Known id types with their "unfilled" value; other value types are compared against their
        /// default instance.
        /// </summary>
        private static readonly Dictionary<Type, object> DefaultIds = new Dictionary<Type, object>
        {
            { typeof(int), 0 },
            { typeof(long), 0L },
            { typeof(Guid), Guid.Empty }
        };

        /// <summary>
        /// Gets an instance's id.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The entity's id.</returns>
        public static object GetId(this object entity)
        {
            // TryGetId also returns false when the id property exists but holds null, so that case
            // throws the same exception.
            if (!TryGetId(entity, out object? id))
            {
                throw new ArgumentException(Localizer.Localize("Entity of type {0} has no id-property.", entity.GetType().FullName));
            }

            return id;
        }

        /// <summary>
        /// Tries to get an instance's id.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="id">The id as out parameter.</param>
        /// <returns><see langword="true"/> if the entity has an id property and the id property is not null, otherwise <see langword="false"/>.</returns>
        public static bool TryGetId(this object entity, [MaybeNullWhen(false)] out object id)
        {
            // A null entity throws here instead of failing at GetType().
            _ = ArgumentGuard.ThrowIfNull(entity);

            var idProperty = GetIdProperty(entity.GetType());
            if (idProperty == null)
            {
                id = null;
                return false;
            }

            // Boxed value-type ids are never null, so only reference-type or nullable ids can make
            // this return false.
            id = idProperty.GetValue(entity);

            return id != null;
        }

        /// <summary>
        /// Sets an instance's id value.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="id">The id.</param>
        public static void SetId(object entity, object id)
        {
            _ = ArgumentGuard.ThrowIfNull(entity);
            _ = ArgumentGuard.ThrowIfNull(id);

            var idProperty = GetIdProperty(entity.GetType());
            if (idProperty == null)
            {
                throw new ArgumentException(Localizer.Localize("Entity of type {0} has no id-property.", entity.GetType().FullName));
            }

            // The id's runtime type must match the property type, or the reflection setter throws.
            idProperty.SetValue(entity, id);
        }

        /// <summary>
        /// Gets an instance's id property.
        /// </summary>
        /// <param name="type">The instance type.</param>
        /// <returns>The id property or <see langword="null"/> if there is no id property on the type or interface.</returns>
        public static PropertyInfo? GetIdProperty(this Type type)
        {
            _ = ArgumentGuard.ThrowIfNull(type);
            // A property declared directly on the type wins; interfaces are searched only when it
            // has none.
            var idProperty = type.GetProperty(IdName);
            // Interfaces are searched in the order GetInterfaces returns them, and the first one
            // that declares "Id" is used.
            idProperty ??= type.GetInterfaces().Select(x => x.GetProperty(IdName)).FirstOrDefault(x => x != null);
            return idProperty;
        }

        /// <summary>
        /// Checks the id for its value/content.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns><see langword="true" /> if the id's value is filled, <see langword="false" /> otherwise.</returns>
        public static bool IsIdFilled(this object? id)
        {
            if (id == null)
            {
                return false;
            }

            // Examples: 0, 0L and Guid.Empty are unfilled; a struct id equal to its default is
            // unfilled; any non-null reference id such as "" counts as filled.
            return DefaultIds.TryGetValue(id.GetType(), out var defaultId)
                ? !Equals(id, defaultId)
                : !(id.GetType().IsValueType && Equals(id, Activator.CreateInstance(id.GetType())));
        }

        /// <summary>
        /// Gets the corresponding id member name.
        /// </summary>
        /// <param name="member">The member.</param>
        /// <returns>The name of the corresponding id member.</returns>
        public static string GetCorrespondingIdMemberName(this string member)
        {
            _ = ArgumentGuard.ThrowIfNullOrEmpty(member);
            // Example: "Customer" becomes "CustomerId".
            return member + IdName;
        }

        /// <summary>
        /// Tries to parse an id.
        /// </summary>
        /// <param name="entityType">The type of the entity for which to parse the id.</param>
        /// <param name="idAsString">The id as string.</param>
        /// <param name="id">The parsed id.</param>
        /// <returns><see langword="true"/> if the string representation of the id can be parsed to match the entitys's id type, <see langword="false" /> otherwise.</returns>
        public static bool TryParseId(Type entityType, string idAsString, [NotNullWhen(true)] out object? id)
        {
            // Unlike the other members, a null entityType is not checked here; it reaches
            // GetIdProperty, which throws.
            var idProperty = GetIdProperty(entityType);
            if (idProperty == null)
            {
                id = null;
                return false;
            }

            // Only int, long and Guid ids can be parsed; any other id type returns false with a
            // null id.
            var parsingSuccesful = false;
            if (idProperty.PropertyType == typeof(int))
            {
                parsingSuccesful = int.TryParse(idAsString, out var intId);
                // On failure this still holds the default value 0, so callers must check the
                // return value.
                id = intId;
            }
            else if (idProperty.PropertyType == typeof(long))
            {
                parsingSuccesful = long.TryParse(idAsString, out var longId);
                id = longId;
            }
            else if (idProperty.PropertyType == typeof(Guid))
            {
                parsingSuccesful = Guid.TryParse(idAsString, out var guidId);
                id = guidId;
            }
            else
            {
                id = null;
            }

            return parsingSuccesful;
        }
    }
}
