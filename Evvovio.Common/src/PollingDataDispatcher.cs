/*
 * Polls a data store for dispatch entries newer than the last seen id and raises data-changed
 * events for them. Start records the current highest entry id and registers a recurring task that
 * calls Execute at the polling interval. Execute reads newer entries that were not sent by this
 * instance, advances that id, turns each entry into event args through CreateEventArgs, and hands
 * them to ProcessEventArgsAsync. The recurring task is created lazily, shared by PollingInterval
 * and Start, and removed from the service on Dispose.
 */
namespace Evvovio.Common;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evvovio.BusinessModel;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Logging;
using Evvovio.Core.RecurringTasks;
using Evvovio.Data;
using Evvovio.Data.TypeMapping;
using Serilog;

public class PollingDataDispatcher : DataDispatcherBase, IDisposable
{
	private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

	/// <summary>
	/// Used only when an entry has no ItemType name.
	/// </summary>
	private static readonly Dictionary<DataDispatcherItemArt, Type> ItemArtTypeMapping = new()
	{
		{ DataDispatcherItemArt.Akt, typeof(IAkt) },
		{ DataDispatcherItemArt.Betreibung, typeof(IBetreibung) },
		{ DataDispatcherItemArt.Dokument, typeof(IDokument) },
		{ DataDispatcherItemArt.Forderung, typeof(IForderung) },
		{ DataDispatcherItemArt.Leistung, typeof(ILeistung) },
		{ DataDispatcherItemArt.OffenerPosten, typeof(IOffenerPosten) },
		{ DataDispatcherItemArt.Person, typeof(IPerson) },
		{ DataDispatcherItemArt.Termin, typeof(ITermin) },
		{ DataDispatcherItemArt.Titel, typeof(ITitel) },
		{ DataDispatcherItemArt.Zahlung, typeof(IZahlung) },
	};

	/// <summary>
	/// Any reason without an entry here makes CreateEventArgs return null, so that entry is
	/// skipped.
	/// </summary>
	private static readonly Dictionary<DataDispatcherReason, DataEvent> ReasonEventMapping = new()
	{
		{ DataDispatcherReason.Insert, DataEvent.ItemCreated },
		{ DataDispatcherReason.Update, DataEvent.ItemChanged },
		{ DataDispatcherReason.Delete, DataEvent.ItemDeleted },
	};

	private readonly IDataContextFactory dataContextFactory;
	private readonly ITypeMapping typeMapping;
	private readonly IRecurringTaskService recurringTaskService;

	private RecurringTask? recurringTask;

	/// <summary>
	/// Highest entry id already read; Execute queries only ids above it.
	/// </summary>
	private int lastId;

	/// <summary>
	/// When true, entries that carry an ItemType name are dropped, so only ItemArt entries produce
	/// events.
	/// </summary>
	public bool IgnoreEntriesWithItemType { get; set; } = true;

	public PollingDataDispatcher(IDataContextFactory dataContextFactory, ITypeMapping typeMapping, IRecurringTaskService recurringTaskService)
	{
		this.dataContextFactory = ArgumentGuard.ThrowIfNull(dataContextFactory, nameof(dataContextFactory));
		this.typeMapping = ArgumentGuard.ThrowIfNull(typeMapping, nameof(typeMapping));
		this.recurringTaskService = ArgumentGuard.ThrowIfNull(recurringTaskService, nameof(recurringTaskService));

		// Goes through the setter, so the recurring task already exists before Start.
		PollingInterval = TimeSpan.FromMinutes(5);
	}

	public TimeSpan PollingInterval
	{
		// Reports the time until the next recurrence, or zero when there is no task or recurrence.
		get => recurringTask?.Recurrence?.DurationUntilNextRecurrence() ?? TimeSpan.Zero;
		set
		{
			EnsureReccuringTask(value);

			// Replaces the recurrence only when the reported duration differs from the requested
			// one.
			if ((recurringTask!.Recurrence?.DurationUntilNextRecurrence() ?? TimeSpan.Zero) != value)
			{
				recurringTask.Recurrence = new IntervalRecurrence(value);
			}
		}
	}

