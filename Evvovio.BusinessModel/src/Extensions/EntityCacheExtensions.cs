/*
 * Looks up cached Kürzel and Sachbearbeiter entities in an IEntityCache by case-insensitive string
 * match. All three methods reject a null cache and a null or empty key, then scan the cached
 * entities in order. When there are duplicates, the first match in cache order wins.
 */
using Evvovio.Core;
using Evvovio.Data;
using System.Diagnostics.CodeAnalysis;

namespace Evvovio.BusinessModel.Extensions
{
    public static class EntityCacheExtensions
    {
        public static IList<IKürzel> GetKürzel(this IEntityCache entityCache, string art)
        {
            ArgumentGuard.ThrowIfNull(entityCache, nameof(entityCache));
            ArgumentGuard.ThrowIfNullOrEmpty(art, nameof(art));

            // Returns a new list, which is empty when no Art matches; "x" and "X" compare equal.
            return entityCache.GetCachedEntities<IKürzel>()
                .Where(x => String.Equals(x.Art, art, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        public static ISachbearbeiter GetSachbearbeiter(this IEntityCache entityCache, string kürzel)
        {
            ArgumentGuard.ThrowIfNull(entityCache, nameof(entityCache));
            ArgumentGuard.ThrowIfNullOrEmpty(kürzel, nameof(kürzel));

            // First throws InvalidOperationException when no Sachbearbeiter has this Kürzel; use
            // TryGetSachbearbeiter when absence is expected.
            return entityCache.GetCachedEntities<ISachbearbeiter>().First(x => String.Equals(x.Kürzel, kürzel, StringComparison.OrdinalIgnoreCase));
        }

        public static bool TryGetSachbearbeiter(this IEntityCache entityCache, string kürzel, [NotNullWhen(true)] out ISachbearbeiter? sachbearbeiter)
        {
            ArgumentGuard.ThrowIfNull(entityCache, nameof(entityCache));
            ArgumentGuard.ThrowIfNullOrEmpty(kürzel, nameof(kürzel));

            sachbearbeiter = entityCache.GetCachedEntities<ISachbearbeiter>().FirstOrDefault(x => String.Equals(x.Kürzel, kürzel, StringComparison.OrdinalIgnoreCase));
            return sachbearbeiter != null;
        }
    }
}
