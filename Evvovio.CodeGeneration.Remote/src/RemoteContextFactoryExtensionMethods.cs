/*
 * Copies a model description into a remote context factory's own model description in three
 * passes: registering types, then registering back references that property descriptors name
 * explicitly, then inferring back references from the collection properties of data interfaces.
 * The passes that use descriptors only take those belonging to the factory's context type, which
 * is found from the `IDataContextFactory<>` interface the factory implements. Each descriptor name
 * is resolved to a runtime type through the factory's type mapping before it is registered.
 */
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Evvovio.Data;
using Evvovio.Data.Remote;
using System;
using System.Linq;
using System.Reflection;
using static Evvovio.Core.ArgumentGuard;

namespace Evvovio.CodeGeneration.Remote
{
    public static class RemoteContextFactoryExtensionMethods
    {
        private static readonly ILocalizationService Localizer = CodeGeneration.Remote.Localizer.Instance;

        private static readonly Serilog.ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        /// <summary>
        /// Both arguments must be non-null. Types are registered before either back-reference pass
        /// runs.
        /// </summary>
        public static void ApplyModelDescription(this RemoteContextFactory remoteContextFactory, ModelDescription modelDescription)
        {
            remoteContextFactory.ThrowIfNull(nameof(remoteContextFactory));
            modelDescription.ThrowIfNull(nameof(modelDescription));

            remoteContextFactory.RegisterTypes(modelDescription);

            remoteContextFactory.RegisterExplicitBackReferences(modelDescription);

            remoteContextFactory.RegisterImplicitBackReferences(modelDescription);
        }

        private static void RegisterExplicitBackReferences(this RemoteContextFactory remoteContextFactory, ModelDescription modelDescription)
        {
            // This is null when the factory implements no `IDataContextFactory<>`.
            var customContextType = GetCustomContextType(remoteContextFactory);

            foreach (var typeDescriptor in modelDescription.TypeDescriptors.OfContext(customContextType))
            {
                var type = remoteContextFactory.TypeMapping.GetTypeByName(typeDescriptor.Name);
                foreach (var propertyDescriptor in typeDescriptor.PropertyDescriptors.Where
                    (x => x.BackReference != null))
                {
                    remoteContextFactory.ModelDescription.RegisterCollectionBackReference(type,
                        propertyDescriptor.Property, propertyDescriptor.BackReference);
                }
            }
        }

        private static void RegisterImplicitBackReferences(this RemoteContextFactory remoteContextFactory, ModelDescription modelDescription)
        {
            var customContextType = GetCustomContextType(remoteContextFactory);

            foreach (var typeDescriptor in modelDescription.TypeDescriptors.OfContext(customContextType))
            {
                foreach (var dataInterface in typeDescriptor.DataInterfaces)
                {
                    var type = remoteContextFactory.TypeMapping.GetTypeByName(typeDescriptor.Name);
                    // Only properties whose declared type is a generic enumerable are treated as
                    // collections that may need a back reference.
                    foreach (var property in dataInterface.GetProperties().Where(x => x.PropertyType.IsGenericEnumerable()))
                    {
                        // An explicit back reference for this property takes precedence, so no
                        // inference or ambiguity check is done for it.
                        if (typeDescriptor.PropertyDescriptors.Any(x => x.Property == property && x.BackReference != null))
                        {
                            continue;
                        }

                        // Candidates are properties on the first generic argument of the
                        // collection type whose type equals the data interface exactly. For
                        // example, `IEnumerable<IOrderLine> Lines` on `IOrder` matches an `IOrder
                        // Order` property on `IOrderLine`. A property typed as a derived or base
                        // interface is not a match.
                        var backReferences = property.PropertyType.GetGenericArguments()[0].GetProperties().Where
                            (x => x.PropertyType == dataInterface).ToList();

                        // Zero candidates only logs a warning and moves on. One candidate is
                        // registered. Two or more throw, which stops the whole apply;
                        // registrations already made are kept.
                        switch (backReferences.Count)
                        {
                            case 0:
                                Log.Warning($"There is no back reference for {property.PropertyType}.{property.Name}. Lazy loading of " +
                                    "this property won't work.");
                                break;

                            case 1:
                                remoteContextFactory.ModelDescription.RegisterCollectionBackReference(type, property, backReferences[0]);
                                break;

                            default:
                                throw new InvalidOperationException(Localizer.Localize("There are " +
                                    "multiple possible back references for {0}.{1}. Specify the back reference " +
                                    "with the ModelDescriptionBuilder.", property.PropertyType, property.Name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registration runs in this order: complex interfaces, complex descriptors, entity
        /// interfaces, entity descriptors. Interfaces are registered as they are, while descriptors
        /// are first looked up by name in the type mapping.
        /// </summary>
        private static void RegisterTypes(this RemoteContextFactory remoteContextFactory, ModelDescription modelDescription)
        {
            var customContextType = GetCustomContextType(remoteContextFactory);

            foreach (var type in modelDescription.ComplexTypeInterfaces)
            {
                remoteContextFactory.ModelDescription.RegisterType(type, ModelTypeKind.Complex);
            }

            foreach (var typeDescriptor in modelDescription.ComplexTypeDescriptors.OfContext(customContextType))
            {
                var type = remoteContextFactory.TypeMapping.GetTypeByName(typeDescriptor.Name);
                remoteContextFactory.ModelDescription.RegisterType(type, ModelTypeKind.Complex);
            }

            foreach (var type in modelDescription.EntityInterfaces)
            {
                remoteContextFactory.ModelDescription.RegisterType(type, ModelTypeKind.Entity);
            }

            foreach (var typeDescriptor in modelDescription.EntityDescriptors.OfContext(customContextType))
            {
                var type = remoteContextFactory.TypeMapping.GetTypeByName(typeDescriptor.Name);
                remoteContextFactory.ModelDescription.RegisterType(type, ModelTypeKind.Entity);
            }
        }

        /// <summary>
        /// Returns `T` from the first `IDataContextFactory&lt;T&gt;` the factory's runtime type
        /// implements, or null if it implements none.
        /// </summary>
        private static Type GetCustomContextType(RemoteContextFactory remoteContextFactory)
        {
            return remoteContextFactory.GetType().GetInterfaces()
                .FirstOrDefault(x => x.IsGenericType
                    && x.GetGenericTypeDefinition() == typeof(IDataContextFactory<>))?.GetGenericArguments()[0];
        }
    }
}
