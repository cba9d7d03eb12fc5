/*
 * Exercises the static LegacyLibrary after one shared setup. The static constructor builds a
 * temporary tree with Evvovio.ini and three .cfg files and passes the ini to SetIni before any
 * test runs. The tests read ini values and resolve config values across the SB, Kanzlei and
 * Default files. They also map a drive letter to a UNC prefix, copy, move and delete files,
 * round-trip escaped text through encryption, and round-trip compressed text through
 * XCeedCompression. State set on LegacyLibrary, such as CurrentSB and the drive mapper, is static
 * and shared by every test.
 */
using System.Text;
using Evvovio.Legacy;
using Evvovio.Legacy.Compression;
using Evvovio.Legacy.Extensions;
using Evvovio.Legacy.Settings;
using Xunit;

namespace Evvovio.Tests.Legacy;

/// <summary>
/// LegacyLibrary as the server uses it: Evvovio.ini set once, then ini, config, files and crypto.
/// </summary>
public class LegacyLibraryTests
{
    /// <summary>
    /// A fresh temporary folder per test run; Stamm is named as WWDokumente in the ini, which the
    /// delete test relies on.
    /// </summary>
    private static readonly string Root = Directory.CreateTempSubdirectory("legacy-").FullName;
    private static readonly string Stamm = Path.Combine(Root, "Stamm");

    static LegacyLibraryTests()
    {
        var cp1252 = CodePagesEncodingProvider.Instance.GetEncoding(1252);
        var config = Directory.CreateDirectory(Path.Combine(Root, "Daten", "Config")).FullName;
        // Written in code page 1252, which the "Jürgen" assertion below depends on; TabellBank has
        // blanks around "=" and a quoted value.
        File.WriteAllText(Path.Combine(Root, "Daten", "Evvovio.ini"),
            $"; Evvovio.ini\r\n[Benutzer Default]\r\nDatenBank=SQL/SRV/EvvovioDaten\r\nTabellBank = \"SQL/SRV/EvvovioTabellen\"\r\nSachbearbeiter=Jürgen\r\nWWDokumente={Stamm}\r\n[Options]\r\nIntegratedSecurity=1\r\n", cp1252);
        File.WriteAllText(Path.Combine(config, "SB1.cfg"), "<Konfiguration><A Wert=\"sb\" /></Konfiguration>");
        File.WriteAllText(Path.Combine(config, "Kanzlei.cfg"), "<Konfiguration><A Wert=\"kanzlei\" /><B Wert=\"kanzlei\" /></Konfiguration>");
        // The XML declaration names Windows-1252, matching the bytes written.
        File.WriteAllText(Path.Combine(config, "Default.cfg"),
            "<?xml version=\"1.0\" encoding=\"Windows-1252\"?><Konfiguration><A Wert=\"default\" /><C Wert=\"Müller & Söhne\" /></Konfiguration>", cp1252);
        LegacyLibrary.SetIni(Path.Combine(Root, "Daten", "Evvovio.ini"));
    }

    [Fact]
    public void IniValuesAreReadThroughKernel32()
    {
        // Lower-case "datenbank" still finds "DatenBank", so key lookup ignores case.
        Assert.Equal("SQL/SRV/EvvovioDaten", LegacyLibrary.EvvovioIni.ReadValue("datenbank"));
        Assert.Equal("Jürgen", LegacyLibrary.EvvovioIni.ReadValue("Sachbearbeiter"));
        // The quotes and the leading "SQL/SRV/" are dropped, leaving only the last path segment.
        Assert.Equal("EvvovioTabellen", LegacyLibrary.EvvovioIni.GetTabellenDbPath());
        Assert.Equal("1", LegacyLibrary.EvvovioIni.ReadValue("IntegratedSecurity", "Options"));
        // Without a section the "Benutzer Default" section is read, and IntegratedSecurity exists
        // only under Options, so the result is empty.
        Assert.Equal(string.Empty, LegacyLibrary.EvvovioIni.ReadValue("IntegratedSecurity"));
    }

