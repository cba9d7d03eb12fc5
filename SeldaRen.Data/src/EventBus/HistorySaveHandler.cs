/*
 * After a save, an IHistory row is written for each created, modified and deleted entity whose
 * interface type appears in the feature map and whose feature is on. All of these rows are then
 * stored with one extra SaveChanges on the same data context. Each row holds the entity id, its
 * item kind, the reason, a UTC time, the user, the serialized and compressed entity, and an Akt id
 * where one can be found. Entities without an int id get no row. Errors while building a row are
 * logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvovio.BusinessModel;
using Evvovio.BusinessModel.Serialization;
using Evvovio.Common;
using Evvovio.Core;
using Evvovio.Core.Logging;
using Evvovio.Data;
using Evvovio.Data.EventBus;
using Evvovio.Data.Extensions;
using Evvovio.Data.TypeMapping;
using Evvovio.Legacy.Compression;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace SeldaRen.Data.EventBus
{
    public class HistorySaveHandler : EvvovioEventBusHandler<AfterSaveEvent>
    {
        private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        /// <summary>
        /// Maps entity interface names to the feature that turns history on for that type. Types
        /// not listed here never get history.
        /// </summary>
        private static readonly Dictionary<string, string> FeatureNameMapping = new Dictionary<string, string>
        {
            {nameof(IAkt), "HistorieAkt"},
            {nameof(ILeistung), "HistorieLeistung"},
            {nameof(IPerson), "HistoriePerson"},
            {nameof(IOffenerPosten), "HistorieOffPosten"},
            {nameof(ITermin), "HistorieTermin"},
            {nameof(IBetreibung), "HistorieBetreibung"},
            {nameof(IDokument), "HistorieDokument"}
        };

        /// <summary>
        /// A map value equal to this name records history without consulting FeatureCheck.
        /// </summary>
        private const string AlwaysWithoutFeatureCheck = nameof(AlwaysWithoutFeatureCheck);
        private readonly ITypeMapping typeMapping;
        private readonly ILegacySerializer legacySerializer;

        public HistorySaveHandler(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            typeMapping = serviceProvider.GetRequiredService<ITypeMapping>();
            legacySerializer = serviceProvider.GetRequiredService<ILegacySerializer>();
        }

        public override void Process(AfterSaveEvent busEvent, string sachbearbeiter)
        {
            using var logScope = Log.LogScope(nameof(Process));
            if (busEvent == null)
            { return; }

            // ToHashSet drops repeated references, so an entity listed twice gets only one row per
            // reason.
            var createdEntities = busEvent.CreatedObjects.Where(IsRelevantForHistory).ToHashSet();
            var deletedEntities = busEvent.DeletedObjects.Where(IsRelevantForHistory).ToHashSet();
            var updatedEntities = busEvent.LogicalModifiedObjects.Where(IsRelevantForHistory).ToHashSet();

            // The extra SaveChanges is issued only when at least one relevant entity exists. Saves
            // without history-relevant changes therefore cost no second round trip.
            if (createdEntities.Any() || updatedEntities.Any() || deletedEntities.Any())
            {
                foreach (var createdEntity in createdEntities)
                {
                    SaveHistory(createdEntity, DataDispatcherReason.ItemCreated, busEvent.DataContext, sachbearbeiter);
                }

                foreach (var updatedEntity in updatedEntities)
                {
                    SaveHistory(updatedEntity, DataDispatcherReason.ItemModified, busEvent.DataContext, sachbearbeiter);
                }

                foreach (var deletedEntity in deletedEntities)
                {
                    SaveHistory(deletedEntity, DataDispatcherReason.ItemDeleted, busEvent.DataContext, sachbearbeiter);
                }

                // The history rows are created in the context after its own save has finished, so
                // they need this separate SaveChanges to be stored.
                busEvent.DataContext.SaveChanges();
            }
        }

        private bool IsRelevantForHistory(object entity)
        {
            using var logScope = Log.LogScope(nameof(IsRelevantForHistory));
            var entityType = entity?.GetType();
            if (entityType != null)
            {
                // Matching uses the mapped interface type's name, so a concrete entity class still
                // finds its entry, for example under "ILeistung".
                var entityName = typeMapping.GetInterfaceType(entityType).Name;
                if (FeatureNameMapping.TryGetValue(entityName, out var featureName))
                {
                    return featureName == AlwaysWithoutFeatureCheck || FeatureCheck.HasFeature(featureName);
                }
            }

            return false;
        }

        private void SaveHistory(object entity, DataDispatcherReason reason, IDataContext dataContext, string? userId)
        {
            using var logScope = Log.LogScope(nameof(SaveHistory));

            try
            {
                var objId = IdAccess.GetId(entity);
                // Only int ids can be stored in ItemId. Entities with any other id type are
                // skipped without a row or a warning.
                if (objId is int intId)
                {
                    var entityType = typeMapping.GetInterfaceType(entity.GetType());
                    var relTableName = entityType.Name;

                    // The item kind is looked up by interface name. A name missing from that
                    // mapping throws, and the catch below logs and rethrows it, which fails the
                    // whole handler.
                    var itemArt = DataDispatcherServerDatabaseProcessor.ItemTypeArtMapping[relTableName];

                    var history = dataContext.Create<IHistory>();
                    history.ItemId = intId;
                    history.ItemArt = itemArt;
                    history.Reason = reason;
                    history.Timestamp = DateTime.UtcNow;
                    history.Sachbearbeiter = userId;
                    history.ItemRef = GetEntityAsByteArray(entity, entityType);

                    // The Akt id comes from the parent id when the entity has one. An IAkt without
                    // a parent uses its own id, so its history can also be found by AktId.
                    if (entity.GetParentId() is int parentId)
                    {
                        history.AktId = parentId;
                    }
                    else if (entity is IAkt akt)
                    {
                        history.AktId = akt.Id;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, $"Error saving history data for {entity}.");
                throw;
            }
        }

        private byte[]? GetEntityAsByteArray(object entity, Type entityInterfaceType)
        {
            using var logScope = Log.LogScope(nameof(GetEntityAsByteArray));
            var rawValue = legacySerializer.Serialize(entity, entityInterfaceType);
            // An empty serialization is stored as null instead of a compressed empty string.
            return string.IsNullOrEmpty(rawValue)
                ? null
                : XCeedCompression.Encode(rawValue);
        }
    }
}
