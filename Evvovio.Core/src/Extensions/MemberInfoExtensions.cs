using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evvovio.Core.Localization;

namespace Evvovio.Core.Extensions
{
    /// <summary>
    /// Provides extension methods for <see cref="MemberInfo"/> e.g. <see cref="PropertyInfo"/> or <see cref="FieldInfo"/>.
    /// </summary>
    public static class MemberInfoExtensions
    {
        /// <summary>
        /// The localizer for this class.
        /// </summary>
        private static readonly ILocalizationService Localizer = Evvovio.Core.Localizer.Instance;

        /// <summary>
        /// Checks if the given <paramref name="member"/> has the given attribute.
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="Attribute"/> to check for.</typeparam>
        /// <param name="member">The member to look at.</param>
        /// <returns>Indicates whether the given member has the given attribute.</returns>
        /// <remarks>
        /// This method is necessary because Blazor member properties always return a NullabilityInfoContext that
        /// claims that no properties are nullable. As a result you cannot validate null values against properties
        /// with or without the nullable attribute.
        /// This should eventually be fixed by Microsoft but until then we have to check for the nullable attribute
        /// by ourselves.
        /// </remarks>
        public static bool HasAttribute<T>(this MemberInfo member)
            where T : Attribute
        {
            ArgumentGuard.ThrowIfNull(member, nameof(member));

            // Compares the exact attribute type only, so an attribute derived from T does not
            // count as a match.
            return member.CustomAttributes.Any(x => x.AttributeType == typeof(T));
        }

        /// <summary>
        /// Checks if the given <paramref name="member"/> has the given attributes.
        /// </summary>
        /// <param name="member">The member to look at.</param>
        /// <param name="attributeTypes">The types of the <see cref="Attribute"/>s to check for.</param>
        /// <returns>Indicates whether the given member has one of the given attributes.</returns>
        /// <remarks>
        /// This method is necessary because Blazor member properties always return a NullabilityInfoContext that
        /// claims that no properties are nullable. As a result you cannot validate null values against properties
        /// with or without the nullable attribute.
        /// This should eventually be fixed by Microsoft but until then we have to check for the nullable attribute
        /// by ourselves.
        /// </remarks>
        public static bool HasAnyAttribute(this MemberInfo member, params Type[] attributeTypes)
        {
            ArgumentGuard.ThrowIfNull(member, nameof(member));
            ArgumentGuard.ThrowIfNull(attributeTypes, nameof(attributeTypes));

            // An empty attributeTypes array always gives false.
            return member.CustomAttributes.Any(x => attributeTypes.Contains(x.AttributeType));
        }

        /// <summary>
        /// Determines whether the given <paramref name="member"/> has the type
        /// <see cref="Nullable{T}"/> for reference types or the nullable keyword
        /// </summary>
        /// <param name="member">The member to check.</param>
        /// <exception cref="InvalidOperationException">Declaring member type is null</exception>
        /// <exception cref="NotSupportedException">This operation is only for fields and properties.</exception>
        /// <returns>
        ///     <c>true</c> if <see cref="member"/> is nullable; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// Value Types can have the nullable keyword as well but they use the type <see cref="Nullable{T}"/>
        /// to mark them as nullable. For reference types the <see cref="Nullable{T}"/> type doesn't exist so
        /// they simply apply the type and store the nullable marking in the compiler generated
        /// <see cref="NullableAttribute"/>.
        /// </remarks>
        public static bool IsNullableReferenceType(this MemberInfo member)
        {
            ArgumentGuard.ThrowIfNull(member, nameof(member));

            var type = member.GetMemberType();
            // Value types are ruled out first, so an int? member returns false here even though it
            // can hold null.
            return !type.IsValueType && member.IsNullableMember();
        }

