/*
 * Reads Version.txt next to the calling assembly, caches the trimmed text after the first
 * successful read, and exposes it both as a string and as an int.
 */
using System;
using System.IO;
using System.Reflection;

namespace SeldaRen.Data;

public static class VersionInfo
{
    private static string? versionString;

    public static int VersionInt
    {
        get
        {
            // The TryParse result is ignored, so non-numeric text yields 0.
            int.TryParse(GetVersionInfo(), out var buildNumber);
            return buildNumber;
        }
    }

    public static string VersionStr => GetVersionInfo();

    private static string GetVersionInfo()
    {
        try
        {
            var versionPath = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "Version.txt");

            if (versionString == null)
            {
                versionString = File.ReadAllText(versionPath).Trim();
            }

            return versionString;
        }
        catch (Exception e)
        {
            // On failure the exception message is returned as the version and nothing is cached,
            // so the next call tries the read again.
            return e.Message;
        }
    }
}
