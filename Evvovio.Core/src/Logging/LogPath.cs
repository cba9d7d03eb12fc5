using Microsoft.Win32;
using System;

namespace Evvovio.Core.Logging
{
    /// <summary>
    /// Helper class for logging file management.
    /// </summary>
    public static class LogPath
    {
        /// <summary>
        /// Resolves a path, returns it as-is or modified if it contains placeholders.
        /// </summary>
        /// <param name="pathToResolve"></param>
        public static string ResolveVariableLogPath(string pathToResolve)
        {
            // Environment variables are expanded first, so a variable that itself holds "$sb$" is
            // also replaced.
            var resolvedPath = Environment.ExpandEnvironmentVariables(pathToResolve);

            // Resolve specific path of this EVVOVIO installation
            if (resolvedPath.Contains("$sb$", System.StringComparison.OrdinalIgnoreCase))
            {
                var sbPath = string.Empty;
                try
                {
                    // Registry read failures are ignored; a missing key or value makes the
                    // placeholder be replaced with an empty string.
                    using var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Evvovio Gmbh\Evvovio");
                    sbPath = key?.GetValue("SB")?.ToString();
                }
                catch { }

                resolvedPath = resolvedPath.Replace("$sb$", sbPath!, System.StringComparison.OrdinalIgnoreCase);
            }

            // Each doubled backslash is collapsed to one, except a leading UNC "\\server" prefix,
            // which is kept.
            resolvedPath = resolvedPath.StartsWith("\\\\", System.StringComparison.Ordinal)
                ? "\\" + resolvedPath.Substring(1).Replace("\\\\", "\\", System.StringComparison.OrdinalIgnoreCase)
                : resolvedPath.Replace("\\\\", "\\", System.StringComparison.OrdinalIgnoreCase);

            return resolvedPath;
        }
    }
}
