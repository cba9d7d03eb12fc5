/*
 * Runs CAdvoAllConnector against a temporary data folder. Init writes an alive status file, and
 * the config is written in code page 1252 and read back. A LockForUser line appended to the ini
 * raises CloseSignal with SoftwareUpdate, and Dispose removes the status file.
 */
using System.Text;
using Evvovio.AdvoAll.Library;
using Xunit;

namespace Evvovio.Tests.Legacy;

public class AdvoAllConnectorTests
{
    [Fact]
    public async Task ConnectorWritesStatusAndConfigAndSignalsUserLock()
    {
        var ini = Path.Combine(Directory.CreateTempSubdirectory("advoall-").FullName, "Daten", "Evvovio.ini");
        var bestand = new CBestand(ini);
        Directory.CreateDirectory(bestand.AdvoAllDirectory);
        File.WriteAllText(ini, "[Benutzer Default]\r\n");
        var cfg = Path.Combine(bestand.AdvoAllDirectory, "AdvoAll.cfg");
        // The config file lists this machine under "Test", the application name that Init receives
        // below.
        File.WriteAllText(cfg, $"<AdvoAll><Test><LocalConfigs><Pc Computer=\"{CEnvironment.MachineName}\" /></LocalConfigs></Test></AdvoAll>");
        var connector = new CAdvoAllConnector();
        var signal = new TaskCompletionSource<EnCloseReason>();
        connector.CloseSignal += reason => signal.TrySetResult(reason);

        connector.Init("Test", ini);
        var status = bestand.GetStatusFQPN("Test", "");
        Assert.Equal("1", File.ReadAllText(status));

        connector.WriteConfig("<Einstellung Wert=\"Grüße\" />");
        Assert.Contains("Grüße", File.ReadAllText(cfg, CodePagesEncodingProvider.Instance.GetEncoding(1252)));
        Assert.Equal("<Einstellung Wert=\"Grüße\" />", connector.ReadConfig());

        File.AppendAllText(ini, "LockForUser=anna\r\n");
        // WaitAsync throws a TimeoutException if no signal arrives within ten seconds.
        Assert.Equal(EnCloseReason.SoftwareUpdate, await signal.Task.WaitAsync(TimeSpan.FromSeconds(10)));

        // The stop removes the alive status.
        connector.Dispose();
        Assert.False(File.Exists(status));
    }
}
