/*
 * Checks the licence client service against two running servers: on the shared one no licence
 * exists, and on the secured one the licence file given to it carries a wrong signature. Each test
 * builds a LicenseClientService over an HTTP connector with an AB client and its own
 * RecurringTaskService, which is disposed at the end.
 */
using System.Net;
using System.Text;
using Evvovio.Core.RecurringTasks;
using Evvovio.License;

namespace SeldaRen.Tests;

/// <summary>
/// No licence key exists here: the server answers as it does without a licence or with one whose
/// signature is wrong.
/// </summary>
[Collection("server")]
public class LicenseTests
{
    private readonly ServerProcess server;

    public LicenseTests(ServerProcess server) => this.server = server;

    [Fact]
    public async Task LicenseClientService_WithoutALicence_GetsNoModule_AndAWrongSignatureIsNotActivated()
    {
        using var client = await server.UserClient("AB");
        using var tasks = new RecurringTaskService();
        var licenses = new LicenseClientService(new LicenseServerHttpConnector(client), tasks);
        // A licence read locally whose signature hash cannot match; it is used only for
        // ActivateLicense.
        var license = LicenseJsonReader.ReadLicense(new MemoryStream(Encoding.UTF8.GetBytes(
            """{"Data":{"CustomerCode":"x","Created":"2026-01-01T00:00:00"},"Signature":{"Hash":"AAAA"}}""")));

        Assert.Null(licenses.CurrentLicense);
        Assert.Equal(LicenseAcquirationResult.NoLicense, licenses.AcquireFloatingLicense(0));
        Assert.Equal(LicenseStatus.NoLicense, licenses.ValidateLicense().Status);
        Assert.Equal(LicenseStatus.InvalidSignature, licenses.ActivateLicense(license).Status);
        // The refused activation leaves no current licence behind.
        Assert.Null(licenses.CurrentLicense);
    }
}

[Collection("secured server")]
public class LicenseFileTests
{
    private readonly SecuredServerProcess server;

    public LicenseFileTests(SecuredServerProcess server) => this.server = server;

    [Fact]
    public async Task LicenceFile_WithAWrongSignature_IsRefused_AndNoSeatIsHandedOut()
    {
        using var client = await server.UserClient("AB");
        using var tasks = new RecurringTaskService();
        var licenses = new LicenseClientService(new LicenseServerHttpConnector(client), tasks);

        // The fixture writes only Evvovio.lic2, yet Customerkey.lic is present in the folder once
        // the server runs.
        Assert.True(File.Exists(Path.Combine(server.Folder, "Customerkey.lic")));
        Assert.Equal("Kanzlei", licenses.CurrentLicense.Data.CustomerName);
        Assert.Equal(LicenseStatus.InvalidSignature, licenses.ValidateLicense().Status);
        // The server refuses the seat with 403, and the HttpRequestException reaches the caller
        // wrapped in an AggregateException.
        var refused = Assert.IsType<HttpRequestException>(Assert.Throws<AggregateException>(() => licenses.AcquireFloatingLicense(0)).InnerException);
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
    }
}
