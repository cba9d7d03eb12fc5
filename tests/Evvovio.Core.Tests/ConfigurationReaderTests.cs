/*
 * Checks how ConfigurationReader combines JSON files named by command-line switches in a given
 * directory. Later files override earlier ones key by key, and the switch names match regardless
 * of case. A base file that is named must exist, while missing settings and machine files are
 * skipped. Invalid JSON raises ConfigurationException.
 */
using Evvovio.Core.Configuration;
using Xunit;

namespace Evvovio.Core.Tests;

public class ConfigurationReaderTests
{
    /// <summary>
    /// Makes a new temporary directory on each call and writes each named file with its JSON text,
    /// so no two tests share files.
    /// </summary>
    private static string Directory(params (string Name, string Json)[] files)
    {
        var directory = System.IO.Directory.CreateTempSubdirectory("config-").FullName;
        foreach (var file in files)
        {
            File.WriteAllText(Path.Combine(directory, file.Name), file.Json);
        }

        return directory;
    }

    [Fact]
    public void MergesBaseSettingsAndMachineFilesFromTheSwitches()
    {
        var directory = Directory(
            ("base.json", """{ "A": "base", "B": "base", "C": "base" }"""),
            ("user.json", """{ "B": "user", "C": "user" }"""),
            ("machine.json", """{ "C": "machine" }"""));

        var configuration = new ConfigurationReader().UseDirectory(directory)
            .FromArgs(new[] { "-basesettings:base.json", "-SETTINGS:user.json", "-machinesettings:machine.json" })
            .ReadConfiguration();

        // Each key takes its value from the last file that has it, in the order base, settings,
        // machine. A appears only in base, B last in user, and C last in machine.
        Assert.Equal(("base", "user", "machine"), (configuration["A"], configuration["B"], configuration["C"]));
    }

    [Theory]
    [InlineData("-basesettings:missing.json")]  // a base file named on the command line must exist
    [InlineData("-settings:broken.json")]       // invalid JSON
    public void ThrowsConfigurationException(string argument)
    {
        var directory = Directory(("broken.json", "{ \"A\": "));

        var reader = new ConfigurationReader().UseDirectory(directory).FromArgs(new[] { argument });

        Assert.Throws<ConfigurationException>(() => reader.ReadConfiguration());
    }

    [Fact]
    public void MissingSettingsAndMachineFilesAreOptional()
    {
        var configuration = new ConfigurationReader().UseDirectory(Directory())
            .FromArgs(new[] { "-settings:none.json", "-machinesettings:none.json" })
            .ReadConfiguration();

        Assert.Empty(configuration.GetChildren());
    }
}
