/*
 * Narrows query expression trees so that they only return records whose ACL ID the user may read.
 * For each supported entity type a lambda leading to its ACL ID is registered once in the
 * constructor. A per-user filter is built either from in-memory effective rights as a set of GUIDs
 * or as an SQL fragment over the rights tables. Filters are cached by resolved user ID and dropped
 * when the security service raises SecurityChanged. ApplySecurityFilter fetches the filter and
 * passes it, with the ACL lambdas, to SecurityExpressionVisitor.
 */
using System.Linq.Expressions;
using Evvovio.BusinessModel;
using Evvovio.Core;
using Evvovio.Core.Logging;
using Evvovio.Data;
using Evvovio.Data.TypeMapping;
using Evvovio.Legacy.Extensions;
using Evvovio.Legacy.Settings;
using Evvovio.Security.Model;
using System.Collections.Concurrent;
using Serilog;

namespace Evvovio.Security.Legacy;

public class SecurityExpressionModifier : ISecurityExpressionModifier
{
    private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

    /// <summary>
    /// Maps each filtered entity type, both the interface and its mapped concrete type, to a lambda
    /// returning its ACL ID. It is filled only in the constructor and is read afterwards.
    /// </summary>
    private readonly Dictionary<Type, LambdaExpression> aclExpressions = new();
    /// <summary>
    /// Keyed by the user ID returned from userResolver, so different raw inputs that resolve to the
    /// same user share one entry.
    /// </summary>
    private readonly ConcurrentDictionary<object, AktenFilter> filterCache = new();
    /// <summary>
    /// Raised on every security change so that a filter built during a change can be recognised as
    /// stale in GetFilter.
    /// </summary>
    private long cacheVersion;

    private readonly string tabellenDatenbank;
    private readonly IServiceProvider serviceProvider;
    private readonly ISecurityServerService securityServerService;
    private readonly IUserResolver userResolver;
    private readonly IDatabaseInformationProvider dbInformationProvider;

    public SecurityExpressionModifier(ISecurityServerService securityService, IUserResolver userResolver, IEvvovioIni evvovioIni, IDatabaseInformationProvider dbInformationProvider, IServiceProvider serviceProvider, ITypeMapping? typeMapping = null)
    {
        ArgumentGuard.ThrowIfNull(securityService, nameof(securityService));
        ArgumentGuard.ThrowIfNull(userResolver, nameof(userResolver));
        ArgumentGuard.ThrowIfNull(evvovioIni, nameof(evvovioIni));
        ArgumentGuard.ThrowIfNull(dbInformationProvider, nameof(dbInformationProvider));
        ArgumentGuard.ThrowIfNull(serviceProvider, nameof(serviceProvider));

        this.serviceProvider = serviceProvider;
        this.securityServerService = securityService;
        this.userResolver = userResolver;
        this.dbInformationProvider = dbInformationProvider;

        // Subscribing here lets cached filters be invalidated as soon as rights change.
        securityService.SecurityChanged += SecurityServerService_SecurityChanged;
        tabellenDatenbank = evvovioIni.GetTabellenDbPath();
        AddAclExpressions(typeMapping);
    }

    /// <summary>
    /// Returns the correct RightsEvaluator depening on the availability of read access rights.
    /// </summary>
    private IReadRightsEvaluator RightsEvaluator => securityServerService.ProvidesReadRights 
        ? new InMemoryRightsEvaluator(securityServerService)
        : new DatabaseRightsEvaluator(serviceProvider);

