/*
 * On Windows, reads the current user's application registry key once at construction and pushes
 * the ini and features paths it finds into the shared drive mapper. The path properties read
 * straight from the mapper, so later changes there show up here.
 */
using System.IO;
using Evvovio.Legacy.File;
using Microsoft.Win32;
using Serilog;

namespace Evvovio.Legacy.Settings
{
    internal sealed class EvvovioRegistry : IEvvovioRegistry
    {
        private static readonly ILogger Log = Serilog.Log.Logger.ForContext<EvvovioRegistry>();
        private readonly DriveMapper driveMapper;

        public EvvovioRegistry(DriveMapper driveMapper)
        {
            this.driveMapper = driveMapper;
            var evvovioRegistryStandardPath = @"SOFTWARE\Evvovio Gmbh\Evvovio";
            var updatePath = evvovioRegistryStandardPath + @"\Update";
            if (!OperatingSystem.IsWindows())
            {
                // No registry here: the paths come from SetIni and SetFeaturesPath.
                return;
            }

#pragma warning disable CA1416
            using (var regUSER = Registry.CurrentUser.OpenSubKey(evvovioRegistryStandardPath, false))
            {
                if (regUSER != null)
                {
                    // The registry ini path is used only if none was set on the mapper before
                    // construction.
                    if (this.driveMapper.IniPath == null)
                    {
                        Log.Information("Ini-Pfad aus Registry ({IniPath}) wird gesetzt.", regUSER.GetValue("Ini")?.ToString());

                        // getting the ini directory
                        this.driveMapper.IniPath = regUSER.GetValue("Ini")?.ToString();
                    }

                    // Sachbearbeiter is get-only, so it is assigned only here. It stays null off
                    // Windows or when the key or value is missing.
                    if (Sachbearbeiter == null)
                    {
                        Sachbearbeiter = regUSER.GetValue("SB")?.ToString();
                    }
                }
#pragma warning restore CA1416

                // This key is opened whether or not the main key exists.
                using (var regUpdate = Registry.CurrentUser.OpenSubKey(updatePath, false))
                {
                    if (regUpdate != null)
                    {
                        var evvovioExe = regUpdate.GetValue("EvvovioExe")?.ToString();
                        if (!string.IsNullOrEmpty(evvovioExe))
                        {
                            // Unlike IniPath, this overwrites any existing FeaturesPath with the
                            // mapped Features.xml path under Admin and Cab in the EvvovioExe
                            // directory.
                            this.driveMapper.FeaturesPath = this.driveMapper.MapPath(Path.Combine(evvovioExe, "Admin", "Cab", "Features.xml"));
                        }
                    }
                }
            }
        }

        public string IniPath => driveMapper.IniPath;

        public string IniDirectory => driveMapper.IniDirectory;

        public string Sachbearbeiter { get; }

        public string TerminalNummer { get; set; }

        public string FeaturesPath => driveMapper.FeaturesPath;
    }
}
