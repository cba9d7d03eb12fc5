// A caller of the server's CRUD interface through a generated remote context:
//   dotnet run --project examples/RemoteClientExample -- <server url> <bearer token>
//   dotnet run --project examples/RemoteClientExample -- <server url> <client id> <client secret> [<user> <password>]
// It adds an Akt with a Klient (crud/commit), queries it (crud/query), loads the Klient lazily
// (crud/query/LazyLoad), changes and saves it, and shows a validation error and a concurrency conflict.
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Evvovio.BusinessModel;
using Evvovio.Data;
using Evvovio.Validation;
using RemoteClientExample;

// Two arguments mean a bearer token, three mean client credentials, and five add a user and
// password for the password grant; four arguments are rejected.
if (args.Length is not (2 or 3 or 5))
{
    Console.WriteLine("usage: RemoteClientExample <server url> (<bearer token> | <client id> <client secret> [<user> <password>])");
    return 1;
}

// The trailing slash makes relative paths such as "connect/token" resolve under the whole base
// path instead of replacing its last segment.
using var http = new HttpClient { BaseAddress = new Uri(args[0].TrimEnd('/') + "/") };
// The slice args[1..] passes two or four credentials to FetchTokenAsync.
var token = args.Length == 2 ? args[1] : await FetchTokenAsync(http, args[1..]);
http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

Console.WriteLine("Generating the entity classes, remote contexts and JSON serializer ...");
var contexts = new RemoteContextBuilder(http).DataContexts;

int aktId;
using (var context = contexts.DatenContextFactory.CreateContext())
{
    var akt = context.Create<IAkt>();
    // Ticks % 100000 adds a number from 0 to 99999, which varies the short names between runs.
    akt.AKurz = "Beispiel " + DateTime.Now.Ticks % 100000;
    akt.Causa = "Müller gegen Meier";
    akt.Klient1 = context.Create<IPerson>();
    akt.Klient1.NKurz = "MUELLER" + DateTime.Now.Ticks % 100000;
    akt.Klient1.Name1 = "Müller";
    await context.SaveChangesAsync();
    // The id is read after the save and is used by the later contexts to find the same row.
    aktId = akt.Id;
    Console.WriteLine($"Added Akt {akt.Id} \"{akt.AKurz}\" with Klient {akt.Klient1Id}.");
}

// A new context is used, so the Akt is read back from the server instead of from this context.
using (var context = contexts.DatenContextFactory.CreateContext())
{
    var akt = context.Akten.Where(x => x.Id == aktId).Single();
    Console.WriteLine($"Queried Akt {akt.Id}: {akt.Causa}; Klient loaded lazily: {akt.Klient1?.Name1}");
    akt.Causa = "Müller gegen Meier und Co.";
    await context.SaveChangesAsync();
    Console.WriteLine($"Saved; read back: {context.Akten.Where(x => x.Id == aktId).Select(x => x.Causa).Single()}");

    // A 40-character AKurz is set here to produce the validation error shown below. Only
    // DataValidationException is caught, so any other failure ends the program.
    akt.AKurz = new string('X', 40);
    try
    {
        await context.SaveChangesAsync();
    }
    catch (DataValidationException e)
    {
        Console.WriteLine("Validation: " + string.Join("; ", e.ValidationErrors.OfType<ValidationMessage>().Select(x => $"{x.Member}: {x.Message}")));
    }
}

// Two separate contexts load the same row. The second one deletes it and saves, so the first one's
// later save of a change meets the concurrency conflict.
using (var first = contexts.DatenContextFactory.CreateContext())
using (var second = contexts.DatenContextFactory.CreateContext())
{
    var akt = first.FindById<IAkt>(aktId);
    second.Delete(second.FindById<IAkt>(aktId));
    await second.SaveChangesAsync();
    akt.Causa = "zu spät";
    try
    {
        await first.SaveChangesAsync();
    }
    catch (DataSaveConcurrencyException e)
    {
        Console.WriteLine("Concurrency conflict: " + e.Message);
    }
}

return 0;

// Credentials are sent as a form to connect/token with the client_credentials grant. When a user
// and password are given, the grant switches to "password" and both are added to the form.
static async Task<string> FetchTokenAsync(HttpClient http, string[] credentials)
{
    var form = new Dictionary<string, string> { ["client_id"] = credentials[0], ["client_secret"] = credentials[1], ["grant_type"] = "client_credentials" };
    if (credentials.Length == 4)
    {
        (form["grant_type"], form["username"], form["password"]) = ("password", credentials[2], credentials[3]);
    }

    using var response = await http.PostAsync("connect/token", new FormUrlEncodedContent(form));
    // Any status other than a success status throws here, before the body is read.
    response.EnsureSuccessStatusCode();
    // A missing access_token property throws, and a JSON null value comes back as null.
    return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("access_token").GetString();
}
