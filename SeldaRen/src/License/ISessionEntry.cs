using System;
using System.Collections.Generic;

using Evvovio.Metadata.Attributes;

namespace SeldaRen.License;

/// <summary>
/// Eine Zeile der Tabelle Sessions: eine Sitzung mit ihren belegten Modulen.
/// </summary>
[Entity]
public interface ISessionEntry
{
    int Id { get; }

    /// <summary>
    /// Die Id der Sitzung ("LOCK" für die Sperrzeile).
    /// </summary>
    string SessionId { get; set; }

    /// <summary>
    /// Der Zeitpunkt (UTC) der letzten Aktivität.
    /// </summary>
    DateTime Timestamp { get; set; }

    /// <summary>
    /// Der Wert der Sperre; er ändert sich mit jedem Belegen eines Moduls.
    /// </summary>
    Guid Lock { get; set; }

    /// <summary>
    /// Die belegten Module.
    /// </summary>
    ICollection<ISessionModule> Modules { get; }
}
