using System.Buffers.Text;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace SeldaRen.Tests;

/// <summary>
/// The server with a Kerberos realm SELDAREN.TEST in its folder: an MIT KDC on a free port of
/// 127.0.0.1, the service principal HTTP/localhost in the server's keytab, the users anna (clerk KA,
/// Kennwort UID:anna@SELDAREN.TEST) and otto (no clerk).
/// </summary>
public class KerberosServerProcess : ServerProcess, IAsyncLifetime
{
    private readonly string password = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    private readonly Process kdc = new();

    protected override IEnumerable<(string Name, string Value)> ServerEnvironment =>
        [("KRB5_CONFIG", Path.Combine(Folder, "krb5.conf")), ("KRB5_KTNAME", Path.Combine(Folder, "keytab"))];

    public new async Task InitializeAsync()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        File.WriteAllText(Path.Combine(Folder, "krb5.conf"), $"[libdefaults]\n default_realm = SELDAREN.TEST\n dns_canonicalize_hostname = false\n rdns = false\n udp_preference_limit = 1\n[realms]\n SELDAREN.TEST = {{\n  kdc = 127.0.0.1:{port}\n }}\n");
        File.WriteAllText(Path.Combine(Folder, "kdc.conf"), $"[kdcdefaults]\n kdc_listen = \"\"\n kdc_tcp_listen = 127.0.0.1:{port}\n[realms]\n SELDAREN.TEST = {{\n  database_name = {Folder}/principal\n  key_stash_file = {Folder}/stash\n }}\n");

        // The tools started here read these from .NET's environment, the client's GSSAPI library
        // (native) from the process's own, which Environment.SetEnvironmentVariable leaves as it is.
        SetEnvironment("KRB5_CONFIG", Path.Combine(Folder, "krb5.conf"));
        SetEnvironment("KRB5_KDC_PROFILE", Path.Combine(Folder, "kdc.conf"));
        SetEnvironment("KRB5CCNAME", $"FILE:{Folder}/ccache");
        Run("kdb5_util", $"create -s -r SELDAREN.TEST -P {password}");
        Run("kadmin.local", $"-q \"addprinc -pw {password} anna\"");
        Run("kadmin.local", $"-q \"addprinc -pw {password} otto\"");
        Run("kadmin.local", "-q \"addprinc -randkey HTTP/localhost\"");
        Run("kadmin.local", $"-q \"ktadd -k {Folder}/keytab HTTP/localhost\"");
        kdc.StartInfo = new ProcessStartInfo("krb5kdc", "-n");
        kdc.Start();

        await base.InitializeAsync();
        using var connection = new SqliteConnection($"Data Source={Path.Combine(Folder, "databases", "EvvovioTabellen.db")}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "INSERT INTO Sachbearbeiter (SB, Name, TNr, Kennwort) VALUES ($sb, 'Anna Kerberos', '3', $kennwort)";
        command.Parameters.AddWithValue("$sb", "KA");
        command.Parameters.AddWithValue("$kennwort", "UID:anna@SELDAREN.TEST");
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Gets tickets of the user (kinit into the ticket cache) and asks for a token with the grant
    /// windows_auth, from a client that authenticates with Negotiate at http://localhost.
    /// </summary>
    public async Task<HttpResponseMessage> WindowsAuth(string user)
    {
        Run("kinit", user, password);
        using var client = new HttpClient(new HttpClientHandler { UseDefaultCredentials = true })
        {
            BaseAddress = new Uri($"http://localhost:{Client.BaseAddress!.Port}"),
        };
        return await client.PostAsync("/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "windows_auth", ["client_id"] = ClientId, ["client_secret"] = ClientSecret,
        }));
    }

    public new async Task DisposeAsync()
    {
        await base.DisposeAsync();
        kdc.Kill();
        kdc.WaitForExit();
        kdc.Dispose();
    }

    private static void SetEnvironment(string name, string value)
    {
        Environment.SetEnvironmentVariable(name, value);
        _ = setenv(name, value, 1);
    }

    private static void Run(string file, string arguments, string input = "")
    {
        using var process = Process.Start(new ProcessStartInfo(file, arguments)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        })!;
        // Only kinit reads its input; the other tools may have ended already, and writing to them
        // would fail with a broken pipe.
        if (input.Length > 0)
        {
            process.StandardInput.Write(input + "\n");
        }

        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException($"{file} {arguments}: {output.Result}{error}");
        }
    }

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);
}

public class WindowsAuthTests : IClassFixture<KerberosServerProcess>
{
    private readonly KerberosServerProcess server;

    public WindowsAuthTests(KerberosServerProcess server) => this.server = server;

    [Fact]
    public async Task WindowsAuth_GivesATokenForTheClerkOfTheUidAccount()
    {
        using var response = await server.WindowsAuth("anna");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var accessToken = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("access_token").GetString()!;
        var payload = JsonDocument.Parse(Base64Url.DecodeFromChars(accessToken.Split('.')[1])).RootElement;
        Assert.Equal("KA", payload.GetProperty("sub").GetString());
    }

    [Fact]
    public async Task WindowsAuth_WithoutAClerkOfTheAccount_Answers401InvalidUser()
    {
        using var response = await server.WindowsAuth("otto");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Equal("\"Invalid user\"", await response.Content.ReadAsStringAsync());
    }
}
