/*
 * Registers the data-access stack, serializers and validators in a service collection, and applies
 * configuration to metadata once the provider is built. AddDataContexts must run before
 * AddSerializer, because both resolve their objects from the single ContextBuilder, whose
 * DataContexts supplies the factories, the type mapping and the serializer. Every registration
 * uses TryAdd, so a service already registered for the same type is kept and the later call is
 * ignored. UseMetadataSettings works on a built provider and changes the shared metadata service,
 * so it belongs after service setup.
 */
using Evvovio.BusinessModel.Serialization;
using Evvovio.BusinessModel.Validators;
using Evvovio.Core;
using Evvovio.Data;
using Evvovio.Metadata.Extensions;
using Evvovio.Validation;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Evvovio.Data.TypeMapping;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Evvovio.Legacy.Extensions;
using Evvovio.Legacy.Settings;
using Evvovio.License;
using Evvovio.Metadata;
using Evvovio.Security;
using System.Diagnostics.CodeAnalysis;

namespace Evvovio.BusinessModel.Extensions
{
    public static class DependencyInjectionExtensionMethods
    {
        public static void AddDataContexts<TBuilder>(this IServiceCollection serviceCollection)
            where TBuilder : ContextBuilder
        {
            ArgumentGuard.ThrowIfNull(serviceCollection, nameof(serviceCollection));

            // There is one ContextBuilder per provider, and every factory and type-mapping
            // registration below is read from its DataContexts.
            serviceCollection.TryAddSingleton<ContextBuilder, TBuilder>();
            serviceCollection.TryAddSingleton<IDataContextFactory<IEvvovioContext>>(x => x.GetRequiredService<ContextBuilder>().DataContexts.EvvovioContextFactory);
            serviceCollection.TryAddSingleton<IDataContextFactory<IDatenContext>>(x => x.GetRequiredService<ContextBuilder>().DataContexts.DatenContextFactory);
            serviceCollection.TryAddSingleton<IDataContextFactory<ITabellenContext>>(x => x.GetRequiredService<ContextBuilder>().DataContexts.TabellenContextFactory);
            serviceCollection.TryAddSingleton<IDataContextFactory<IMailContext>>(x => x.GetRequiredService<ContextBuilder>().DataContexts.MailContextFactory);
            // The non-generic factory is read from the same EvvovioContextFactory property as
            // IDataContextFactory<IEvvovioContext>.
            serviceCollection.TryAddSingleton<IDataContextFactory>(x => x.GetRequiredService<ContextBuilder>().DataContexts.EvvovioContextFactory);

            // Contexts are transient, so each resolution calls CreateContext again and each
            // consumer gets its own context. Each one is registered under the return type of its
            // factory's CreateContext.
            serviceCollection.TryAddTransient(x => x.GetRequiredService<IDataContextFactory<IEvvovioContext>>().CreateContext());
            serviceCollection.TryAddTransient(x => x.GetRequiredService<IDataContextFactory<IDatenContext>>().CreateContext());
            serviceCollection.TryAddTransient(x => x.GetRequiredService<IDataContextFactory<ITabellenContext>>().CreateContext());
            serviceCollection.TryAddTransient(x => x.GetRequiredService<IDataContextFactory<IMailContext>>().CreateContext());
            // A request for the plain IDataContext gets a new Evvovio context.
            serviceCollection.TryAddTransient<IDataContext>(x => x.GetRequiredService<IDataContextFactory<IEvvovioContext>>().CreateContext());

            serviceCollection.TryAddSingleton<ITypeMapping>(x => x.GetRequiredService<ContextBuilder>().DataContexts.EvvovioTypeMapping);
        }

        public static void AddSerializer<TSerializer>(this IServiceCollection serviceCollection)
            where TSerializer : class
        {
            // This resolves through ContextBuilder, so AddDataContexts must be registered as well.
            // The cast throws InvalidCastException on first resolution if the builder's serializer
            // is not a TSerializer.
            serviceCollection.TryAddSingleton(x => (TSerializer) x.GetRequiredService<ContextBuilder>().DataContexts.Serializer);
        }

        public static void AddValidatorService(this IServiceCollection serviceCollection)
        {
            serviceCollection.TryAddSingleton<IValidatorService>(sp =>
            {
                // This needs IMetadataService in the container. Default validators are registered
                // before the Evvovio ones, and the service is built once, on first request.
                var validatorService = new ValidatorService(sp.GetRequiredService<IMetadataService>());
                validatorService.RegisterDefaultValidators(sp);
                validatorService.RegisterEvvovioValidators();
                return validatorService;
            });
        }

        public static void AddLegacySerializer(this IServiceCollection serviceCollection)
        {
            serviceCollection.TryAddSingleton<ILegacySerializer, LegacySerializer>();
        }

        public static void UseMetadataSettings(this IServiceProvider serviceProvider)
        {
            // Reads the TMEinstellungen node from the MachineUser configuration; if it is absent,
            // nothing changes.
            var config = serviceProvider.GetRequiredService<IEvvovioConfig>();
            var tmNode = config.GetElement(ConfigType.MachineUser, "/Konfiguration/Terminmanager/TMEinstellungen");

            if (tmNode != null)
            {
                var metadataService = serviceProvider.GetRequiredService<IMetadataService>();
                var hint1 = tmNode.GetAttributeValue<string>("Art1");
                var hint2 = tmNode.GetAttributeValue<string>("Art2");

                // Art1 and Art2 replace the labels of TerminArt.Frei1 and Frei2 with fixed text,
                // and an empty or missing attribute keeps the existing label. The change is made
                // on the metadata objects returned by the shared service, so every later reader
                // sees it.
                if (!String.IsNullOrEmpty(hint1))
                {
                    metadataService.GetEnumMetadata(TerminArt.Frei1).Label = new ConstLocalizableString(hint1);
                }

                if (!String.IsNullOrEmpty(hint2))
                {
                    metadataService.GetEnumMetadata(TerminArt.Frei2).Label = new ConstLocalizableString(hint2);
                }
            }
        }
    }
}
