using System.Linq;
using Evvovio.Core;
using Evvovio.Metadata.Attributes;

namespace Evvovio.Metadata.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="MemberMetadata"/>.
    /// </summary>
    public static class MemberMetadataExtensions
    {
        /// <summary>
        /// Gets the minimum text length of a <see cref="MemberMetadata"/>.
        /// </summary>
        /// <param name="memberMetadata">The <see cref="MemberMetadata"/> to get the value for.</param>
        /// <returns>The minimum text length of a <see cref="MemberMetadata"/>.</returns>
        public static int? MinimumLength(this MemberMetadata memberMetadata)
        {
            ArgumentGuard.ThrowIfNull(memberMetadata, nameof(memberMetadata));

            // Only error-level attributes with a positive minimum count; if there are several, the
            // first in attribute order wins.
            var stringLengthAttribute = memberMetadata.Attributes.OfType<StringLengthAttribute>().FirstOrDefault(x => x.ValidationLevel == ValidationLevel.Error && x.MinimumLength > 0);
            return stringLengthAttribute?.MinimumLength;
        }

        /// <summary>
        /// Gets the maximum text length of a <see cref="MemberMetadata"/>.
        /// </summary>
        /// <param name="memberMetadata">The <see cref="MemberMetadata"/> to get the value for.</param>
        /// <returns>The maximum text length of a <see cref="MemberMetadata"/>.</returns>
        public static int? MaximumLength(this MemberMetadata memberMetadata)
        {
            ArgumentGuard.ThrowIfNull(memberMetadata, nameof(memberMetadata));

            // A maximum of zero or below counts as no limit, so null is returned.
            var stringLengthAttribute = memberMetadata.Attributes.OfType<StringLengthAttribute>().FirstOrDefault(x => x.ValidationLevel == ValidationLevel.Error && x.MaximumLength > 0);
            return stringLengthAttribute?.MaximumLength;
        }

        /// <summary>
        /// Gets a value indicating whether a metadata member is a many-to-many collection.
        /// </summary>
        /// <param name="memberMetadata">The <see cref="MemberMetadata"/> to get the value for.</param>
        /// <returns><c>True</c> if a member is a many-to-many collection, <c>false</c> otherwise.</returns>
        public static bool IsManyToManyCollection(this MemberMetadata memberMetadata)
        {
            ArgumentGuard.ThrowIfNull(memberMetadata, nameof(memberMetadata));

            // Only collections qualify; the attribute on a single reference yields false.
            return memberMetadata.IsCollection && memberMetadata.Attributes.OfType<ManyToManyAttribute>().Any();
        }
    }
}