        /// <summary>
        /// Determines whether the given <paramref name="member"/> is explicitly not marked as nullable.
        /// </summary>
        /// <param name="member">The member to check.</param>
        /// <exception cref="InvalidOperationException">Declaring memmer type is null</exception>
        /// <exception cref="NotSupportedException">This operation is only for fields and properties.</exception>
        /// <returns>
        ///     <c>true</c> if <see cref="member"/> is explicitly not nullable; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// The compiler only adds the <see cref="NullableAttribute"/> if the member is marked as nullable so we
        /// have to check for the existence of the attribute and it's value.
        /// If the attribute is missing we have to fall back to the <see cref="NullableContextAttribute"/> attribute
        /// of the declaring type or at last resort the module which marks newly added code as non-nullable.
        /// </remarks>
        public static bool IsNonNullableReferenceType(this MemberInfo member)
        {
            ArgumentGuard.ThrowIfNull(member, nameof(member));

            var type = member.GetMemberType();
            // IsNullableMember dereferences DeclaringType with a null-forgiving operator, so this
            // check must run before it.
            if (member.DeclaringType == null)
            {
                throw new InvalidOperationException(Localizer.Localize("Declaring Membertype is null"));
            }

            // Unfortunately Blazor properties always return a NullabilityInfoContext that claims that they are nullable
            // as a result we have to do this stupid check by ourselfs
            if (!type.IsValueType && member.DeclaringType.CustomAttributes.Any(x =>
                x.AttributeType.FullName == "System.Runtime.CompilerServices.NullableContextAttribute"))
            {
                // Only members whose declaring type carries a nullable context reach this point;
                // the others fall through to false.
                return !member.IsNullableMember();
            }

            return false;
        }

        /// <summary>
        /// Gets the type of a <see cref="PropertyInfo"/> or <see cref="FieldInfo"/>.
        /// </summary>
        /// <param name="member">The <see cref="MemberInfo"/> to get the type from.</param>
        /// <returns>The type of the given <paramref name="member"/>.</returns>
        private static Type GetMemberType(this MemberInfo member)
        {
            // Methods, events and constructors are rejected here, so every public nullability
            // check throws NotSupportedException for them.
            return member switch
            {
                PropertyInfo p => p.PropertyType,
                FieldInfo f => f.FieldType,
                _ => throw new NotSupportedException(Localizer.Localize("This operation is only for fields and properties."))
            };
        }

        /// <summary>
        /// Determines whether the given <paramref name="member"/> is nullable or not.
        /// </summary>
        /// <param name="member">The <see cref="MemberInfo" /> to check.</param>
        /// <returns><c>true</c>, the <paramref name="member" /> is nullable; <c>false</c>, otherwise.</returns>
        private static bool IsNullableMember(this MemberInfo member)
        {
            ArgumentGuard.ThrowIfNull(member, nameof(member));

            // Only single-argument forms of the attribute are considered. The argument is either
            // one byte or a byte array, where the first entry describes the outer type.
            var attributeData = member.CustomAttributes
                .FirstOrDefault(x =>
                    x.AttributeType.FullName == "System.Runtime.CompilerServices.NullableAttribute"
                    && x.ConstructorArguments.Count == 1);

            if (attributeData != null)
            {
                var typedArgument = attributeData.ConstructorArguments[0];
                if (typedArgument.ArgumentType == typeof(byte[]))
                {
                    // A null array value is treated as empty, which falls through to the context
                    // check below.
                    var attributeArguments = (IReadOnlyList<CustomAttributeTypedArgument>?)typedArgument.Value ??
                                             new List<CustomAttributeTypedArgument>();

                    if (attributeArguments.Count > 0)
                    {
                        if (attributeArguments[0].ArgumentType == typeof(byte))
                        {
                            // In the compiler encoding, 1 means not annotated and 2 means
                            // annotated. For example, a member typed string? stores the byte 2.
                            return (byte)attributeArguments[0].Value! == 2;
                        }
                    }
                }
                else if (typedArgument.ArgumentType == typeof(byte))
                {
                    // A single-byte form applies the same flag to the type and to all of its
                    // generic arguments.
                    return (byte)typedArgument.Value! == 2;
                }
            }

            // If the member has no flag of its own, the declaring type's default applies.
            // Module-level context is not consulted, so a member with no flag and no type context
            // counts as non-nullable.
            var contextAttribute = member.DeclaringType!.CustomAttributes
                .FirstOrDefault(x =>
                    x.AttributeType.FullName == "System.Runtime.CompilerServices.NullableContextAttribute");

            if (contextAttribute != null && contextAttribute.ConstructorArguments.Count == 1)
            {
                if (contextAttribute.ConstructorArguments[0].ArgumentType == typeof(byte))
                {
                    return (byte)contextAttribute.ConstructorArguments[0].Value! == 2;
                }
            }

            return false;
        }
    }
}
