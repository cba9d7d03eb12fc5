namespace Evvovio.Core.Configuration;

using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Evvovio.Core.Localization;

/// <summary>
/// Supports reading the app configuration from user defined files.
/// </summary>
public class ConfigurationReader
{
    private static readonly ILocalizationService Localizer = Core.Localizer.Instance;

    /// <summary>
    /// Gets the name of the base configuration settings file
    /// </summary>
    public string BaseSettingsPath { get; set; }

    /// <summary>
    /// Gets the name of the configuration settings file
    /// </summary>
    public string SettingsPath { get; set; }

    /// <summary>
    /// Gets the name of the machine configuration settings file.
    /// </summary>
    public string MachineSettingsPath { get; set; }

    /// <summary>
    /// Gets the directory in which the configuration files are located.
    /// </summary>
    public string SettingsDirectory
    {
        get
        {
            // Falls back to the entry assembly's folder only while no directory was set, so an
            // explicit UseDirectory value wins. The fallback is computed once and then cached.
            if (string.IsNullOrWhiteSpace(this.settingsDirectory))
            {
                this.settingsDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
            }

            return this.settingsDirectory;
        }
        set => this.settingsDirectory = value;
    }

    /// <summary>
    /// Sets the 'BaseSettingsPath' to use the entry assembly name.
    /// </summary>
    /// <returns>The path for the builder method chaining.</returns>
    public ConfigurationReader UseEntryAssemblyName()
    {
        // The entry assembly can be null, for example under some test hosts. In that case
        // BaseSettingsPath is left unchanged.
        string settingsPath = Assembly.GetEntryAssembly()?.Location;
        if (!string.IsNullOrEmpty(settingsPath))
        {
            settingsPath = Path.GetFileName(settingsPath);
            // ChangeExtension replaces only the last extension, so "App.exe" becomes
            // "App.settings.json".
            this.BaseSettingsPath = Path.ChangeExtension(settingsPath, "settings.json");
        }

        return this;
    }

    /// <summary>
    /// Sets the directory in which the configuration files are searched for, for the builder method chaining.
    /// </summary>
    /// <param name="directory">The directory to use.</param>
    /// <returns>The path for the builder method chaining.</returns>
    public ConfigurationReader UseDirectory(string directory)
    {
        ArgumentGuard.ThrowIfNullOrEmpty(directory);
        this.SettingsDirectory = directory;

        return this;
    }

    /// <summary>
    /// Reads the settings path from arguments.
    /// </summary>
    /// <param name="args">The arguments containing a -settings:[filename] parameter.</param>
    /// <returns>The path for the builder method chaining.</returns>
    public ConfigurationReader FromArgs(string[] args)
    {
        ArgumentGuard.ThrowIfNull(args);

        // Only the first matching switch of each kind is used, and the prefix test ignores case.
        // Later duplicates are ignored.
        string settingsPath = args.FirstOrDefault(x => x.StartsWith("-settings:", StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrEmpty(settingsPath))
        {
            // 10 is the length of "-settings:", so the slice keeps only the file name after the
            // colon.
            this.SettingsPath = settingsPath[10..];
        }

        string baseSettingsPath = args.FirstOrDefault(x => x.StartsWith("-basesettings:", StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrEmpty(baseSettingsPath))
        {
            // 14 is the length of "-basesettings:". A base file named explicitly on the command
            // line must exist, whereas the default name derived from the assembly may be missing.
            this.BaseSettingsPath = baseSettingsPath[14..];
            this.isBaseSettingsPathOptional = false;
        }

        string machineSettingsPath = args.FirstOrDefault(x => x.StartsWith("-machinesettings:", StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrEmpty(machineSettingsPath))
        {
            // 17 is the length of "-machinesettings:".
            this.MachineSettingsPath = machineSettingsPath[17..];
        }

        return this;
    }

    /// <summary>
    /// Reads the configured (machine) settings
    /// </summary>
    /// <returns>All configured settings.</returns>
    public IConfigurationRoot ReadConfiguration()
    {
        IConfigurationBuilder builder = new ConfigurationBuilder()
            .SetBasePath(this.SettingsDirectory);

        // Files are added in base, user, then machine order, and later files override keys from
        // earlier ones. Reordering these calls changes which value wins.
        if (!string.IsNullOrEmpty(this.BaseSettingsPath))
        {
            builder.AddJsonFile(this.BaseSettingsPath, this.isBaseSettingsPathOptional, true);
        }

        if (!string.IsNullOrEmpty(this.SettingsPath))
        {
            builder.AddJsonFile(this.SettingsPath, true, true);
        }

        if (!string.IsNullOrEmpty(this.MachineSettingsPath))
        {
            builder.AddJsonFile(this.MachineSettingsPath, true, true);
        }

        try
        {
            return builder.Build();
        }
        catch (FormatException x) when (x.InnerException is JsonException jsonException)
        {
            throw new ConfigurationException(ConfigurationReader.Localizer.Localize("Die Konfiguration enthält ungültiges JSON (Zeile {0}, Pos {1}) und konnte nicht ausgelesen werden.", jsonException.LineNumber + 1, jsonException.BytePositionInLine + 1), x);
        }
        catch (Exception x)
        {
            throw new ConfigurationException(ConfigurationReader.Localizer.Localize("Fehler beim Einlesen der Konfiguration."), x);
        }
    }

    private string settingsDirectory;
    /// <summary>
    /// Stays true unless FromArgs sees an explicit -basesettings switch.
    /// </summary>
    private bool isBaseSettingsPathOptional = true;
}
