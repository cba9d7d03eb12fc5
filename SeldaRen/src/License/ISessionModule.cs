using Evvovio.Metadata.Attributes;

namespace SeldaRen.License;

/// <summary>
/// Eine Zeile der Tabelle SessionModules: ein von einer Sitzung belegtes Modul.
/// </summary>
[Entity]
public interface ISessionModule
{
    int Id { get; }

    /// <summary>
    /// Die Sitzung.
    /// </summary>
    ISessionEntry Session { get; set; }

    /// <summary>
    /// Die Nummer des Moduls.
    /// </summary>
    int ModuleId { get; set; }
}
