/*
 * Checks EvvovioRightsProvider and SecurityExpressionModifier against rows stored in the generated
 * model. On first use, the lazy Provider seeds rights entries and case files into the shared
 * databases once, then builds the provider over the same context factory. Both tests read from
 * that seeded data. Environment answers with fixed values for the user resolver, ini, database
 * information and service provider that the modifier needs.
 */
using Evvovio.BusinessModel;
using Evvovio.Data;
using Evvovio.Data.Extensions;
using Evvovio.Legacy.Settings;
using Evvovio.Security.Legacy;
using Evvovio.Security.Model;

namespace Evvovio.Security.Tests;

public class LegacyRightsTests
{
    /// <summary>
    /// The groups are new on each run, while AlleAkten is the fixed id used by CD's allowing rule.
    /// </summary>
    private static readonly Guid Gruppe1 = Guid.NewGuid();
    private static readonly Guid Gruppe2 = Guid.NewGuid();
    private static readonly Guid AlleAkten = new("00000002-0000-0000-0000-000000000000");

    private static readonly Lazy<EvvovioRightsProvider> Provider = new(() =>
    {
        // AB may read the case files of group 1, not those of group 2; CD may read all case files
        // but those of group 2.
        using (var context = GeneratedModel.Instance.ContextFactory.CreateContext())
        {
            foreach (var (sb, bereich, zulassen) in new[] { ("AB", Gruppe1, true), ("AB", Gruppe2, false), ("CD", AlleAkten, true), ("CD", Gruppe2, false) })
            {
                // Each row grants or refuses right 7500; Verweigern is always the opposite of
                // Zulassen.
                var entry = context.Create<ISecurityRechtEntry>();
                (entry.Recht, entry.Sachbearbeiter, entry.SecurityBereichId, entry.Zulassen, entry.Verweigern) = (7500, sb, bereich, zulassen, !zulassen);
            }

            foreach (var (causa, aclId) in new[] { ("eins", (Guid?)Gruppe1), ("zwei", Gruppe2), ("ohne Gruppe", null) })
            {
                // ACLID holds the group of a case file; "ohne Gruppe" has none.
                var akt = context.Create<IAkt>();
                (akt.Causa, akt.ACLID) = (causa, aclId);
            }

            context.SaveChanges();
        }

        return new EvvovioRightsProvider(GeneratedModel.Instance.ContextFactory);
    });

    private sealed class Environment : IUserResolver, IEvvovioIni, IDatabaseInformationProvider, IServiceProvider
    {
        /// <summary>
        /// The user object is its own id, so "AB" and "CD" are passed through as they are.
        /// </summary>
        public object GetUserId(object user) => user;

        /// <summary>
        /// Every key returns the same value, whatever the section.
        /// </summary>
        public string ReadValue(string key, string section = "Benutzer Default") => "SQL/SERVER/Tabellen";

        public string GetTableName(Type type) => null;

        public object GetService(Type serviceType) => null;
    }

    [Fact]
    public void RightsProvider_LoadsTheReadRightsOfTheUserFromTheDatabase()
    {
        var rights = Provider.Value.GetRights("AB");

        Assert.True(Provider.Value.ProvidesReadRights);
        var aktRead = rights.DataRights.Where(x => x.Type == nameof(IAkt) && x.Action == DataAction.Read).Select(x => (x.OrganizationalUnitId, x.State, x.AssignedTo));
        // OrganizationalUnitId is typed object, hence the cast in the first tuple; ordering by
        // State puts Allow before Deny.
        Assert.Equal(new[] { ((object)Gruppe1, RightState.Allow, Assignee.CurrentUser), (Gruppe2, RightState.Deny, Assignee.CurrentUser) }, aktRead.OrderBy(x => x.State));
    }

    [Theory]
    [InlineData("AB", new[] { "eins" })]
    [InlineData("CD", new[] { "eins", "ohne Gruppe" })]
    public void SecurityExpressionModifier_FiltersTheAktenByAllowedOrDeniedIds(string sb, string[] causae)
    {
        var environment = new Environment();
        var resolver = new EvvovioSecurityResolver(GeneratedModel.Instance.TypeMapping);
        var securityService = new SecurityServerService(Provider.Value, resolver, resolver);
        var modifier = new SecurityExpressionModifier(securityService, environment, environment, environment, environment, GeneratedModel.Instance.TypeMapping);

        using var context = GeneratedModel.Instance.ContextFactory.CreateContext();
        Assert.True(modifier.NeedsSecurityFilter(typeof(IAkt), sb));
        // AB sees only its allowed group, while CD sees everything but group 2, including the case
        // file without a group.
        var akten = context.Query<IAkt>().ApplySecurityFilter(modifier, sb).Select(x => x.Causa).ToList();

        Assert.Equal(causae, akten.Order());
    }
}
