using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Evvovio.Core.Localization;

namespace Evvovio.Core.Extensions
{
    /// <summary>
    /// Provides extension methods for <see cref="Type"/>.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// The localizer for this class.
        /// </summary>
        private static readonly ILocalizationService Localizer = Evvovio.Core.Localizer.Instance;

        /// <summary>
        /// Gets the <see cref="PropertyInfo"/>s of a property chain.
        /// For example if you want to get the last 
        /// <see cref="PropertyInfo"/> in the 
        /// chain do <code>GetPropertiesOfPath("property1.property2")</code> or if you want all 
        /// properties call: <code>GetPropertiesOfPath("property1.property2").ToArray()</code>
        /// </summary>
        /// <param name="type">The type from which the property chain is started.</param>
        /// <param name="propertyPath">The string which defines the property chain.</param>
        /// <returns>The sequence of the property chain.</returns>
        public static IEnumerable<PropertyInfo> GetPropertiesOfPath(this Type type, string propertyPath)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));
            ArgumentGuard.ThrowIfNull(propertyPath, nameof(propertyPath));

            var currentType = type;
            // The path is split on '.', so an empty segment such as "a..b" fails the property
            // lookup. The method is lazy, so the exception is thrown only during enumeration.
            foreach (var propertyPathElement in propertyPath.Split('.'))
            {
                // Interfaces are searched too, so properties reached through interface-typed
                // members can still be resolved.
                var property = currentType.GetPropertyIncludingInterface(propertyPathElement);

                if (property == null)
                {
                    throw new ArgumentException(Localizer.Localize("A property in path '{0}' for type '{1}' was not " +
                                                             "found.'{2}' not found for type {3}.", propertyPath, type,
                        propertyPathElement, currentType), nameof(propertyPath));
                }

                yield return property;
                currentType = property.PropertyType;
            }
        }

        /// <summary>
        /// Gets the <see cref="PropertyInfo"/>s of a property chain.
        /// For example if you want to get the last 
        /// <see cref="PropertyInfo"/> in the 
        /// chain do <code>GetPropertyByPath("property1.property2")</code>
        /// </summary>
        /// <param name="type">The type from which the property chain is started.</param>
        /// <param name="propertyPath">The string which defines the property chain.</param>
        /// <returns>The sequence of the property chain.</returns>
        public static PropertyInfo? GetPropertyByPath(this Type type, string propertyPath)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));
            ArgumentGuard.ThrowIfNullOrEmpty(propertyPath, nameof(propertyPath));

            PropertyInfo? property = null;
            var currentType = type;
            foreach (var propertyPathElement in propertyPath.Split('.'))
            {
                // Unlike GetPropertiesOfPath, interfaces are not searched here, and a missing
                // segment returns null instead of throwing.
                property = currentType.GetProperty(propertyPathElement);

                if (property == null)
                {
                    return property;
                }

                currentType = property.PropertyType;
            }

            return property;
        }

        /// <summary>
        /// Gets a property from the given <paramref name="type"/> which is explicitly implemented
        /// in one of its interfaces or within the hierarchy.
        /// </summary>
        /// <param name="type">The <see cref="Type"/> on which the property should be searched.</param>
        /// <param name="name">The name of the property to search.</param>
        /// <returns>The <see cref="PropertyInfo"/> which was found; otherwise <c>null</c>.</returns>
        public static PropertyInfo? GetPropertyIncludingInterface(this Type type, string name)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));
            ArgumentGuard.ThrowIfNullOrEmpty(name, nameof(name));

            // A match on the type itself takes priority. After that, the first interface that
            // declares the name wins, in the order GetInterfaces returns them.
            var property = type.GetProperty(name);
            property ??= type
                .GetInterfaces()
                .Select(x => x.GetProperty(name))
                .FirstOrDefault(x => x != null);
            return property;
        }

        /// <summary>
        /// Determines whether the type is generic and inherits from <see cref="IList{T}"/> or is an <see cref="IList{T}"/> itself.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>
        ///   <c>true</c> if the given type is generic and inherits from <see cref="IList{T}"/> or is an <see cref="IList{T}"/> itself; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsGenericList(this Type type)
        {
            return type.IsGenericTypeOf(typeof(IList<>));
        }

        /// <summary>
        /// Determines whether the type is generic and inherits from <see cref="ICollection{T}"/> or is an <see cref="ICollection{T}"/> itself.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>
        ///   <c>true</c> if the given type is generic and inherits from <see cref="ICollection{T}"/> or is an <see cref="ICollection{T}"/> itself; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsGenericCollection(this Type type)
        {
            return type.IsGenericTypeOf(typeof(ICollection<>));
        }

        /// <summary>
        /// Determines whether the type is generic and inherits from <see cref="IEnumerable{T}"/> or is an <see cref="IEnumerable{T}"/> itself.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>
        ///   <c>true</c> if the given type is generic and inherits from <see cref="IEnumerable{T}"/> or is an <see cref="IEnumerable{T}"/> itself; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsGenericEnumerable(this Type type)
        {
            return type.IsGenericTypeOf(typeof(IEnumerable<>));
        }

        /// <summary>
        /// Determines whether the type is generic and inherits from the defined generic type, or is the defined generic type itself.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <param name="genericTypeDefinition">The generic type definition to check against, e.g. <see cref="IList{T}"/> or <see cref="ICollection{T}"/>.</param>
        /// <returns>
        ///   <c>true</c> if the given type inherits from the defined type, or is the defined type itself; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsGenericTypeOf(this Type type, Type genericTypeDefinition)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));
            ArgumentGuard.ThrowIfNull(genericTypeDefinition, nameof(genericTypeDefinition));

            if (!type.IsGenericType)
            {
                return false;
            }

            var typeDefinition = type.GetGenericTypeDefinition();
            // The first test is true when both are the same definition, for example List<> against
            // List<>. The second test searches the implemented interfaces recursively, for example
            // List<int> against IEnumerable<>.
            return typeDefinition.IsAssignableFrom(genericTypeDefinition)
                || (genericTypeDefinition.IsInterface
                && typeDefinition.GetInterfaces().Any(x => x.IsGenericTypeOf(genericTypeDefinition)));
        }

        /// <summary>
        /// Gets the fields including base classes.
        /// </summary>
        /// <param name="type">The type to look in.</param>
        /// <param name="bindingFlags">The binding flags.</param>
        /// <returns>The fields.</returns>
        public static IEnumerable<FieldInfo> GetFieldsIncludingBaseClasses(this Type type, BindingFlags bindingFlags)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));

            var currentType = type;

            do
            {
                // Add DeclaredOnly to the flags if duplicates matter. Without it, public inherited
                // fields are returned again for every level of the hierarchy.
                var fields = currentType.GetFields(bindingFlags);
                foreach (var fieldInfo in fields)
                {
                    yield return fieldInfo;
                }

                currentType = currentType.BaseType;
            }
            while (currentType != null);
        }

        /// <summary>
        /// Determines whether the type has an empty public constructor.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>
        ///   <c>true</c> if the given type has an empty public constructor; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasDefaultConstructor(this Type type)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));

            return
                type.IsPrimitive ||
                type.GetConstructor(BindingFlags.Public | BindingFlags.Instance, Array.Empty<Type>()) != null;
        }

        /// <summary>
        /// Determines whether the type is <see cref="IEnumerable{T}"/> and the underlying type <typeparam name="T" />
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <param name="itemType">Type of the item.</param>
        /// <returns><see langword="true" /> if interface is <see cref="IEnumerable{T}"/>; <see langword="false" /> otherwise.</returns>
        /// <remarks> Detection is based on MSDN - <see href="https://msdn.microsoft.com/en-us/library/s1ax56ch(v=vs.110).aspx">MSDN</see></remarks>
        public static bool TryGetEnumerableItemType(this Type type, [NotNullWhen(true)] out Type? itemType)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));

            // When the type is IEnumerable<T> itself, GetInterfaces would not list it, so it is
            // checked directly.
            if (type.IsGenericType && type.IsInterface && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                itemType = type.GetGenericArguments()[0];
                return true;
            }

            var interfaces = type.GetInterfaces();
            // If several IEnumerable<> interfaces are implemented, the first one found is used;
            // for example string yields char.
            itemType = interfaces
                .FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                ?.GetGenericArguments().First();

            return itemType != null;
        }
    }
}