    /// <inheritdoc />
    public Expression ApplySecurityFilter(Expression expression, object? userId, out bool allDenied)
    {
        // Fall 1: Sicherheit deaktiviert
        if (!securityServerService.IsSecurityEnabled)
        {
            // With security off, nothing is denied and the expression passes through untouched.
            allDenied = false;
            return expression;
        }

        var filter = GetFilter(userId);
        // AllDenied also returns the unchanged expression, so callers must act on this out flag to
        // suppress results.
        allDenied = filter.State == FilterState.AllDenied;

        // Fall 2: Kein Security-Filter nötig
        if (filter.State == FilterState.AllAllowed || filter.State == FilterState.AllDenied)
            return expression;

        // Fall 3: Filter anwenden
        var result = new SecurityExpressionVisitor(filter, dbInformationProvider, aclExpressions).Visit(expression);
        // An unchanged instance means the visitor found nothing to filter. The result is still
        // returned, and only a warning is logged.
        if (expression != null && result == expression)
            Log.Warning("Security konnte nicht auf Expression {Expression} angewendet werden", expression);
        return result;
    }

    /// <inheritdoc />
    public bool NeedsSecurityFilter(Type type, object? user)
    {
        // GetFilter only runs for registered types, because of short-circuiting. Both AllDenied
        // and the filtering states return true.
        return securityServerService.IsSecurityEnabled && aclExpressions.ContainsKey(type) &&
               GetFilter(user).State != FilterState.AllAllowed;
    }

    // Für jeden zu filternden Typ muss ein Ausdruck für die ACL-ID hinterlegt werden, idealerweise ein Ausdruck, der direkt eine EntryDatabaseId ergibt.
    private void AddAclExpressions(ITypeMapping? typeMapping)
    {
        // Every entity reaches its ACL ID via navigation properties, for example ITerminDokument
        // goes through Dokument and then Akt.
        this.AddAclExpression<IAkt>(x => x.ACLID!.Value, typeMapping);
        this.AddAclExpression<IDokument>(x => x.Akt.ACLID!.Value, typeMapping);
        this.AddAclExpression<ITermin>(x => x.Akt.ACLID!.Value, typeMapping);
        this.AddAclExpression<ITerminDokument>(x=>x.Dokument.Akt.ACLID!.Value, typeMapping);
        this.AddAclExpression<ITitel>(x=>x.Akt.ACLID!.Value, typeMapping);
        this.AddAclExpression<ILeistung>(x=>x.Akt.ACLID!.Value, typeMapping);
        this.AddAclExpression<ILeistungSachbearbeiter>(x=>x.Leistung.Akt.ACLID!.Value, typeMapping);
        this.AddAclExpression<ILeistungBarauslage>(x=>x.Leistung.Akt.ACLID!.Value, typeMapping);
        this.AddAclExpression<IAktBeteiligter>(x=>x.Akt.ACLID!.Value, typeMapping);
        this.AddAclExpression<IAktFreiesFeld>(x=>x.Akt.ACLID!.Value, typeMapping);
        this.AddAclExpression<IAktZusatz>(x=>x.Akt.ACLID!.Value, typeMapping);
        this.AddAclExpression<IZahlung>(x=>x.Akt.ACLID!.Value, typeMapping);
        this.AddAclExpression<IOffenerPosten>(x=>x.Akt.ACLID!.Value, typeMapping);
        this.AddAclExpression<IVorerfassteRechnung>(x=>x.Akt.ACLID!.Value, typeMapping);
    }
    
    /// <summary>
    /// Fügt einen ACL-Ausdruck hinzu.
    /// </summary>
    /// <typeparam name="T">Der Typ, für den der Ausdruck gültig ist.</typeparam>
    /// <param name="aclIdExpression">Lambdahausdruck, mit dem die ACLID anhand des Typs ermittelt werden kann.</param>
    private void AddAclExpression<T>(Expression<Func<T, Guid>> aclIdExpression, ITypeMapping? typeMapping)
    {
        // Dictionary.Add throws on a duplicate key, so an interface, or two interfaces mapped to
        // the same concrete type, can be registered only once.
        aclExpressions.Add(typeof(T), aclIdExpression);
        // Without a type mapping, or when no concrete type is returned, only the interface key is
        // registered.
        var concreteType = typeMapping?.GetConcreteType(typeof(T));

        if (concreteType != null)
        {
            var newParameter = Expression.Parameter(concreteType, aclIdExpression.Parameters[0].Name!);
            // The body is rebuilt against a parameter of the concrete type so that expressions
            // over the concrete class find a matching lambda.
            var modifiedLambda = Expression.Lambda(new ParameterChangeVisitor(newParameter).Visit(aclIdExpression.Body), newParameter);
            aclExpressions.Add(concreteType, modifiedLambda);
        }
    }

