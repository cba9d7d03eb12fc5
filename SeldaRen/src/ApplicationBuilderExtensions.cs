using Evvovio.BusinessModel.Serialization;
using Evvovio.Core.Logging;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace SeldaRen
{
    internal static class ApplicationBuilderExtensions
    {
        /// <summary>
        /// Resolves the legacy serializer and registers the Evvovio types with it; throws if no
        /// ILegacySerializer is registered.
        /// </summary>
        public static void UseLegacySerializer(this IApplicationBuilder builder)
        {
            builder.ApplicationServices.GetRequiredService<ILegacySerializer>().MapEvvovioTypes();
        }
    }
}
