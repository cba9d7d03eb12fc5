/*
 * Posts raw commit JSON to /crud/commit of the shared server with a freshly obtained bearer token,
 * and reads the PersonSchlagwort table of the server's SQLite data file directly to see the
 * keywords it derives from a person's names. The test first inserts a person with write-back so
 * the new id comes back, then updates only the first name of that id. The second check therefore
 * shows the old first-name keywords replaced while the surname keyword stays.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace SeldaRen.Tests;

/// <summary>
/// Uses the one ServerProcess fixture shared by every class in the "server" collection.
/// </summary>
[Collection("server")]
public class CommitTests
{
    private readonly ServerProcess server;

    public CommitTests(ServerProcess server) => this.server = server;

    [Fact]
    public async Task Commit_OfAPerson_StampsTheCreatorAndRenewsTheKeywords()
    {
        var inserted = await Commit("""
            {"WriteBack":true,"InsertOperations":[{"$Id":1,"$Type":"Person","NKurz":"MUST","Name1":"Muster","Vorname":"Hans Peter"}],"UpdateOperations":[],"DeleteOperations":[]}
            """);
        var person = inserted.GetProperty("InsertedObjects")[0];
        var id = person.GetProperty("Id").GetInt32();
        Assert.Equal("AB", person.GetProperty("BearbeitungsInfo").GetProperty("ErstelltVon").GetString());
        // "Hans Peter" yields two Vorname keywords; the query's ORDER BY puts the "word/field"
        // strings in alphabetical order.
        Assert.Equal(new[] { "Hans/Vorname", "Muster/Nachname", "Peter/Vorname" }, Keywords(id));

        // The $$ raw string interpolates {{id}} while single braces stay literal JSON.
        await Commit($$"""
            {"WriteBack":false,"InsertOperations":[],"UpdateOperations":[{"TypeName":"Person","ObjectId":{{id}},"UpdateValues":[{"PropertyPath":"Vorname","Value":"Fritz"}],"UpdateCollections":[]}],"DeleteOperations":[]}
            """);
        Assert.Equal(new[] { "Fritz/Vorname", "Muster/Nachname" }, Keywords(id));
    }

    private async Task<JsonElement> Commit(string commitData)
    {
        // Each commit fetches a new token through the password grant for AB with an empty
        // password.
        using var tokenResponse = await server.Send(HttpMethod.Post, "/connect/token", ("grant_type", "password"), ("username", "AB"), ("password", ""));
        var accessToken = JsonDocument.Parse(await tokenResponse.Content.ReadAsStringAsync()).RootElement.GetProperty("access_token").GetString();
        using var request = new HttpRequestMessage(HttpMethod.Post, "/crud/commit") { Content = new StringContent(commitData, Encoding.UTF8, "application/json") };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        using var response = await server.Client.SendAsync(request);
        // A status other than 200 fails here, before the body is parsed.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    private string[] Keywords(int personId)
    {
        using var connection = new SqliteConnection($"Data Source={Path.Combine(server.Folder, "databases", "EvvovioDaten.db")}");
        connection.Open();
        using var command = connection.CreateCommand();
        // Joining word and field into one string, ordered by that first column, makes the result
        // comparable to a fixed array.
        command.CommandText = "SELECT Schlagwort || '/' || Feldname FROM PersonSchlagwort WHERE PersonId = $id ORDER BY 1";
        command.Parameters.AddWithValue("$id", personId);
        using var reader = command.ExecuteReader();
        var result = new List<string>();
        while (reader.Read())
        {
            result.Add(reader.GetString(0));
        }

        return result.ToArray();
    }
}