    /// <summary>
    /// Replaces parameters by name rather than by reference. Every parameter named like the new
    /// one, here "x", is swapped for it.
    /// </summary>
    class ParameterChangeVisitor : ExpressionVisitor
    {
        private readonly ParameterExpression newParameter;

        public ParameterChangeVisitor(ParameterExpression newParameter)
        {
            this.newParameter = newParameter;
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            if (node.Name == newParameter.Name)
                return newParameter;

            return base.VisitParameter(node);
        }
    }

    /// <summary>
    /// Gibt die Auswirkung auf Akten anhand von Benutzer-ID zurück.
    /// </summary>
    /// <param name="userId">Benutzer-ID</param>
    /// <returns>Filter, der zu den Rechten des Benutzers passt</returns>
    private AktenFilter GetFilter(object? userId)
    {
        // The resolved ID is the cache key, and CreateSqlFilter later casts it to string.
        var resolvedUserId = this.userResolver.GetUserId(userId);

        if (!filterCache.TryGetValue(resolvedUserId, out var retval))
        {
            // Reading the version before building lets a change that happens during CreateFilter
            // be detected afterwards.
            var version = Interlocked.Read(ref cacheVersion);
            retval = CreateFilter(resolvedUserId);
            filterCache.TryAdd(resolvedUserId, retval);
            // If SecurityChanged ran meanwhile, the just-added filter may reflect old rights. It
            // is removed only if the entry still holds this exact value, and it is still returned
            // for this call.
            if (version != Interlocked.Read(ref cacheVersion))
                filterCache.TryRemove(new KeyValuePair<object, AktenFilter>(resolvedUserId, retval));
        }

        return retval;
    }

    /// <summary>
    /// Erzeugt einen Filter anhand der Sicherheitsservereinstellungen.
    /// </summary>
    /// <param name="userId"></param>
    private AktenFilter CreateFilter(object userId)
    {
        if(securityServerService.ProvidesReadRights)
        {
            var filter = CreateGuidFilter(userId);
            // GUID sets of 1000 or more entries fall through to the SQL filter, for example a user
            // allowed on 1500 ACL IDs gets the SQL form.
            if (filter.Guids == null || filter.Guids.Count < 1000)
                return filter;
        }

        // The resolved user ID must be a string here, because it is used as the user abbreviation
        // in SQL.
        return CreateSqlFilter((string)userId);
    }

