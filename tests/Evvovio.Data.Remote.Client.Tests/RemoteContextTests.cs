/*
 * Runs the generated remote context against a server process shared through the class fixture.
 * Before each test, InitializeAsync gets a bearer token and builds a factory over an authorized
 * HttpClient. It then saves a fresh Akt with a client person and one Beteiligter, so each test
 * works on its own row found by aktId. The tests cover lazy loading with a save read back through
 * a second context, a validation error on save, and a concurrency error after another context has
 * deleted the row.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using Evvovio.BusinessModel;
using Evvovio.Validation;
using RemoteClientExample;
using SeldaRen.Tests;

namespace Evvovio.Data.Remote.Client.Tests;

/// <summary>
/// A caller's generated remote context against the started server: crud/query, crud/query/LazyLoad and crud/commit.
/// </summary>
public class RemoteContextTests : IClassFixture<ServerProcess>, IAsyncLifetime
{
    private readonly ServerProcess server;
    private IDataContextFactory<IDatenContext> factory;
    private int aktId;

    public RemoteContextTests(ServerProcess server) => this.server = server;

    public async Task InitializeAsync()
    {
        // The token endpoint is sent a password-grant form; the access_token in the JSON answer
        // becomes the Bearer header of every later call made through the factory.
        using var response = await server.Send(HttpMethod.Post, "/connect/token", ("grant_type", "password"), ("username", "AB"), ("password", ""));
        var token = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("access_token").GetString();
        var http = new HttpClient { BaseAddress = server.Client.BaseAddress };
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        factory = new RemoteContextBuilder(http).DataContexts.DatenContextFactory;

        using var context = factory.CreateContext();
        // Random eight-character suffixes keep AKurz and NKurz distinct, since every test creates
        // another row on the same running server.
        var akt = context.Create<IAkt>();
        (akt.AKurz, akt.Causa, akt.Klient1) = ("A" + Guid.NewGuid().ToString("N")[..8], "alt", context.Create<IPerson>());
        (akt.Klient1.NKurz, akt.Klient1.Name1) = ("K" + Guid.NewGuid().ToString("N")[..8], "Müller");
        var beteiligter = context.Create<IAktBeteiligter>();
        beteiligter.Person = akt.Klient1;
        akt.Beteiligte.Add(beteiligter);
        await context.SaveChangesAsync();
        aktId = akt.Id;
    }

    public Task DisposeAsync() => Task.CompletedTask;

    [Fact]
    public async Task Akt_IsQueried_LoadsItsKlientAndBeteiligteLazily_IsChangedSavedAndReadBack()
    {
        using (var context = factory.CreateContext())
        {
            var akt = context.Akten.Single(x => x.Id == aktId);
            Assert.Equal("Müller", akt.Klient1.Name1);
            Assert.Equal("Müller", Assert.Single(akt.Beteiligte).Person.Name1);
            akt.Causa = "neu";
            await context.SaveChangesAsync();
        }

        using var readBack = factory.CreateContext();
        Assert.Equal("neu", readBack.Akten.Where(x => x.Id == aktId).Select(x => x.Causa).Single());
    }

    [Fact]
    public async Task Save_WithAValidationError_ThrowsDataValidationException()
    {
        using var context = factory.CreateContext();
        // A 26-character AKurz is expected to fail validation, and the assertion below requires
        // the single error to name AKurz as its member.
        context.FindById<IAkt>(aktId).AKurz = new string('X', 26);

        var exception = await Assert.ThrowsAsync<DataValidationException>(() => context.SaveChangesAsync());

        Assert.Equal("AKurz", Assert.IsType<ValidationMessage>(Assert.Single(exception.ValidationErrors)).Member);
    }

    [Fact]
    public async Task Save_OfAnAktDeletedMeanwhile_ThrowsDataSaveConcurrencyException()
    {
        using var first = factory.CreateContext();
        using var second = factory.CreateContext();
        var akt = first.FindById<IAkt>(aktId);
        var deleted = second.FindById<IAkt>(aktId);
        // The single Beteiligter is deleted along with the Akt; the first context still holds the
        // Akt it loaded before that save.
        second.Delete(deleted.Beteiligte.Single());
        second.Delete(deleted);
        await second.SaveChangesAsync();

        akt.Causa = "zu spät";

        await Assert.ThrowsAsync<DataSaveConcurrencyException>(() => first.SaveChangesAsync());
    }
}
