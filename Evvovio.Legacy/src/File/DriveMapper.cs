/*
 * Rewrites file paths by replacing a configured drive root or UNC share prefix with another one,
 * and keeps the mapped INI, features and INI directory paths. MapPath changes nothing until both
 * parts are set. The path properties map a value once, when it is assigned, so changing the parts
 * later leaves stored paths as they were.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.RegularExpressions;

namespace Evvovio.Legacy.File;

internal sealed class DriveMapper : IDriveMapper
{
    /// <summary>
    /// Matches a leading drive letter, optionally followed by a colon and a backslash, or a leading
    /// \\name\ share prefix. The match isn't anchored at the end, so a longer path such as C:\data
    /// also passes.
    /// </summary>
    private static readonly Regex RegexRootOrUNC = new(@"(?:^[a-zA-Z](?!:\\\\)(?::{1}\\?)?)|(?:^\\\\[\w-]+\\(?!\\))");

    private static readonly Regex RegexIsRoot = new(@"^[a-zA-Z](?!:\\\\)(?::{1}\\?)?");

    private string? iniPath;
    private string? featuresPath;
    private string? tempDirectory;
    private string? iniDirectory;
    private string? partToReplace;
    private string? partToReplaceWith;

    public DriveMapper(
        string? partToReplace = null,
        string? partToReplaceWith = null)
    {
        if (!string.IsNullOrEmpty(partToReplace))
        {
            ThrowIfNotValidRootOrUNC(partToReplace);
            this.PartToReplace = IsRoot(partToReplace)
                ? ConvertToValidRoot(partToReplace)
                : partToReplace;
        }

        if (!string.IsNullOrEmpty(partToReplaceWith))
        {
            ThrowIfNotValidRootOrUNC(partToReplaceWith);
            // The constructor normalises the replacement drive, as the PartToReplaceWith setter
            // also does.
            this.PartToReplaceWith = IsRoot(partToReplaceWith)
                ? ConvertToValidRoot(partToReplaceWith)
                : partToReplaceWith;
        }
    }

    public string? PartToReplace
    {
        get => this.partToReplace;
        set
        {
            ThrowIfNotValidRootOrUNC(value!);
            // A null value throws ArgumentException in the check. A drive root is stored as
            // letter, colon and backslash: "D:" becomes "D:\", while \\srv\ is kept as given.
            this.partToReplace = IsRoot(value!) ? ConvertToValidRoot(value!) : value;
        }
    }

    public string? PartToReplaceWith
    {
        get => this.partToReplaceWith;
        set
        {
            ThrowIfNotValidRootOrUNC(value!);
            this.partToReplaceWith = IsRoot(value!) ? ConvertToValidRoot(value!) : value;
        }
    }

    public string? IniPath
    {
        get => this.iniPath;
        set
        {
            this.iniPath = this.MapPath(value);
            // The directory is taken from the unmapped value and mapped separately, and a null or
            // empty path clears it. Example: with C:\ → D:\, C:\app\a.ini gives IniPath
            // D:\app\a.ini and IniDirectory D:\app.
            this.iniDirectory = string.IsNullOrEmpty(value)
                ? null
                : this.MapPath(Path.GetDirectoryName(value));
        }
    }

    public string? FeaturesPath
    {
        get => this.featuresPath;
        set => this.featuresPath = this.MapPath(value);
    }

    public string? TempDirectory
    {
        get => this.tempDirectory;
        set => this.tempDirectory = value;
    }

    public string? IniDirectory => this.iniDirectory;

    /// <summary>
    /// Needs IniPath set first, because Path.Combine throws ArgumentNullException for a null
    /// IniDirectory.
    /// </summary>
    public string ConfigFolderPath => Path.Combine(this.IniDirectory!, "Config");

    [return: NotNullIfNotNull("toReplace")]
    public string? MapPath(string? toReplace)
    {
        // Every occurrence anywhere in the string is replaced, ignoring case, not just the prefix,
        // and a null input stays null. Example: C:\ → D:\ turns c:\data\x.ini into D:\data\x.ini.
        if (!string.IsNullOrEmpty(this.PartToReplace) && !string.IsNullOrEmpty(this.PartToReplaceWith))
        {
            toReplace = toReplace
                ?.Replace(this.PartToReplace, this.PartToReplaceWith, StringComparison.OrdinalIgnoreCase);
        }

        return toReplace;
    }

    /// <summary>
    /// Only the first character is kept, with its case, so "e", "e:" and "e:\" all give "e:\".
    /// </summary>
    private static string ConvertToValidRoot(string drive)
    {
        var insertString = @"<P>";
        var rawPath = insertString + @":\";

        return rawPath.Replace(insertString, drive[0].ToString(), StringComparison.OrdinalIgnoreCase);
    }

    private static void ThrowIfNotValidRootOrUNC(string input)
    {
        if (input is null || !RegexRootOrUNC.IsMatch(input))
        {
            throw new ArgumentException(@"input is not a valid");
        }
    }

    private static bool IsRoot(string input) => RegexIsRoot.IsMatch(input);
}