    private AktenFilter CreateSqlFilter(string benutzerKürzel)
    {
        var retval = new AktenFilter { State = FilterState.SqlFilter };
        // Each access to RightsEvaluator constructs a new evaluator instance.
        var status = RightsEvaluator.GetAlleAktenStatus(benutzerKürzel);
        // Single quotes are doubled because the abbreviation is embedded inside quoted SQL
        // literals below.
        var sqlKürzel = benutzerKürzel?.Replace("'", "''");
        switch (status)
        {
            case AlleAktenStatus.ErlaubtBenutzer:
                // The "all files" right is allowed on the user itself. If any denial exists, the
                // filter excludes ACLs where the user's own entries carry a deny, otherwise
                // everything is allowed.
                if (RightsEvaluator.IsAnyDenied(benutzerKürzel, false))
                    retval.SqlFilter = $@"ACLID NOT IN
(SELECT r.ACLID FROM [{tabellenDatenbank}].dbo.SecRechteEntries AS r
WHERE r.ACRID = {(int)DefaultAcr.AlleAkten}
                    AND r.SB = '{sqlKürzel}'
GROUP BY r.ACLID HAVING SUM(1 * r.Verweigern) > 0)";
                else
                    retval.State = FilterState.AllAllowed;
                break;

            case AlleAktenStatus.ErlaubtGruppe:
                // Same as the user case, but the deny entries also come from the Everyone group
                // and from the user's groups.
                if (RightsEvaluator.IsAnyDenied(benutzerKürzel, true))
                    retval.SqlFilter = $@"ACLID NOT IN
(SELECT r.ACLID FROM[{tabellenDatenbank}].dbo.SecRechteEntries AS r
WHERE r.ACRID = {(int)DefaultAcr.AlleAkten}
                    AND
(r.SB = '{sqlKürzel}' OR r.GruppenNr = {(int)DefaultOrganizationalUnit.Everyone} OR r.GruppenNr IN
(SELECT g.GruppenNr FROM [{tabellenDatenbank}].dbo.GruppenMitglieder AS g WHERE g.SB = '{sqlKürzel}'))
GROUP BY r.ACLID HAVING SUM(1 * r.Verweigern) > 0)";
                else
                    retval.State = FilterState.AllAllowed;
                break;

            case AlleAktenStatus.VerweigertBenutzer:
                retval.State = FilterState.AllDenied;
                break;

            // Only ACLs where the user's own entries allow and none deny remain visible.
            case AlleAktenStatus.VerweigertGruppe:
                // Spezialfall: Hier wird auf die nicht-geerbten Verweigern-Datensätze geprüft.
                retval.SqlFilter = $@"ACLID IN
(SELECT r.ACLID FROM [{tabellenDatenbank}].dbo.SecRechteEntries AS r
WHERE r.ACRID = {(int)DefaultAcr.AlleAkten}
                    AND r.SB = '{sqlKürzel}'
GROUP BY r.ACLID HAVING SUM(1 * r.Zulassen) > 0 AND(SUM(1 * r.Verweigern) = 0 OR SUM(1 * r.Verweigern) IS NULL))";
                break;

            case AlleAktenStatus.NichtGesetzt:
                // User entries, those with a non-empty SB, weigh double against group entries. For
                // example, a group allow (1) against a user deny (2) gives 1 > 2, false, so the
                // ACL is hidden.
                retval.SqlFilter = $@"ACLID IN
(SELECT ACLID FROM
(SELECT r.ACLID, IIF(r.SB IS NULL OR r.SB = '', r.Zulassen, 2 * r.Zulassen) AS KraftZulassen, IIF(r.SB IS NULL OR r.SB = '', r.Verweigern, 2 * r.Verweigern) AS KraftVerweigern
    FROM [{tabellenDatenbank}].dbo.SecRechteEntries AS r
WHERE r.ACRID = {(int)DefaultAcr.AlleAkten}
                AND
(r.SB = '{sqlKürzel}' OR r.GruppenNr = {(int)DefaultOrganizationalUnit.Everyone} OR r.GruppenNr IN
(SELECT g.GruppenNr FROM [{tabellenDatenbank}].dbo.GruppenMitglieder AS g WHERE g.SB = '{sqlKürzel}'))
) AS a
GROUP BY a.ACLID HAVING MAX(IIF(a.KraftZulassen IS NULL, 0, a.KraftZulassen)) > MAX(IIF(a.KraftVerweigern IS NULL, 0, a.KraftVerweigern)))";
                break;
        }

        // For the SQL states, the evaluator decides whether the standard file group is visible.
        retval.AreStandardAktenAllowed = retval.State switch
        {
            FilterState.AllAllowed => true,
            FilterState.AllDenied => false,
            _ => RightsEvaluator.IsStandardAktenGruppeAllowed(benutzerKürzel, status)
        };

        return retval;
    }

