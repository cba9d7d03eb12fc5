using System;

using Evvovio.Metadata.Attributes;

namespace SeldaRen.License;

/// <summary>
/// Eine Zeile der Tabelle Lizenz: ein Eintrag des Lizenzspeichers (Base64-kodiert).
/// </summary>
[Entity]
public interface ILicenseStoreEntry
{
    int Id { get; }

    /// <summary>
    /// Die Daten des Eintrags; die ersten Bytes geben die Art an.
    /// </summary>
    string Data { get; set; }

    /// <summary>
    /// Die Version der Zeile; sie ändert sich mit jedem Schreiben.
    /// </summary>
    Guid? RowVersion { get; set; }
}
