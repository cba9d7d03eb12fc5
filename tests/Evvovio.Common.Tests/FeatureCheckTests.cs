/*
 * Drives FeatureCheckBase through a subclass whose modification date, feature codes and load
 * outcome the test sets directly. Features are expected to load once and to load again only after
 * the reported date changes. When a load fails, the features already loaded should stay, the
 * exception should be reported, and a later query should try again.
 */
using Evvovio.Common.Features;

namespace Evvovio.Common.Tests;

public class FeatureCheckTests
{
    private sealed class TestFeatureCheck : FeatureCheckBase
    {
        public DateTime ModDate { get; set; } = new(2026, 1, 1);

        public string[] Kürzel { get; set; } = { "AktLeistungId", "HistorieAkt" };

        public int Loads { get; private set; }

        public List<Exception> Failures { get; } = new();

        /// <summary>
        /// The reported date decides whether the base class loads again, as the load counts below
        /// show.
        /// </summary>
        protected override Task<DateTime> GetModDateAsync() => Task.FromResult(ModDate);

        protected override Task<IEnumerable<AdvFeature>> LoadFeaturesAsync()
        {
            Loads++;
            // With Kürzel null, the load fails with an IOException, which reaches
            // LoadingFeaturesFailed.
            return Kürzel == null
                ? Task.FromException<IEnumerable<AdvFeature>>(new IOException("Features.xml"))
                : Task.FromResult(Kürzel.Select(x => new AdvFeature { Kürzel = x }));
        }

        protected override void LoadingFeaturesFailed(Exception ex) => Failures.Add(ex);
    }

    [Fact]
    public void LoadsFeaturesOnceAndAgainWhenTheirDateChanges()
    {
        var check = new TestFeatureCheck();

        Assert.True(check.UseAktLeistungId());
        Assert.True(check.HasFeature("HistorieAkt"));
        Assert.False(check.HasFeature("HistoriePerson"));
        Assert.Equal(1, check.Loads);

        check.Kürzel = new[] { "HistoriePerson" };
        check.ModDate = check.ModDate.AddDays(1);

        Assert.False(check.UseAktLeistungId());
        Assert.True(check.HasFeature("HistoriePerson"));
        Assert.Equal(2, check.Loads);
    }

    [Fact]
    public void AFailedLoadKeepsTheFeaturesAndIsRetried()
    {
        var check = new TestFeatureCheck();
        Assert.True(check.UseAktLeistungId());

        check.Kürzel = null;
        check.ModDate = check.ModDate.AddDays(1);

        Assert.True(check.UseAktLeistungId());
        Assert.IsType<IOException>(Assert.Single(check.Failures));
        // The date is the same as at the failed load, yet this query loads again and finds no
        // features. So a failed load does not count as having loaded that date.
        check.Kürzel = Array.Empty<string>();
        Assert.False(check.UseAktLeistungId());
    }
}
