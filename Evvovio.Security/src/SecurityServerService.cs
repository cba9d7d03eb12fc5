/*
 * Answers per-user right checks on the server by turning the raw rights that the rights provider
 * returns for a user into an effective rights set and passing it to the base class checks.
 * Effective sets are built lazily and cached per user id. When the provider raises RightsChanged,
 * the affected cache entries are evicted and the same notification is passed on through
 * SecurityChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Evvovio.Core;
using Evvovio.Security.Model;

namespace Evvovio.Security
{
  /// <inheritdoc cref="ISecurityServerService" />
  public class SecurityServerService : SecurityServiceBase, ISecurityServerService
  {
    #region Fields

    private readonly IRightsProvider rightsProvider;
    /// <summary>
    /// Keyed by user id. GetEffectiveRights fills entries lazily, and only
    /// RightsProvider_RightsChanged removes them.
    /// </summary>
    private readonly ConcurrentDictionary<object, EffectiveRightsSet> cache = [];

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SecurityServerService"/> class.
    /// </summary>
    /// <param name="rightsProvider">Provider for user rights.</param>
    /// <param name="orgaResolver">Resolver for organizational unit hierarchy.</param>
    /// <param name="typeResolver">Resolver for entity types.</param>
    public SecurityServerService(
      IRightsProvider rightsProvider,
      IOrganizationalUnitResolver orgaResolver,
      ITypeResolver typeResolver)
      : base(orgaResolver, typeResolver)
    {
      ArgumentGuard.ThrowIfNull(rightsProvider);

      // This goes through the overriding setter, but no handler can be attached to SecurityChanged
      // yet.
      IsSecurityEnabled = true;
      this.rightsProvider = rightsProvider;
      // Subscribing here keeps the cache in step with the provider. Without it, cached effective
      // rights would never be evicted.
      this.rightsProvider.RightsChanged += RightsProvider_RightsChanged;
    }

    #endregion

    #region Events

    /// <inheritdoc />
    public event EventHandler<RightsChangedEventArgs>? SecurityChanged;

    #endregion

    #region Properties

    /// <inheritdoc />
    public override bool IsSecurityEnabled
    {
      get => base.IsSecurityEnabled;
      set
      {
        // Raising only on an actual change avoids notifications when the same value is assigned
        // again.
        if (value != IsSecurityEnabled)
        {
          base.IsSecurityEnabled = value;
          SecurityChanged?.Invoke(this, RightsChangedEventArgs.Empty);
        }
      }
    }

    /// <inheritdoc />
    public bool ProvidesReadRights => rightsProvider.ProvidesReadRights;

    #endregion

    #region Methods

    /// <inheritdoc />
    public bool HasActionRight(int rightId, object userId)
      => base.HasActionRight(rightId, null, GetEffectiveRights(userId));

    /// <inheritdoc />
    public bool HasActionRight(int rightId, object? organizationalUnitId, object userId)
      => base.HasActionRight(rightId, organizationalUnitId, GetEffectiveRights(userId));

    /// <inheritdoc />
    public bool HasVisualRight(string rightId, object userId)
      => base.HasVisualRight(rightId, GetEffectiveRights(userId));

    /// <inheritdoc />
    public bool HasDataRight(object item, DataAction action, object userId)
      => base.HasDataRight(item, action, GetEffectiveRights(userId));

    /// <inheritdoc />
    public bool HasFieldRight(object item, FieldAction action, string fieldName, object userId)
      => base.HasFieldRight(item, action, fieldName, GetEffectiveRights(userId));

    /// <inheritdoc />
    public bool IsFieldValueAllowed(object item, string fieldName, object value, object userId)
      => base.IsFieldValueAllowed(item, fieldName, value, GetEffectiveRights(userId));

    /// <inheritdoc />
    public EffectiveRightsSet GetEffectiveRights(object userId)
    {
      ArgumentGuard.ThrowIfNull(userId);

      // The lookup and add are not one atomic step. Two threads may each build a set, TryAdd keeps
      // the first one, and the other caller still gets its own set.
      if (!cache.TryGetValue(userId, out var result))
      {
        var rightsSet = rightsProvider.GetRights(userId);
        // A null result from the provider becomes an empty RightsSet, so a user with no rights
        // still gets a cached entry.
        result = BuildEffectiveRights(rightsSet ?? new RightsSet());
        cache.TryAdd(userId, result);
      }

      return result;
    }

    /// <inheritdoc />
    public RightsSet? GetRawRights(object userId)
    {
      // When security is disabled, null is returned without asking the provider.
      // GetEffectiveRights does not check this flag.
      if (!IsSecurityEnabled)
        return null;

      return rightsProvider.GetRights(userId);
    }

    /// <inheritdoc />
    public void Invalidate()
      => rightsProvider.Invalidate();

    /// <inheritdoc />
    public void Invalidate(object userId)
      => rightsProvider.Invalidate(userId);

    /// <summary>
    /// Invalidate calls only the provider, so the cache changes only when this handler runs.
    /// </summary>
    private void RightsProvider_RightsChanged(object? sender, RightsChangedEventArgs e)
    {
      // An empty list clears the whole cache. For affected ids {5, 7}, only those two entries are
      // removed.
      if (e.AffectedUserIds.Count == 0)
      {
        cache.Clear();
      }
      else
      {
        foreach (var userId in e.AffectedUserIds)
          cache.TryRemove(userId, out _);
      }

      // The event is forwarded after eviction, so a subscriber that queries again gets freshly
      // built rights.
      SecurityChanged?.Invoke(this, e);
    }

    #endregion
  }
}
