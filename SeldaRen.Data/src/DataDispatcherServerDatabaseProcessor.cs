/*
 * Turns a dispatcher message into database rows: each created, modified and deleted item becomes
 * one IDataDispatchEntry with the matching reason, and all rows are saved together at the end. A
 * fresh context is resolved from the service provider for every message and disposed when Process
 * returns. InstanceId is stamped on every row as SenderId.
 */
using Evvovio.BusinessModel;
using Evvovio.Core;
using Evvovio.Data;
using Evvovio.Data.Remote;
using Evvovio.Data.Remote.AspNetCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SeldaRen.Data;

public class DataDispatcherServerDatabaseProcessor : IDataDispatcherServerProcessor
{
  private readonly IServiceProvider serviceProvider;

  public DataDispatcherServerDatabaseProcessor(IServiceProvider serviceProvider)
  {
    this.serviceProvider = ArgumentGuard.ThrowIfNull(serviceProvider);
  }

  /// <summary>
  /// Set through an object initializer when the processor is registered; if left null, every row
  /// gets a null SenderId.
  /// </summary>
  public Guid? InstanceId {
    get;
    set;
  }

  public async Task Process(DataDispatcherMessage dataDispatcherMessage)
  {
    ArgumentGuard.ThrowIfNull(dataDispatcherMessage);

    using var ctx = serviceProvider.GetRequiredService<IEvvovioContext>();
    foreach(var item in dataDispatcherMessage.CreatedItems)
    {
      CreateDispatchEntry(ctx, item, DataDispatcherReason.Create);
    }

    foreach (var item in dataDispatcherMessage.ModifiedItems)
    {
      CreateDispatchEntry(ctx, item, DataDispatcherReason.Modify);
    }

    foreach (var item in dataDispatcherMessage.DeletedItems)
    {
      CreateDispatchEntry(ctx, item, DataDispatcherReason.Deleted);
    }

    await ctx.SaveChangesAsync(false).ConfigureAwait(false);
  }

  /// <summary>
  /// Keyed by interface name with ordinal, case-sensitive matching, so "IAkt" gives Akte but "iakt"
  /// finds nothing. IDmsElement maps to Dokument, while IDokument maps to Schriftstueck.
  /// </summary>
  internal static readonly Dictionary<string, DataDispatcherItemArt> ItemTypeArtMapping = new(StringComparer.Ordinal)
  {
    [nameof(IAkt)] = DataDispatcherItemArt.Akte,
    [nameof(IDmsElement)] = DataDispatcherItemArt.Dokument,
    [nameof(IDokument)] = DataDispatcherItemArt.Schriftstueck,
    [nameof(IPerson)] = DataDispatcherItemArt.Person,
    [nameof(ILeistung)] = DataDispatcherItemArt.Leistung,
    [nameof(ITitel)] = DataDispatcherItemArt.Titel,
    [nameof(ITermin)] = DataDispatcherItemArt.Termin,
    [nameof(IZahlung)] = DataDispatcherItemArt.Zahlung,
    [nameof(IForderung)] = DataDispatcherItemArt.Forderung,
    [nameof(IBetreibung)] = DataDispatcherItemArt.Betreibung,
    [nameof(IOffenerPosten)] = DataDispatcherItemArt.OffenerPosten
  };

  private void CreateDispatchEntry(IEvvovioContext context, DataDispatcherObjectIdentifier identifier, DataDispatcherReason reason)
  {
    // Items whose Id is not an int are skipped and produce no row at all.
    if(identifier.Id is int id)
    {
      var dispatchEntry = context.Create<IDataDispatchEntry>();
      dispatchEntry.ItemId = id;
        dispatchEntry.ItemType = identifier.Type;
      dispatchEntry.Reason = reason;
      dispatchEntry.Timestamp = DateTime.UtcNow;
      dispatchEntry.SenderId = InstanceId;
      if(identifier.ParentId is int parentId)
      {
        dispatchEntry.ParentId = parentId;
      }

      // A type without a mapping still gets a row; only ItemArt stays unset.
      if(ItemTypeArtMapping.TryGetValue(identifier.Type, out var itemArt))
      {
        dispatchEntry.ItemArt = itemArt;
      }
    }
  }
}
