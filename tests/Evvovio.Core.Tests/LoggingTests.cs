/*
 * Checks that ReloadableLoggerConfiguration builds its logger from the Serilog section of a
 * configuration, with level filtering and a file sink. Without that section it writes to the
 * fallback path. The tests read the log files only after swapping the logger out, because that
 * closes the file being written.
 */
using Evvovio.Core.Logging;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Evvovio.Core.Tests;

public class LoggingTests
{
    private static string ReadAndClose(SwitchableLogger logger, string directory, string pattern)
    {
        // Swapping in the silent logger disposes the configured one, which closes its file.
        logger.Set(Serilog.Core.Logger.None, false);
        // The pattern also matches names that have a suffix appended, and the texts of all
        // matching files are joined into one string.
        return string.Concat(Directory.GetFiles(directory, pattern).Select(File.ReadAllText));
    }

    [Fact]
    public void BuildsTheLoggerFromTheSerilogSection()
    {
        var directory = Directory.CreateTempSubdirectory("log-").FullName;
        var logFile = Path.Combine(directory, "server.log");
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Serilog:MinimumLevel"] = "Warning",
            ["Serilog:WriteTo:0:Name"] = "File",
            ["Serilog:WriteTo:0:Args:path"] = logFile,
        }).Build();

        // The fallback path is given here too, so the empty fallback check below shows that the
        // fallback is not used while a Serilog section exists.
        var logger = new ReloadableLoggerConfiguration().UseFallbackPath(Path.Combine(directory, "fallback.log")).UseConfiguration(configuration).CreateLogger();
        Serilog.ILogger log = logger;
        log.Information("not written");
        log.Warning("written");

        var text = ReadAndClose(logger, directory, "server*.log");
        Assert.Contains("written", text);
        // With MinimumLevel set to Warning, the Information entry is dropped.
        Assert.DoesNotContain("not written", text);
        Assert.Empty(Directory.GetFiles(directory, "fallback*"));
    }

    [Fact]
    public void WithoutSerilogSectionWritesTheFallbackFile()
    {
        var directory = Directory.CreateTempSubdirectory("log-").FullName;

        // The fallback file rolls monthly, so its name gets the month appended.
        var logger = new ReloadableLoggerConfiguration().UseFallbackPath(Path.Combine(directory, "fallback.log")).UseConfiguration(new ConfigurationBuilder().Build()).CreateLogger();
        ((Serilog.ILogger)logger).Information("to the fallback");

        Assert.Contains("to the fallback", ReadAndClose(logger, directory, "fallback*.log"));
    }
}
