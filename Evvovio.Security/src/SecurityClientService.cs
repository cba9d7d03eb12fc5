using Evvovio.Core;
using Evvovio.Core.Logging;
using Evvovio.Security.Model;
using Serilog;

namespace Evvovio.Security;

/// <summary>
/// Main service for client-side security.
/// Information exchange between server and client is facilitated through a <see cref="IRightsProvider"/> implementation.
/// Any client-facing user can be stored with this service. Validation will thereon be based upon a user's given rights set.
/// For server-side validation, see <see cref="ISecurityServerService"/>.
/// </summary>
public class SecurityClientService : SecurityServiceBase, ISecurityClientService
{
    /// <summary>
    /// Holds the lazily built rights; null means they must be fetched on next access.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

    private readonly IRightsProvider rightsProvider;
    private EffectiveRightsSet? rightsSet;

    /// <summary>
    /// Initializes a new instance of the <see cref="SecurityClientService"/> class.
    /// </summary>
    /// <param name="rightsProvider">The rights provider.</param>
    /// <param name="orgaResolver">The organizational unit resolver.</param>
    /// <param name="typeResolver">The type resolver.</param>
    public SecurityClientService(IRightsProvider rightsProvider,
                                 IOrganizationalUnitResolver orgaResolver,
                                 ITypeResolver typeResolver) : base(orgaResolver, typeResolver) {
        ArgumentGuard.ThrowIfNull(rightsProvider, nameof(rightsProvider));
        this.rightsProvider = rightsProvider;
        this.rightsProvider.RightsChanged += this.RightsProvider_RightsChanged;
    }

    public event EventHandler? SecurityChanged;

    /// <summary>
    /// First access fetches rights synchronously from the provider.
    /// </summary>
    private EffectiveRightsSet RightsSet => rightsSet ?? ApplyRights();

    public bool HasActionRight(int rightId, object? organizationalUnitId)
        => base.HasActionRight(rightId, organizationalUnitId, this.RightsSet);

    public bool HasVisualRight(string rightId)
        => base.HasVisualRight(rightId, this.RightsSet);

    public bool HasDataRight(object item, DataAction action)
        => base.HasDataRight(item, action, this.RightsSet);

    public bool HasFieldRight(object item, FieldAction action, string fieldName)
        => base.HasFieldRight(item, action, fieldName, this.RightsSet);

    public bool HasCreateRight(Type type, object? organizationalUnitId = null)
        => base.HasCreateRight(type, this.RightsSet, organizationalUnitId);

    public bool IsFieldValueAllowed(object item, string fieldName, object? value)
        => base.IsFieldValueAllowed(item, fieldName, value, this.RightsSet);
    
    /// <summary>
    /// Clears the local cache before asking the provider, so the next check refetches even if no
    /// event arrives.
    /// </summary>
    public void InvalidateRights() {
        rightsSet = null;
        rightsProvider.Invalidate(null);
    }

    /// <summary>
    /// Rebuilds rights at once rather than waiting for the next check, so SecurityChanged listeners
    /// see the new state.
    /// </summary>
    private void RightsProvider_RightsChanged(object? sender, RightsChangedEventArgs e) {
        ApplyRights();
        SecurityChanged?.Invoke(this, e);
    }

    private EffectiveRightsSet ApplyRights() {
        Log.Debug("Get rights for current user");
        var rights = rightsProvider.GetRights(null);
        if(rights != null) {
            Log.Debug("Rights for current user received.");
            var set = rightsSet = BuildEffectiveRights(rights);
            Log.Debug("Effective rights for current user compiled.");
            IsSecurityEnabled = true;
            return set;
        } else {
            Log.Debug("Current user has no rights, security is disabled.");
            var set = rightsSet = new EffectiveRightsSet();
            IsSecurityEnabled = false;
            return set;
        }
    }
}
