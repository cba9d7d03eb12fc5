/*
 * Before a save, this gives each newly created ILeistung the next number in its AktId's sequence.
 * It also renumbers modified services that moved to another AktId. The handler runs only when the
 * AktLeistungId feature is enabled. Stored maxima are read through a context created just for this
 * call and are combined with numbers already handed out earlier in the same batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvovio.BusinessModel;
using Evvovio.Common;
using Evvovio.Common.Features;
using Evvovio.Core.EventBus;
using Evvovio.Data;
using Evvovio.Data.EventBus;
using Microsoft.Extensions.DependencyInjection;

namespace SeldaRen.Data.EventBus
{
    public class AktLeistungIdSaveHandler : EvvovioEventBusHandler<BeforeSaveEvent>
    {
        private readonly IDataContextFactory<IEvvovioContext> contextFactory;

        public AktLeistungIdSaveHandler(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            contextFactory = serviceProvider.GetRequiredService<IDataContextFactory<IEvvovioContext>>();
        }

        public override bool CanProcess(IBusEvent busEvent)
        {
            // Besides the base event check, the feature flag must be on; with it off,
            // AktLeistungID is never touched here.
            return base.CanProcess(busEvent) && FeatureCheck.UseAktLeistungId();
        }

        public override void Process(BeforeSaveEvent busEvent, string sachbearbeiter)
        {
            // A cancelled save is left alone, so no numbers are used up for it.
            if (busEvent == null || busEvent.Cancel)
            {
                return;
            }

            // A separate context reads committed data, so unsaved services in this batch are not
            // counted. New services numbered earlier in this save are therefore taken into account
            // separately.
            using var context = contextFactory.CreateContext();
            var assigned = new List<ILeistung>();
            foreach (var leistung in busEvent.CreatedObjects.OfType<ILeistung>())
            {
                var nextID = context.LeistungenInklusiveVorlagen
                    .Where(x => x.AktId == leistung.AktId)
                    .Max(x => x.AktLeistungID) ?? 0;
                // Example: the stored maximum for AktId 7 is 4, so the first new service gets 5.
                // For the second new service the stored maximum is still 4, but the assigned
                // maximum is 5, so it gets 6. Without this line both would get 5.
                nextID = Math.Max(nextID, assigned.Where(x => x.AktId == leistung.AktId).Max(x => x.AktLeistungID) ?? 0);
                leistung.AktLeistungID = ++nextID;
                assigned.Add(leistung);
            }

            foreach (var leistung in busEvent.LogicalModifiedObjects.OfType<ILeistung>())
            {
                // The AktId before the change is read from the tracker of the saving context.
                // Services whose AktId is unchanged keep their number.
                var aktIdOriginal = (int)busEvent.DataContext.ChangeTracker.Entity(leistung).EntityOriginalValue("AktId");
                if (aktIdOriginal != leistung.AktId)
                {
                    var nextID = context.LeistungenInklusiveVorlagen
                        .Where(x => x.AktId == leistung.AktId)
                        .Max(x => x.AktLeistungID) ?? 0;

                    // A moved service gets the stored maximum of its new AktId plus one. For
                    // example, a stored maximum of 9 gives 10, and an AktId with no services yet
                    // gives 1.
                    leistung.AktLeistungID = ++nextID;
                }
            }
        }
    }
}
