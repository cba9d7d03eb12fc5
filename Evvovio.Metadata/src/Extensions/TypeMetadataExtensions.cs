using System.Linq;
using Evvovio.Core;

namespace Evvovio.Metadata.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="TypeMetadata"/>.
    /// </summary>
    public static class TypeMetadataExtensions
    {
        /// <summary>
        /// Gets a member by its path.
        /// </summary>
        /// <param name="type">The <see cref="TypeMetadata"/> to get the path from.</param>
        /// <param name="path">The path of the member.</param>
        /// <returns>The <see cref="MemberMetadata"/> at the provided path.</returns>
        public static MemberMetadata? GetMemberByPath(this TypeMetadata type, string path)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));
            ArgumentGuard.ThrowIfNullOrEmpty(path, nameof(path));

            // Example: "Customer.Address.City" takes Customer and Address as steps and looks up
            // City last.
            var parts = path.Split('.');

            var currentType = type;
            for (var i = 0; i < parts.Length - 1; i++)
            {
                // A step fails when the member is missing or its type has no metadata, such as an
                // unresolved or non-attributed type.
                currentType = currentType.Members.FirstOrDefault(x => x.Name == parts[i])?.MemberTypeMetadata;
                if (currentType == null)
                {
                    return null;
                }
            }

            // Only the last segment is searched in the final type; a one-segment path searches the
            // starting type.
            return currentType?.Members.FirstOrDefault(x => x.Name == parts[^1]);
        }
    }
}
