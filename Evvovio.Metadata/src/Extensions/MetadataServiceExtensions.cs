using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Localization;

namespace Evvovio.Metadata.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="IMetadataService"/>.
    /// </summary>
    public static class MetadataServiceExtensions
    {
        /// <summary>
        /// <see cref="ILocalizationService"/> instance to use.
        /// </summary>
        private static readonly ILocalizationService Localizer = Metadata.Localizer.Instance;

        /// <summary>
        /// Uses an expression for a property of a type to get the underlying <see cref="MemberMetadata"/>.
        /// </summary>
        /// <typeparam name="T">The <see cref="System.Type"/> containing the property.</typeparam>
        /// <param name="metadataService"><see cref="IMetadataService"/> to use.</param>
        /// <param name="callSpecification">Expression: x => x.Member.</param>
        /// <returns>The <see cref="MemberMetadata"/> for the expression.</returns>
        public static MemberMetadata GetMetadata<T>(this IMetadataService metadataService, Expression<Func<T, object>> callSpecification)
        {
            ArgumentGuard.ThrowIfNull(metadataService, nameof(metadataService));

            // Throws an invalid cast when the body is neither a member access nor a conversion
            // wrapping one, such as a method call.
            var member = GetMember(callSpecification);
            var metadata = metadataService.GetMetadata(member);

            // GetMetadata returns null when the member is not in its declaring type's table; this
            // turns that into an exception.
            if (metadata == null)
            {
                throw new InvalidOperationException(Localizer.Localize("Metadata was null."));
            }

            return metadata;
        }

        /// <summary>
        /// Gets all <see cref="MetadataBase"/>.
        /// </summary>
        /// <param name="metadataService"><see cref="IMetadataService"/> to use.</param>
        /// <returns>All <see cref="MetadataBase"/>.</returns>
        public static IEnumerable<MetadataBase> GetAllMetadata(this IMetadataService metadataService)
        {
            ArgumentGuard.ThrowIfNull(metadataService, nameof(metadataService));

            // Enumeration is lazy and walks the live cache, so adding types while iterating may
            // throw.
            foreach (var typeMetadata in metadataService.TypeMetadata)
            {
                yield return typeMetadata;

                foreach (var memberMetadata in typeMetadata.Members)
                {
                    yield return memberMetadata;
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="MemberMetadata"/> for an enum value.
        /// </summary>
        /// <param name="metadataService"><see cref="IMetadataService"/> to use.</param>
        /// <param name="value">The enum field value.</param>
        /// <returns>The <see cref="MemberMetadata"/> for the provided enum field, or <c>null</c> if the <see cref="Enum"/> type was not found.</returns>
        public static MemberMetadata? GetEnumMetadata(this IMetadataService metadataService, Enum value)
        {
            ArgumentGuard.ThrowIfNull(value, nameof(value));
            ArgumentGuard.ThrowIfNull(metadataService, nameof(metadataService));

            // An enum without the type attribute has no members, so the result is null.
            var typeMetadata = metadataService.GetMetadata(value.GetType());
            // Values are matched by Equals on the boxed enum, so a value with no named field gives
            // null.
            return typeMetadata?.Members?.FirstOrDefault(x => Equals(x.ConstantValue, value));
        }

        /// <summary>
        /// Gets a <see cref="MemberInfo"/> from an expression with call specification.
        /// </summary>
        /// <typeparam name="TType">Type of the expression.</typeparam>
        /// <param name="callSpecification">The call specification to get the member for.</param>
        /// <returns>A <see cref="MemberInfo"/>.</returns>
        private static MemberInfo GetMember<TType>(Expression<Func<TType, object>> callSpecification)
        {
            ArgumentGuard.ThrowIfNull(callSpecification, nameof(callSpecification));

            if (callSpecification.Body is MemberExpression memberExpression)
            {
                return memberExpression.Member;
            }

            // Value-type members are boxed to object through a Convert node, which is unwrapped
            // here.
            return ((MemberExpression)((UnaryExpression)callSpecification.Body).Operand).Member;
        }
    }
}
