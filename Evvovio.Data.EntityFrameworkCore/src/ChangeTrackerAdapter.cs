using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Evvovio.Data.EntityFrameworkCore;

internal class ChangeTrackerAdapter : IChangeTrackerWithConfigurableAutoDetection
{
	private readonly ChangeTracker changeTracker;

	public ChangeTrackerAdapter(ChangeTracker changeTracker)
	{
		this.changeTracker = changeTracker;
	}

	/// <summary>
	/// Gets or sets a value indicating whether to track entities.
	/// </summary>
	public bool TrackEntities
	{
		// Both TrackAll and NoTrackingWithIdentityResolution count as tracking; only NoTracking
		// reads as false.
		get => this.changeTracker.QueryTrackingBehavior != QueryTrackingBehavior.NoTracking;
		// Setting true always selects TrackAll, so a previous identity-resolution mode is not
		// kept.
		set => this.changeTracker.QueryTrackingBehavior = value ? QueryTrackingBehavior.TrackAll : QueryTrackingBehavior.NoTracking;
	}

	/// <summary>
	/// Gets or sets a value indicating whether lazy loading is enabled.
	/// </summary>
	public bool IsLazyLoadingEnabled
	{
		get => this.changeTracker.LazyLoadingEnabled;
		set => this.changeTracker.LazyLoadingEnabled = value;
	}

	/// <summary>
	/// Entries() may run change detection first when automatic detection is on, and each access
	/// wraps the entries anew.
	/// </summary>
	public IEnumerable<IEntityInfo> Entities => this.changeTracker.Entries().Select(x => new EntityInfoAdapter(x));

	/// <summary>
	/// Gets or sets a value indicating whether automatic detection of entity changes is enabled or disabled.
	/// </summary>
	/// <value>
	/// <c>true</c> if automatic change detection is enabled; otherwise, <c>false</c>.
	/// </value>
	public bool IsAutoDetectChangesEnabled
	{
		get => this.changeTracker.AutoDetectChangesEnabled;
		set => this.changeTracker.AutoDetectChangesEnabled = value;
	}

	/// <summary>
	/// Detects changes made to the properties and relationships of POCO entity instances that are tracked by the context.
	/// </summary>
	public void DetectChanges()
	{
		this.changeTracker.DetectChanges();
	}

	public IEntityInfo Entity(object entity)
	{
		// Entry begins tracking nothing by itself; an untracked entity comes back with the
		// Detached state.
		return new EntityInfoAdapter(this.changeTracker.Context.Entry(entity));
	}
}
