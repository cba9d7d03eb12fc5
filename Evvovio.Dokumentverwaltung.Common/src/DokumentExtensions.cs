using Evvovio.BusinessModel;
using Evvovio.Core;
using System.Linq;

namespace Evvovio.Dokumentverwaltung.Common;

/// <summary>
/// Extensions of <see cref="IDokument"/>.
/// </summary>
public static class DokumentExtensions
{
    /// <summary>
    /// A document linked to an appointment cannot be deleted; links without an appointment do not hold it.
    /// </summary>
    public static bool? CanBeDeletedAccordinglyToAppointmentLinks(this IDokument dokument)
    {
        ArgumentGuard.ThrowIfNull(dokument);

        return !dokument.TerminDokumente.Any(x => x.TerminId != null);
    }
}
