/*
 * Narrows a queryable of IAktInhalt items to those whose Akt.AKurz does not begin with "Vorlage",
 * and the result stays composable as a query.
 */
using System.Linq.Expressions;

namespace Evvovio.BusinessModel.Extensions
{
    public static class AktInhaltExtensions
    {
        public static IQueryable<T> ExcludeVorlagen<T>(this IQueryable<T> query)
            where T : IAktInhalt
        {
            // ReSharper disable once StringLiteralTypo
            return query.Where(x => !x.Akt.AKurz.StartsWith("Vorlage"));
        }
    }
}