    [Theory]
    [InlineData(ConfigType.MachineUser, "A", "sb")]
    [InlineData(ConfigType.MachineUser, "B", "kanzlei")]
    [InlineData(ConfigType.MachineUser, "C", "Müller & Söhne")]
    [InlineData(ConfigType.Kanzlei | ConfigType.Default, "A", "kanzlei")]
    [InlineData(ConfigType.SB, "C", null)]
    public void ConfigIsTakenFromSbThenKanzleiThenDefault(ConfigType configType, string element, string expected)
    {
        // Selects SB1.cfg as the user file. For example, MachineUser finds A in SB1.cfg ("sb"), B
        // only in Kanzlei.cfg and C only in Default.cfg. Kanzlei | Default gives "kanzlei" for A,
        // so Kanzlei is searched before Default, and SB alone yields null for C.
        LegacyLibrary.EvvovioConfig.CurrentSB = "SB1";
        Assert.Equal(expected, LegacyLibrary.EvvovioConfig.GetAttributeValue<string>(configType, "/Konfiguration/" + element, "Wert"));
    }

    [Fact]
    public void DriveIsMappedToUncPrefix()
    {
        // "/mnt" is refused as a drive, while "x" is accepted and matches "X:" regardless of case;
        // other drives pass through unchanged.
        Assert.Throws<ArgumentException>(() => LegacyLibrary.InitializeDriveMapper("/mnt", @"\\srv\daten\"));
        LegacyLibrary.InitializeDriveMapper("x", @"\\srv\daten\");
        Assert.Equal(@"\\srv\daten\Akten\1.doc", LegacyLibrary.DriveMapper.MapPath(@"X:\Akten\1.doc"));
        Assert.Equal(@"Y:\Akten\1.doc", LegacyLibrary.DriveMapper.MapPath(@"Y:\Akten\1.doc"));
    }

    [Fact]
    public void FilesAreCopiedMovedAndDeletedButBlacklistedFoldersStay()
    {
        // Kopie is created up front so that Move puts a.txt inside it; dir is its parent, Dateien.
        var dir = Directory.CreateDirectory(Path.Combine(Root, "Dateien", "Kopie")).Parent!.FullName;
        var a = Path.Combine(dir, "a.txt");
        File.WriteAllText(a, "Inhalt");
        var files = LegacyLibrary.FileOperation;

        // The target folder Neu does not exist yet, so Copy has to create it.
        files.Copy(a, Path.Combine(dir, "Neu", "b.txt"));
        files.Move(a, Path.Combine(dir, "Kopie"));
        Assert.False(File.Exists(a));
        Assert.Equal("Inhalt", File.ReadAllText(Path.Combine(dir, "Kopie", "a.txt")));
        Assert.Equal("Inhalt", File.ReadAllText(Path.Combine(dir, "Neu", "b.txt")));

        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "MitIni")).FullName, "EVVOVIO.INI"), "");
        Directory.CreateDirectory(Path.Combine(Stamm, "Vorlagen"));
        // A folder holding EVVOVIO.INI and the WWDokumente folder from the ini are both kept; only
        // Kopie is removed, and TryDelete reports false for a missing path.
        files.Delete(Path.Combine(dir, "MitIni"));
        files.Delete(Stamm);
        files.Delete(Path.Combine(dir, "Kopie"));
        Assert.True(Directory.Exists(Path.Combine(dir, "MitIni")));
        Assert.True(Directory.Exists(Path.Combine(Stamm, "Vorlagen")));
        Assert.False(Directory.Exists(Path.Combine(dir, "Kopie")));
        Assert.False(files.TryDelete(Path.Combine(dir, "Fehlt")));
    }

    [Fact]
    public void EscapedTextIsEncryptedAndDecryptedWithTheSameKey()
    {
        // The test fixes that "#35#" in the input becomes a single "#"; encrypting twice with the
        // same key returns the input, so EncryptText both encrypts and decrypts.
        var text = EvvovioCryptography.EscapeString("Kennwort#35#1");
        Assert.Equal("Kennwort#1", text);

        var encrypted = EvvovioCryptography.EncryptText(text, "Testschlüssel");
        Assert.NotEqual(text, encrypted);
        Assert.Equal(text, EvvovioCryptography.EncryptText(encrypted, "Testschlüssel"));
    }

    [Fact]
    public void CompressedTextDecodesToTheSameText()
    {
        var xml = "<Historie Text=\"Grüße\">" + new string('x', 500) + "</Historie>";
        var bytes = XCeedCompression.Encode(xml);
        // The 500 repeated characters make the encoded bytes fewer than the characters of the
        // text.
        Assert.True(bytes.Length < xml.Length);
        Assert.Equal(xml, XCeedCompression.Decode(bytes, false));
    }
}