	/// <summary>
	/// When null, the sender filter in Execute lets every entry through.
	/// </summary>
	public Guid? InstanceId { get; set; }

	public void Start()
	{
		using var context = dataContextFactory.CreateContext();
		// Entries that existed before Start are never dispatched; an empty table starts from 0.
		lastId = context.Query<IDataDispatchEntry>().OrderByDescending(x => x.Id).FirstOrDefault()?.Id ?? 0;

		EnsureReccuringTask(PollingInterval);
		recurringTaskService.AddTask(recurringTask!);
	}

	/// <summary>
	/// Runs from the recurring task as async void; errors are logged and swallowed so polling
	/// continues.
	/// </summary>
	private async void Execute()
	{
		try
		{
			using var context = dataContextFactory.CreateContext();
			var entries = context
				.Query<IDataDispatchEntry>()
				.OrderBy(x => x.Id)
				.Where(x => x.Id > lastId)
				.Where(x => x.SenderId == null || x.SenderId != InstanceId)
				.ToList();

			// Entries are ordered by id, so the last one is the maximum: reading 7, 8, 9 sets
			// lastId to 9. This happens before events are built, so those entries are not read
			// again even if they yield no event or processing throws.
			if (entries.Any())
			{
				lastId = entries.Last().Id;
			}

			var eventArgsList = entries
				.Select(CreateEventArgs)
				.WhereNotNull()
				.ToList();

			if (eventArgsList.Any())
			{
				await ProcessEventArgsAsync(eventArgsList).ConfigureAwait(false);
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Fehler beim Abfragen von DataDispatchereinträgen.");
		}
	}

	private DataDispatcherEventArgs? CreateEventArgs(IDataDispatchEntry entry)
	{
		// Entries without an item id or with an unmapped reason also yield null.
		if ((IgnoreEntriesWithItemType && !string.IsNullOrEmpty(entry.ItemType))
			|| (entry.ItemId is null || entry.Reason is null || !ReasonEventMapping.TryGetValue(entry.Reason.Value, out DataEvent itemEvent)))
		{
			return null;
		}

		Type? entityType = null;
		// An ItemType name takes precedence over ItemArt when both are set.
		if (!string.IsNullOrEmpty(entry.ItemType))
		{
			entityType = typeMapping.GetTypeByName(entry.ItemType);
		}
		else if (entry.ItemArt is not null)
		{
			ItemArtTypeMapping.TryGetValue(entry.ItemArt.Value, out entityType);
		}

		if (entityType is null)
		{
			return null;
		}

		return new DataDispatcherEventArgs(entry.ItemId, entityType, itemEvent);
	}

	/// <summary>
	/// Overridable hook; the base raises OnDataChanged once per args, in order, and completes
	/// synchronously.
	/// </summary>
	protected virtual Task ProcessEventArgsAsync(IEnumerable<DataDispatcherEventArgs> eventArgsList)
	{
		ArgumentGuard.ThrowIfNull(eventArgsList, nameof(eventArgsList));

		foreach (var eventArgs in eventArgsList)
		{
			OnDataChanged(eventArgs);
		}

		return Task.CompletedTask;
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		// Only unregisters the task; the field itself stays set.
		if (disposing && recurringTask != null)
		{
			recurringTaskService.RemoveTask(recurringTask);
		}
	}

	private void EnsureReccuringTask(TimeSpan intervall)
	{
		// Once created, the task is kept, and later interval changes only replace its Recurrence.
		if (recurringTask != null)
		{
			return;
		}

		var recurrence = new IntervalRecurrence(intervall);
		recurringTask = new RecurringTask(() => { Execute(); }, recurrence)
		{
			Tag = nameof(PollingDataDispatcher),
		};
	}
}