    private AktenFilter CreateGuidFilter(object userId)
    {
        var userRights = securityServerService.GetEffectiveRights(userId);
        // Without any rights for IAkt, the user sees nothing.
        if (!userRights.RightsPerType.TryGetValue(typeof(IAkt), out var aktRights))
            return new AktenFilter { State = FilterState.AllDenied };

        // Erzeuge ein Dictionary, in dem die Akten-Guids mit den Rechten eingetragen werden.
        var aclIdsDictionary = new Dictionary<object, Assignee>();

        // Sonderfall: Rechteeinträge mit EntryDatabaseId==NULL wirken global.
        Assignee? allDenied = null;
        Assignee? allAllowed = null;

        // 1. zulässige Rechte einfügen, dabei nur das stärkste pro AktId wählen
        var readRights = aktRights.DataRights.Where(x => x.Action.HasFlag(DataAction.Read));
        // A null OrganizationalUnitId marks a global entry. For each ACL ID the minimum AssignedTo
        // is kept as the strongest allow.
        foreach (var f in readRights.Where(x => x.State == RightState.Allow).GroupBy(x => x.OrganizationalUnitId))
            if (f.Key != null)
                aclIdsDictionary.Add(f.Key, f.Min(x => x.AssignedTo));
            else allAllowed = f.Min(x => x.AssignedTo);

        // 2. verweigerte Rechte löschen, jedoch nur, wenn die Rechte höher/gleich stark sind wie die Zulässigen
        var denySet = new HashSet<object>();
        foreach (var f in readRights.Where(x => x.State == RightState.Deny).GroupBy(x => x.OrganizationalUnitId))
        {
            var maxAssignee = f.Min(x => x.AssignedTo);
            if (f.Key != null)
            {
                // The allow is removed when the deny is at least as strong. For example, allow 2
                // and deny 1 gives 2 >= 1, so it is removed, while allow 1 and deny 2 is kept.
                if (aclIdsDictionary.TryGetValue(f.Key, out var assignee) && assignee >= maxAssignee)
                    aclIdsDictionary.Remove(f.Key);
                // Every ACL ID with any read deny is recorded, including ones whose allow survived
                // above.
                denySet.Add(f.Key);
            }
            else if (allAllowed == null || allAllowed.Value >= maxAssignee)
            {
                // A global deny at least as strong as the global allow replaces it.
                allAllowed = null;
                allDenied = maxAssignee;
            }
        }

        // zuerst für die globalen Regeln
        var aktIdList = aclIdsDictionary.Select(x => x.Key);

        // Under a global deny, only ACL IDs whose allow is stronger, with a smaller assignee, stay
        // allowed.
        if (allDenied != null)
            aktIdList = aclIdsDictionary.Where(x => x.Value < allDenied).Select(x => x.Key);
        var retval = new AktenFilter();

        if (allAllowed != null)
        {
            // With a global allow, the filter lists exclusions rather than inclusions.
            if (denySet.Any())
            {
                retval.State = FilterState.DeniedGuids;
                // Cast unboxes the object keys, so they must be Guid values.
                retval.Guids = denySet.Cast<Guid>().ToHashSet();
                retval.AreStandardAktenAllowed = !denySet.Contains(EvvovioRightsProvider.StandardAktenGuid);
            }
            else
            {
                retval.State = FilterState.AllAllowed;
            }
        }
        else
        {
            var guids = aktIdList.Cast<Guid>().ToHashSet();
            if (guids.Any())
            {
                retval.State = FilterState.AllowedGuids;
                retval.Guids = guids;
                retval.AreStandardAktenAllowed = guids.Contains(EvvovioRightsProvider.StandardAktenGuid);
            }
            else
            {
                // No global allow and no surviving ACL IDs leaves nothing readable.
                retval.State = FilterState.AllDenied;
            }
        }

        return retval;

    }

    private void SecurityServerService_SecurityChanged(object? sender, RightsChangedEventArgs e)
    {
        // The increment happens before the removal so that a GetFilter already building a filter
        // discards its result.
        Interlocked.Increment(ref cacheVersion);
        // An empty list of affected users means all cached filters are dropped.
        if (e.AffectedUserIds.Count == 0)
            filterCache.Clear();
        else
            foreach (var userId in e.AffectedUserIds)
                filterCache.TryRemove(userId, out _);
    }
}
