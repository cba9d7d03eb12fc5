/*
 * Builds the RightsSet for one user from the legacy security table. Each ISecurityRechtEntry that
 * applies to the user directly, through a group membership, or through the everyone group is
 * turned into data, field, field-value, visual or action rights. GetRights reads entries either
 * straight from the database or from an in-memory copy of all users' entries, which is kept under
 * a reader-writer lock and dropped again by Invalidate before RightsChanged is raised. After the
 * per-entry switch it adds fixed baseline denials, grants rights that are limited to other Kanzlei
 * values, and adds per-Kanzlei defaults selected by the Kanzlei property. Organizational units
 * come from the entry's security area unless that area is the all-files area or a general group.
 */
using System.Runtime.CompilerServices;
using Evvovio.BusinessModel;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Logging;
using Evvovio.Data;
using Evvovio.Security.Model;

namespace Evvovio.Security.Legacy;

/// <summary>
/// An instance keeps query results between GetRights calls, so later calls can reuse them until
/// Invalidate clears them; Dispose only releases the reader-writer lock.
/// </summary>
public sealed class EvvovioRightsProvider : IRightsProvider, IDisposable
{
    /// <summary>
    /// Group id that every user counts as a member of. The cached path adds it to each user's group
    /// set, and the database path matches it directly on GruppeId.
    /// </summary>
    internal const int GruppeJederId = 3;

    // ReSharper disable once InconsistentNaming
    internal static readonly Guid AlleAktenGuid = new("{00000002-0000-0000-0000-000000000000}");
    internal static readonly Guid StandardAktenGuid = new("{00000001-0000-0000-0000-000000000000}");

    private static readonly Serilog.ILogger Log = Serilog.Log.Logger.ForCurrentClass();

    /// <summary>
    /// Every method creates and disposes its own context from this factory, so no context outlives
    /// a single call.
    /// </summary>
    private readonly IDataContextFactory<IEvvovioContext> dataContextFactory;
    /// <summary>
    /// Guards the all-users caches: GetRights fills allUsersRights and gruppenMitglieder while
    /// holding the read lock, and Invalidate resets them under the write lock.
    /// </summary>
    private readonly ReaderWriterLockSlim readerWriterLock = new();

    /// <summary>
    /// Kürzel text to Kurz map used to resolve the NamenAnlegen/NamenÄndern letters and some
    /// Kanzlei defaults. Invalidate swaps in a fresh Lazy so that the next read reloads it from the
    /// database.
    /// </summary>
    private Lazy<Dictionary<string, string>> kanzleiBeziehungen;
    /// <summary>
    /// Materialized entries of all users, used only when LoadAllUsers is true; null means the
    /// entries have not been loaded since the last Invalidate.
    /// </summary>
    private IQueryable<ISecurityRechtEntry>? allUsersRights;
    /// <summary>
    /// All group memberships, loaded together with allUsersRights in the cached path; null means
    /// not loaded yet.
    /// </summary>
    private List<ISachbearbeiterGruppenMitglied>? gruppenMitglieder;
    /// <summary>
    /// ACL ids of security areas with negative Reihung, filled on the first GetRights call.
    /// Invalidate does not reset this field. Rights in these areas get no organizational unit.
    /// </summary>
    private HashSet<Guid>? allgemeineGruppen;

    /// <summary>
    /// Runs two count queries at construction, so creating the provider already needs a working
    /// database.
    /// </summary>
    public EvvovioRightsProvider(IDataContextFactory<IEvvovioContext> dataContextFactory)
    {
        ArgumentGuard.ThrowIfNull(dataContextFactory);
        this.dataContextFactory = dataContextFactory;
        // Only wraps the loader here; the Kürzel table is first queried when KanzleiBeziehungen is
        // read.
        kanzleiBeziehungen = new Lazy<Dictionary<string, string>>(GetKanzleiKürzel);

        using var context = dataContextFactory.CreateContext();
        // Tracking is switched off because the context only runs read-only count queries.
        context.ChangeTracker.TrackEntities = false;
        var countLeserechte = context.Query<ISecurityRechtEntry>().Count(x => x.Recht == (int)DefaultAcr.AlleAkten);
        // Read rights are loaded only while the AlleAkten entry count stays under the limit:
        // 999,999 entries gives true, and 1,000,000 gives false, which filters AlleAkten out of
        // every later query.
        ProvidesReadRights = countLeserechte < 1000000;
        var countRechte = context.Query<ISecurityRechtEntry>().Count();
        // Always starts false whatever the counts are, so GetRights queries per user unless a
        // caller sets the property afterwards; countRechte is only written to the log.
        LoadAllUsers = false;
        Log.Debug("Anzahl Leserechte {anzahl}. Leserechte werden mitgeladen: {LoadReadRights}", countLeserechte, ProvidesReadRights);
        Log.Debug("Anzahl alle Rechte {anzahl}. Rechte von allen Benutzer werden gemeinsam geladen: {LoadAllUsers}", countRechte, LoadAllUsers);
    }

    /// <summary>
    /// Raised by both Invalidate overloads after the caches are reset. The argument holds the
    /// affected user ids, or an empty sequence for everyone.
    /// </summary>
    public event EventHandler<RightsChangedEventArgs>? RightsChanged;

    /// <summary>
    /// When true, GetRights filters a shared in-memory copy of all entries instead of sending a
    /// query per user.
    /// </summary>
    public bool LoadAllUsers { get; set; }

    /// <summary>
    /// When false, entries with the AlleAkten right are dropped on both the cached path and the
    /// database path.
    /// </summary>
    public bool ProvidesReadRights { get; set; }

    /// <summary>
    /// Selects the block in SetKanzleiDefaultRights through an exact, case-sensitive switch. It is
    /// also looked up case-insensitively in each SecurityRecht's semicolon-separated Kanzlei list.
    /// </summary>
    public string? Kanzlei { get; set; }

    private Dictionary<string, string> KanzleiBeziehungen => kanzleiBeziehungen.Value;

    /// <summary>
    /// Clears the caches under the write lock and raises the event only after the lock is released.
    /// ReaderWriterLockSlim rejects recursion by default, so a handler calling GetRights while the
    /// write lock is still held would throw.
    /// </summary>
    public void Invalidate()
    {
        using (readerWriterLock.WriteLock())
        {
            allUsersRights = null;
            // A new Lazy replaces the old one, because an already evaluated Lazy cannot be reset.
            kanzleiBeziehungen = new Lazy<Dictionary<string, string>>(GetKanzleiKürzel);
            gruppenMitglieder = null;
        }
        // An empty id list signals that all users are affected.
        RightsChanged?.Invoke(this, new RightsChangedEventArgs(Enumerable.Empty<object?>()));
    }

    /// <summary>
    /// Resets exactly the same shared caches as the parameterless overload, because they hold data
    /// for every user; only the event argument names this one user.
    /// </summary>
    public void Invalidate(object userId)
    {
        using (readerWriterLock.WriteLock())
        {
            allUsersRights = null;
            kanzleiBeziehungen = new Lazy<Dictionary<string, string>>(GetKanzleiKürzel);
            gruppenMitglieder = null;
        }
        RightsChanged?.Invoke(this, new RightsChangedEventArgs(new[] { userId }));
    }

    /// <summary>
    /// Collects the user's entries, skips those limited to other customers and those with neither
    /// Deny nor Allow set, and maps each remaining right id through the switch into typed rights.
    /// Three post-processing steps then append entries that do not depend on the user's rows.
    /// </summary>
    public RightsSet GetRights(object userId)
    {
        // The context stays open until the method returns. The database path's query is enumerated
        // lazily in the foreach below, so it must run inside this method.
        using var context = dataContextFactory.CreateContext();
        context.ChangeTracker.TrackEntities = false;

        // Loaded once per instance with ??= and kept afterwards;
        // GetOrganizationalUnitForCustomFileGroup relies on it being non-null.
        allgemeineGruppen ??= context
            .SecurityBereiche
            .Where(x => x.Reihung < 0)
            .Select(x => x.ACLID)
            .ToHashSet();
#pragma warning disable CA1508
        // The user id must be a string Kürzel; any other runtime type throws InvalidCastException
        // at this cast.
        var userKürzel = (string)userId;
#pragma warning restore CA1508

        IQueryable<ISecurityRechtEntry> rechteVonZugriffEntries;
        // The cached path trades memory for fewer queries when many users are resolved.
        if (LoadAllUsers)
        {
            using (readerWriterLock.ReadLock())
            {
                // The entries are copied with ToList, so they outlive the context that loaded
                // them. AsQueryable then gives both paths the same type for the filtering below.
                if (allUsersRights is null)
                {
                    IQueryable<ISecurityRechtEntry> query = context.Query<ISecurityRechtEntry>();
                    if (!ProvidesReadRights)
                    {
                        query = query.Where(x => x.Recht != (int)DefaultAcr.AlleAkten);
                    }
                    allUsersRights = query.ToList().AsQueryable();
                }

                // Memberships are cached the same way and are matched against userKürzel in
                // memory.
                gruppenMitglieder ??= context.Query<ISachbearbeiterGruppenMitglied>().ToList();
                var gruppenIds = gruppenMitglieder.Where(x => x.Sachbearbeiter == userKürzel).Select(x => x.GruppeId)
                    .ToHashSet();
                // Example: a user in groups 5 and 7 ends up with the set {5, 7, 3}, so entries for
                // the everyone group also match.
                gruppenIds.Add(GruppeJederId);
                // Entries with a null GruppeId can only match through their own Sachbearbeiter
                // value.
                rechteVonZugriffEntries =
                    allUsersRights.Where(x => x.Sachbearbeiter == userKürzel || (x.GruppeId != null && gruppenIds.Contains(x.GruppeId.Value)));
            }
        }
        else
        {
            // Same three conditions as the cached path, here translated into a database query
            // through the Gruppe navigation; rows whose Gruppe is null can still match through the
            // first two conditions.
            rechteVonZugriffEntries = context.Query<ISecurityRechtEntry>().Where(x => x.Sachbearbeiter == userKürzel ||
                x.GruppeId == GruppeJederId ||
                x.Gruppe!.Mitglieder.Any(m => m.Sachbearbeiter == userKürzel)); // kürzel=userid or alle
            if (!ProvidesReadRights)
            {
                rechteVonZugriffEntries = rechteVonZugriffEntries.Where(x => x.Recht != (int)DefaultAcr.AlleAkten);
            }
        }

        // Collects the right ids restricted to customers other than the current Kanzlei. Example:
        // a Kanzlei column "A;B" with Kanzlei "b" is a match and stays usable, while "C" puts that
        // id in the set. If Kanzlei is null, no list matches, so every right with a non-empty list
        // lands here.
        var rechteAndererKunden = context.SecurityRechte
            .Where(x => string.IsNullOrEmpty(x.Kanzlei) == false)
            .ToList()
            .Where(x => !x.Kanzlei!.Split(";").Contains(Kanzlei, StringComparer.OrdinalIgnoreCase))
            .Select(x => x.RechtId)
            .ToHashSet();

        var rights = new RightsSet();

        // Each matching entry is handled on its own, so one right id can yield several entries,
        // such as an Allow for a group and a Deny for the user.
        foreach (var recht in rechteVonZugriffEntries)
        {
            // These ids are not mapped per user; AllowRightsOfOtherCustomers grants them to
            // anybody after the loop.
            if (rechteAndererKunden.Contains(recht.Recht!.NotNull()))
            {
                continue; // sind nur für andere Kunden gültig 
            }

            // Entries with neither Verweigern nor Zulassen set carry no decision and are skipped.
            // The Create helpers repeat this check, so their null branch is not reached from here.
            var state = GetState(recht);
            if (state is null)
            {
                continue; // keine berechtigung da
            }

            // Ids that are not defined in Evvovio3Rechte fall into default. There ToString yields
            // the number, which matches none of the name prefixes, so they end up as action
            // rights.
            var evvovioRecht = (Evvovio3Rechte)recht.Recht.NotNull();
            // Fully qualified enum member names, so the condition text compares ITermin.Art
            // against TerminArt.Frist or TerminArt.Wiedervorlage by full name.
            var fristArt = $"{typeof(TerminArt).FullName}.Frist";
            var wiedervorlageArt = $"{typeof(TerminArt).FullName}.Wiedervorlage";

            // Maps each legacy right id to typed rights. Most cases produce one entry, and the
            // entry's Allow or Deny comes from the same row.
            switch (evvovioRecht)
            {
                // Viewing a file grants read access to the file and all its dependent types, and
                // also grants full create, write and delete on IVorerfassteRechnung.
                case Evvovio3Rechte.AktSehen:
                    CreateDataRight<IAkt>(rights, recht, DataAction.Read);
                    // volle Sichtbarkeit
                    CreateDataRight<ITermin>(rights, recht, DataAction.Read);
                    CreateDataRight<IDokument>(rights, recht, DataAction.Read);
                    CreateDataRight<ILeistung>(rights, recht, DataAction.Read);
                    CreateDataRight<IBetreibung>(rights, recht, DataAction.Read);
                    CreateDataRight<IForderung>(rights, recht, DataAction.Read);
                    CreateDataRight<IZahlung>(rights, recht, DataAction.Read);
                    CreateDataRight<IVorerfassteRechnung>(rights, recht, DataAction.Read | DataAction.Create | DataAction.Write | DataAction.Delete);
                    CreateDataRight<ITitel>(rights, recht, DataAction.Read);
                    CreateDataRight<IAktZusatz>(rights, recht, DataAction.Read);
                    CreateDataRight<IAktFreiesFeld>(rights, recht, DataAction.Read);
                    break;

                case Evvovio3Rechte.AktBeteilLöschen:
                    // SetDefaultFieldRights adds a Deny for anybody on this same field, which sits
                    // alongside the right added here.
                    CreateFieldRight<IAkt>(rights, recht, nameof(IAkt.Beteiligte), FieldAction.Execute);
                    break;

                case Evvovio3Rechte.AktenBerBeteil:
                    // Grants read and write on Beteiligte but not Execute, which has its own
                    // right, AktBeteilLöschen.
                    CreateFieldRight<IAkt>(rights, recht, nameof(IAkt.Beteiligte), FieldAction.Read | FieldAction.Write);
                    break;

                case Evvovio3Rechte.AktenÄndern:
                    CreateDataRight<IAkt>(rights, recht, DataAction.Write);
                    CreateDataRight<IAktZusatz>(rights, recht, DataAction.Write);
                    break;

                case Evvovio3Rechte.AktÄndern2:
                    //“disable editing”
                    CreateFieldRight<IAkt>(rights, recht, nameof(IAkt.Status), FieldAction.Write, $"x => x.{nameof(IAkt.Status)}==\"OFF\"");
                    break;

                case Evvovio3Rechte.AktenÄndernFeld2:
                    // The field path reaches the free field through the Felder member instead of a
                    // direct property.
                    CreateFieldRight<IAkt>(rights, recht, $"{nameof(IAkt.Felder)}.FreiesFeld2", FieldAction.Write);
                    break;

                case Evvovio3Rechte.AktenNeu:
                    CreateDataRight<IAkt>(rights, recht, DataAction.Create);
                    break;

                case Evvovio3Rechte.AktenDrucken:
                    CreateDataRight<IAkt>(rights, recht, DataAction.Execute);
                    break;

                case Evvovio3Rechte.AktenLöschen:
                    CreateDataRight<IAkt>(rights, recht, DataAction.Delete);
                    break;

                case Evvovio3Rechte.AktenErledigen:
                    // Setting ErledigtDatum is the completion action, so it is modelled as a field
                    // write rather than a data right.
                    CreateFieldRight<IAkt>(rights, recht, nameof(IAkt.ErledigtDatum), FieldAction.Write);
                    break;

                case Evvovio3Rechte.AktenAzMemo1:
                    CreateFieldRight<IAktZusatz>(rights, recht, nameof(IAktZusatz.Memo1), FieldAction.Write);
                    break;

                case Evvovio3Rechte.AktenAzMemo2:
                    CreateFieldRight<IAktZusatz>(rights, recht, nameof(IAktZusatz.Memo2), FieldAction.Write);
                    break;

                case Evvovio3Rechte.AktenAzMemo3:
                    CreateFieldRight<IAktZusatz>(rights, recht, nameof(IAktZusatz.Memo3), FieldAction.Write);
                    break;

                case Evvovio3Rechte.LeistungÄndern:
                    CreateDataRight<ILeistung>(rights, recht, DataAction.Write);
                    break;

                case Evvovio3Rechte.LeistungÄndernSB:
                    // Writes are limited to services that the user created or whose first
                    // Sachbearbeiter is the user. The Kürzel is placed inside quotes in the
                    // condition text.
                    CreateDataRight<ILeistung>(rights, recht, DataAction.Write, $"x=>x.{nameof(ILeistung.BearbeitungsInfo)}.ErstelltVon == \"{userKürzel}\" || x.{nameof(ILeistung.Sachbearbeiter)}.FirstOrDefault()?.{nameof(ILeistungSachbearbeiter.Sachbearbeiter)} == \"{userKürzel}\"");
                    break;

                case Evvovio3Rechte.LeistungÄndernSB3:
                    // Same ownership test as LeistungÄndernSB, plus a creation date less than 3
                    // days back. DateTime.Now is part of the condition text, so it is read
                    // whenever the condition is evaluated, not here.
                    CreateDataRight<ILeistung>(rights, recht, DataAction.Write, $"x=>(x.{nameof(ILeistung.BearbeitungsInfo)}.ErstelltVon == \"{userKürzel}\" || x.{nameof(ILeistung.Sachbearbeiter)}.FirstOrDefault()?.{nameof(ILeistungSachbearbeiter.Sachbearbeiter)} == \"{userKürzel}\") && x.{nameof(ILeistung.BearbeitungsInfo)}.ErstelltAm > System.DateTime.Now.AddDays(-3)");
                    break;

                case Evvovio3Rechte.LeistungÄndernSB14:
                    // Same as the 3-day variant, but with a 14-day window.
                    CreateDataRight<ILeistung>(rights, recht, DataAction.Write, $"x=>(x.{nameof(ILeistung.BearbeitungsInfo)}.ErstelltVon == \"{userKürzel}\" || x.{nameof(ILeistung.Sachbearbeiter)}.FirstOrDefault()?.{nameof(ILeistungSachbearbeiter.Sachbearbeiter)} == \"{userKürzel}\") && x.{nameof(ILeistung.BearbeitungsInfo)}.ErstelltAm > System.DateTime.Now.AddDays(-14)");
                    break;

                case Evvovio3Rechte.LeistungLöschen:
                    CreateDataRight<ILeistung>(rights, recht, DataAction.Delete);
                    break;

                case Evvovio3Rechte.LeistungLöschenSB3:
                    // The delete variants mirror the write variants: ownership combined with a
                    // 3-day or 14-day window, or ownership alone below.
                    CreateDataRight<ILeistung>(rights, recht, DataAction.Delete, $"x=>(x.{nameof(ILeistung.BearbeitungsInfo)}.ErstelltVon == \"{userKürzel}\" || x.{nameof(ILeistung.Sachbearbeiter)}.FirstOrDefault()?.{nameof(ILeistungSachbearbeiter.Sachbearbeiter)} == \"{userKürzel}\") && x.{nameof(ILeistung.BearbeitungsInfo)}.ErstelltAm > System.DateTime.Now.AddDays(-3)");
                    break;

                case Evvovio3Rechte.LeistungLöschenSB14:
                    CreateDataRight<ILeistung>(rights, recht, DataAction.Delete, $"x=>(x.{nameof(ILeistung.BearbeitungsInfo)}.ErstelltVon == \"{userKürzel}\" || x.{nameof(ILeistung.Sachbearbeiter)}.FirstOrDefault()?.{nameof(ILeistungSachbearbeiter.Sachbearbeiter)} == \"{userKürzel}\") && x.{nameof(ILeistung.BearbeitungsInfo)}.ErstelltAm > System.DateTime.Now.AddDays(-14)");
                    break;

                case Evvovio3Rechte.LeistungLöschenSB:
                    CreateDataRight<ILeistung>(rights, recht, DataAction.Delete, $"x=>x.{nameof(ILeistung.BearbeitungsInfo)}.ErstelltVon == \"{userKürzel}\" || x.{nameof(ILeistung.Sachbearbeiter)}.FirstOrDefault()?.{nameof(ILeistungSachbearbeiter.Sachbearbeiter)} == \"{userKürzel}\"");
                    break;

                case Evvovio3Rechte.LeistungAktzuordnungÄndern:
                    CreateFieldRight<ILeistung>(rights, recht, nameof(ILeistung.Akt), FieldAction.Write);
                    break;

                case Evvovio3Rechte.LeistungÄndernBA:
                    // Barauslagen gets Read, Write and Execute together; the same three actions
                    // appear in a Kanzlei default deny.
                    CreateFieldRight<ILeistung>(rights, recht, nameof(ILeistung.Barauslagen), FieldAction.Read | FieldAction.Write | FieldAction.Execute);
                    break;

                case Evvovio3Rechte.LeistungÄndernKN:
                    // Matches LeistungKurz prefixes POST, KNFEE or KNEEE regardless of case;
                    // SetKanzleiDefaultRights repeats this exact condition as a deny.
                    CreateDataRight<ILeistung>(rights, recht, DataAction.Write,
                        $"x=>x.{nameof(ILeistung.LeistungKurz)}.StartsWith(\"POST\", System.StringComparison.OrdinalIgnoreCase) || x.{nameof(ILeistung.LeistungKurz)}.StartsWith(\"KNFEE\", System.StringComparison.OrdinalIgnoreCase) || x.{nameof(ILeistung.LeistungKurz)}.StartsWith(\"KNEEE\", System.StringComparison.OrdinalIgnoreCase)");
                    break;

                case Evvovio3Rechte.LeistungÄndernAbGer:
                    // Limited to services that already have a DatumAbrechnung value.
                    CreateDataRight<ILeistung>(rights, recht, DataAction.Write, $"x=>x.{nameof(ILeistung.DatumAbrechnung)}.HasValue");
                    break;

                case Evvovio3Rechte.MenAktInh_Leistungen:
                    // The MenAktInh_ rights map to create rights on their target type.
                    CreateDataRight<ILeistung>(rights, recht, DataAction.Create);
                    break;

                case Evvovio3Rechte.FristÄndern:
                    // The Frist cases all share one condition, so they apply only to terms of that
                    // kind.
                    CreateDataRight<ITermin>(rights, recht, DataAction.Write, $"x => x.{nameof(ITermin.Art)} == {fristArt}");
                    break;

                case Evvovio3Rechte.FristAktzuordnungÄndern:
                    CreateFieldRight<ITermin>(rights, recht, nameof(ITermin.Akt), FieldAction.Write, $"x => x.{nameof(ITermin.Art)} == {fristArt}");
                    break;

                case Evvovio3Rechte.FristLöschen:
                    CreateDataRight<ITermin>(rights, recht, DataAction.Delete, $"x => x.{nameof(ITermin.Art)} == {fristArt}");
                    break;

                case Evvovio3Rechte.WiedervorlageAktzuordnungÄndern:
                    CreateFieldRight<ITermin>(rights, recht, nameof(ITermin.Akt), FieldAction.Write, $"x => x.{nameof(ITermin.Art)} == {wiedervorlageArt}");
                    break;

                case Evvovio3Rechte.WiedervorlageLöschen:
                    CreateDataRight<ITermin>(rights, recht, DataAction.Delete, $"x => x.{nameof(ITermin.Art)} == {wiedervorlageArt}");
                    break;

                case Evvovio3Rechte.WiedervorlageÄndern:
                    CreateDataRight<ITermin>(rights, recht, DataAction.Write, $"x => x.{nameof(ITermin.Art)} == {wiedervorlageArt}");
                    break;

                case Evvovio3Rechte.TerminAktzuordnungÄndern:
                    // Terms that are neither Wiedervorlage nor Frist, so the three families of
                    // Termin cases cover every Art without overlap.
                    CreateFieldRight<ITermin>(rights, recht, nameof(ITermin.Akt), FieldAction.Write,
                        $"x => x.{nameof(ITermin.Art)} != {wiedervorlageArt} && x.{nameof(ITermin.Art)} != {fristArt}");
                    break;

                case Evvovio3Rechte.TerminÄndern:
                    CreateDataRight<ITermin>(rights, recht, DataAction.Write, $"x => x.{nameof(ITermin.Art)} != {wiedervorlageArt} && x.{nameof(ITermin.Art)} != {fristArt}");
                    break;

                case Evvovio3Rechte.TerminLöschen:
                    CreateDataRight<ITermin>(rights, recht, DataAction.Delete, $"x => x.{nameof(ITermin.Art)} != {wiedervorlageArt} && x.{nameof(ITermin.Art)} != {fristArt}");
                    break;

                case Evvovio3Rechte.TerminDrucken:
                    // Printing is modelled as the Execute action, the same as AktenDrucken.
                    CreateDataRight<ITermin>(rights, recht, DataAction.Execute);
                    break;

                case Evvovio3Rechte.TerminErstellen:
                    CreateDataRight<ITermin>(rights, recht, DataAction.Create);
                    break;

                //Einnahmen
                case Evvovio3Rechte.TitelLöschen:
                    CreateDataRight<ITitel>(rights, recht, DataAction.Delete);
                    break;

                case Evvovio3Rechte.TitelÄndern:
                    CreateDataRight<ITitel>(rights, recht, DataAction.Write);
                    break;

                case Evvovio3Rechte.MenAktInh_Titel:
                    CreateDataRight<ITitel>(rights, recht, DataAction.Create);
                    break;

                case Evvovio3Rechte.MenAktInh_ZahlungsEingang:
                    CreateDataRight<IZahlung>(rights, recht, DataAction.Create);
                    break;

                case Evvovio3Rechte.ZahlungÄndern:
                    CreateDataRight<IZahlung>(rights, recht, DataAction.Write);
                    break;

                case Evvovio3Rechte.ZahlungLöschen:
                    CreateDataRight<IZahlung>(rights, recht, DataAction.Delete);
                    break;

                case Evvovio3Rechte.BetreibungErstellen:
                    CreateDataRight<IBetreibung>(rights, recht, DataAction.Create);
                    break;

                case Evvovio3Rechte.BetreibungÄndern:
                    CreateDataRight<IBetreibung>(rights, recht, DataAction.Write);
                    break;

                case Evvovio3Rechte.BetreibungLöschen:
                    CreateDataRight<IBetreibung>(rights, recht, DataAction.Delete);
                    break;

                case Evvovio3Rechte.BetreibungAktzuordnungÄndern:
                    CreateFieldRight<IBetreibung>(rights, recht, nameof(IBetreibung.Akt), FieldAction.Write);
                    break;

                case Evvovio3Rechte.MenAktInh_Forderung:
                    CreateDataRight<IForderung>(rights, recht, DataAction.Create);
                    break;

                case Evvovio3Rechte.ForderungÄndern:
                    CreateDataRight<IForderung>(rights, recht, DataAction.Write);
                    break;

                case Evvovio3Rechte.ForderungLöschen:
                    CreateDataRight<IForderung>(rights, recht, DataAction.Delete);
                    break;

                case Evvovio3Rechte.DVÄndern:
                    CreateDataRight<IDokument>(rights, recht, DataAction.Write);
                    break;

                case Evvovio3Rechte.DVAktzuordnungÄndern:
                    CreateFieldRight<IDokument>(rights, recht, nameof(IDokument.Akt), FieldAction.Write);
                    break;

                case Evvovio3Rechte.DVErledigen:
                    CreateFieldRight<IDokument>(rights, recht, nameof(IDokument.ErledigtDatum), FieldAction.Write);
                    break;

                case Evvovio3Rechte.DVLöschen:
                    CreateDataRight<IDokument>(rights, recht, DataAction.Delete);
                    break;

                //Offene Posten
                case Evvovio3Rechte.OffPostNeu:
                    CreateDataRight<IOffenerPosten>(rights, recht, DataAction.Create);
                    break;

                case Evvovio3Rechte.OffPostÄndern:
                    // Changing and deleting open items is allowed only while Rechnungsnummer1 is
                    // empty.
                    CreateDataRight<IOffenerPosten>(rights, recht, DataAction.Write, $"x => string.IsNullOrEmpty(x.{nameof(IOffenerPosten.Rechnungsnummer1)})");
                    break;

                case Evvovio3Rechte.OffPostLösch:
                    CreateDataRight<IOffenerPosten>(rights, recht, DataAction.Delete, $"x => string.IsNullOrEmpty(x.{nameof(IOffenerPosten.Rechnungsnummer1)})");
                    break;

                case Evvovio3Rechte.OffPostÄndernReNr:
                    //“edit bill number”
                    CreateDataRight<IOffenerPosten>(rights, recht, DataAction.Write | DataAction.Delete, $"x => !string.IsNullOrEmpty(x.{nameof(IOffenerPosten.Rechnungsnummer1)})");
                    break;

                case Evvovio3Rechte.Benutzerverwaltung:
                    // User administration covers both users and groups.
                    CreateDataRight<ISachbearbeiter>(rights, recht, DataAction.Admin);
                    CreateDataRight<ISachbearbeiterGruppe>(rights, recht, DataAction.Admin);
                    break;

                case Evvovio3Rechte.TabellenWartenStundensätze:
                    CreateDataRight<IStundensatz>(rights, recht, DataAction.Admin);
                    break;

                case Evvovio3Rechte.NamenNeu:
                    CreateDataRight<IPerson>(rights, recht, DataAction.Create);
                    break;

                case Evvovio3Rechte.NamenÄndern:
                    CreateDataRight<IPerson>(rights, recht, DataAction.Write);
                    break;

                case Evvovio3Rechte.NamenLöschen:
                    CreateDataRight<IPerson>(rights, recht, DataAction.Delete);
                    break;

                case Evvovio3Rechte.NamenInternÄndernLöschen:
                    // edit and delete internals
                    CreateDataRight<IPerson>(rights, recht, DataAction.Write | DataAction.Delete, $"x => x.{nameof(IPerson.NKurz)}.StartsWith(\"RA-\") || x.{nameof(IPerson.NKurz)} == \"RA\"");
                    break;

                case Evvovio3Rechte.KlientenStatusÄndern:
                    // edit client status
                    CreateDataRight<IPersonFreiesFeld>(rights, recht, DataAction.Admin, $"x => x.{nameof(IPersonFreiesFeld.RelName)} == \"Klienten-Status\"");
                    break;

                case Evvovio3Rechte.PersonUIDÄndern:
                    CreateFieldRight<IPerson>(rights, recht, nameof(IPerson.UstID), FieldAction.Write);
                    break;

                case Evvovio3Rechte.BillingStatApproved:
                    // Each BillingStat case allows or denies a single Status value, and only on
                    // documents of type HonorarEntwurf.
                    CreateFieldValueRight<IDokument>(rights, recht, nameof(IDokument.Status), $"x => x.{nameof(IDokument.DokumentArt)} == {typeof(DokumentArt).FullName}.{nameof(DokumentArt.HonorarEntwurf)}", "AP");
                    break;

                case Evvovio3Rechte.BillingStatCorrection:
                    CreateFieldValueRight<IDokument>(rights, recht, nameof(IDokument.Status), $"x => x.{nameof(IDokument.DokumentArt)} == {typeof(DokumentArt).FullName}.{nameof(DokumentArt.HonorarEntwurf)}", "COR");
                    break;

                case Evvovio3Rechte.BillingStatDone:
                    CreateFieldValueRight<IDokument>(rights, recht, nameof(IDokument.Status), $"x => x.{nameof(IDokument.DokumentArt)} == {typeof(DokumentArt).FullName}.{nameof(DokumentArt.HonorarEntwurf)}", "E");
                    break;

                case Evvovio3Rechte.BillingStatOnHold:
                    CreateFieldValueRight<IDokument>(rights, recht, nameof(IDokument.Status), $"x => x.{nameof(IDokument.DokumentArt)} == {typeof(DokumentArt).FullName}.{nameof(DokumentArt.HonorarEntwurf)}", "OH");
                    break;

                case Evvovio3Rechte.BillingStatUnchecked:
                    CreateFieldValueRight<IDokument>(rights, recht, nameof(IDokument.Status), $"x => x.{nameof(IDokument.DokumentArt)} == {typeof(DokumentArt).FullName}.{nameof(DokumentArt.HonorarEntwurf)}", "UN");
                    break;

                default:
                    // FF & KNEW
                    var rechtName = evvovioRecht.ToString();
                    // FF rights name a free field. The assignment follows the same
                    // empty-Sachbearbeiter rule that the other helpers use.
                    if (rechtName.StartsWith("FF", StringComparison.Ordinal))
                    {
                        var assignedTo = string.IsNullOrEmpty(recht.Sachbearbeiter) ? Assignee.Everyone : Assignee.CurrentUser;
                        CreateFreiesFeldRight(rights, state.NotNull(), evvovioRecht, recht.SecurityBereichId, assignedTo);
                    }
                    else if (rechtName.StartsWith("NamenAnlegen", StringComparison.Ordinal))
                    {
                        // "NamenAnlegen" has 12 characters, so index 12 is the letter after the
                        // prefix. A name ending in that letter looks it up in the Kürzel map,
                        // which ignores case. If the letter is missing from the map, no right is
                        // added.
                        if (KanzleiBeziehungen.TryGetValue(rechtName[12].ToString(), out var beziehung))
                        {
                            CreateDataRight<IPerson>(rights, recht, DataAction.Create, $"x => x.{nameof(IPerson.BeziehungKanzlei)} == \"{beziehung}\"");
                        }
                    }
                    else if (rechtName.StartsWith("NamenÄndern", StringComparison.Ordinal))
                    {
                        // "NamenÄndern" has 11 characters, so index 11 is the letter that follows;
                        // the rest works as for NamenAnlegen.
                        if (KanzleiBeziehungen.TryGetValue(rechtName[11].ToString(), out var beziehung))
                        {
                            CreateDataRight<IPerson>(rights, recht, DataAction.Write, $"x => x.{nameof(IPerson.BeziehungKanzlei)} == \"{beziehung}\"");
                        }
                    }
                    else if (rechtName.StartsWith("Pgm", StringComparison.OrdinalIgnoreCase))
                    {
                        // Visual rights use the enum name as their id, whereas action rights use
                        // the numeric value.
                        rights.VisualRights.Add(new VisualRight
                        {
                            Id = rechtName,
                            State = state.NotNull(),
                            OrganizationalUnitId = GetOrganizationalUnit(recht),
                            AssignedTo = !string.IsNullOrEmpty(recht.Sachbearbeiter) ? Assignee.CurrentUser : Assignee.Everyone
                        });
                    }
                    else
                    {
                        rights.ActionRights.Add(new ActionRight
                        {
                            Id = (int)evvovioRecht,
                            State = state.NotNull(),
                            OrganizationalUnitId = GetOrganizationalUnit(recht),
                            AssignedTo = !string.IsNullOrEmpty(recht.Sachbearbeiter) ? Assignee.CurrentUser : Assignee.Everyone
                        });
                    }

                    break;
            }
        }

        // These run after all user entries have been processed. They add fixed field denials, the
        // other-customer allows and the Kanzlei-specific defaults, in this order.
        SetDefaultFieldRights(rights);
        AllowRightsOfOtherCustomers(rights, rechteAndererKunden);
        SetKanzleiDefaultRights(rights);

        return rights;
    }

    /// <summary>
    /// Only the lock holds unmanaged resources; the contexts are disposed inside each method.
    /// </summary>
    public void Dispose()
    {
        readerWriterLock.Dispose();
    }

    /// <summary>
    /// Verweigern is checked first, so an entry with both flags set gives Deny. Null or false on
    /// both gives null.
    /// </summary>
    private static RightState? GetState(ISecurityRechtEntry entry)
    {
        if (entry.Verweigern == true)
        {
            return RightState.Deny;
        }

        if (entry.Zulassen == true)
        {
            return RightState.Allow;
        }

        return null;
    }

    /// <summary>
    /// Turns each id restricted to another customer into an Allow for anybody with no unit: Pgm
    /// names become visual rights and all others become action rights. As a result, these rights
    /// are not blocked for users of the current Kanzlei.
    /// </summary>
    private static void AllowRightsOfOtherCustomers(RightsSet rights, IEnumerable<int> rechteAndererKunden)
    {
        foreach (var rechtId in rechteAndererKunden)
        {
            var recht = (Evvovio3Rechte)rechtId;
            var rechtName = recht.ToString();

            if (rechtName.StartsWith("Pgm", StringComparison.OrdinalIgnoreCase))
            {
                rights.VisualRights.Add(new VisualRight
                {
                    Id = rechtName,
                    State = RightState.Allow,
                    OrganizationalUnitId = null,
                    AssignedTo = Assignee.Anybody
                });
            }
            else
            {
                rights.ActionRights.Add(new ActionRight
                {
                    Id = (int)recht,
                    State = RightState.Allow,
                    OrganizationalUnitId = null,
                    AssignedTo = Assignee.Anybody
                });
            }
        }
    }

    /// <summary>
    /// Adds a fixed set of Deny entries for anybody. Each entry covers a field that a right in the
    /// switch can grant. It also allows anybody to create documents. None of these entries depend
    /// on the user's rows.
    /// </summary>
    private static void SetDefaultFieldRights(RightsSet rights)
    {
        rights.FieldRights.Add(new FieldRight
        {
            Type = nameof(IAkt),
            FieldName = nameof(IAkt.Beteiligte),
            Action = FieldAction.Read | FieldAction.Write | FieldAction.Execute,
            State = RightState.Deny,
            AssignedTo = Assignee.Anybody
        });

        rights.FieldRights.Add(new FieldRight
        {
            Type = nameof(IAkt),
            FieldName = nameof(IAkt.ErledigtDatum),
            Action = FieldAction.Write,
            State = RightState.Deny,
            AssignedTo = Assignee.Anybody
        });

        rights.FieldRights.Add(new FieldRight
        {
            Type = nameof(IAktZusatz),
            FieldName = nameof(IAktZusatz.Memo1),
            Action = FieldAction.Write,
            State = RightState.Deny,
            AssignedTo = Assignee.Anybody
        });

        rights.FieldRights.Add(new FieldRight
        {
            Type = nameof(IAktZusatz),
            FieldName = nameof(IAktZusatz.Memo2),
            Action = FieldAction.Write,
            State = RightState.Deny,
            AssignedTo = Assignee.Anybody
        });

        rights.FieldRights.Add(new FieldRight
        {
            Type = nameof(IAktZusatz),
            FieldName = nameof(IAktZusatz.Memo3),
            Action = FieldAction.Write,
            State = RightState.Deny,
            AssignedTo = Assignee.Anybody
        });

        rights.FieldRights.Add(new FieldRight
        {
            Type = nameof(ILeistung),
            FieldName = nameof(ILeistung.Akt),
            Action = FieldAction.Write,
            State = RightState.Deny,
            AssignedTo = Assignee.Anybody
        });

        rights.FieldRights.Add(new FieldRight
        {
            Type = nameof(ITermin),
            FieldName = nameof(ITermin.Akt),
            Action = FieldAction.Write,
            State = RightState.Deny,
            AssignedTo = Assignee.Anybody
        });

        rights.FieldRights.Add(new FieldRight
        {
            Type = nameof(IBetreibung),
            FieldName = nameof(IBetreibung.Akt),
            Action = FieldAction.Write,
            State = RightState.Deny,
            AssignedTo = Assignee.Anybody
        });

        rights.FieldRights.Add(new FieldRight
        {
            Type = nameof(IDokument),
            FieldName = nameof(IDokument.Akt),
            Action = FieldAction.Write,
            State = RightState.Deny,
            AssignedTo = Assignee.Anybody
        });

        rights.FieldRights.Add(new FieldRight
        {
            Type = nameof(IDokument),
            FieldName = nameof(IDokument.ErledigtDatum),
            Action = FieldAction.Write,
            State = RightState.Deny,
            AssignedTo = Assignee.Anybody
        });

        // This is the only Allow among the defaults.
        rights.DataRights.Add(new DataRight
        {
            Type = nameof(IDokument),
            Action = DataAction.Create,
            State = RightState.Allow,
            AssignedTo = Assignee.Anybody
        });
    }

    /// <summary>
    /// The Type is the short interface name, such as "IAkt", which matches the nameof values used
    /// for the fixed default rights. The unit and the assignee come from the entry.
    /// </summary>
    private void CreateDataRight<T>(RightsSet rightsSet, ISecurityRechtEntry securityRecht, DataAction action, string? condition = null)
    {
        var state = GetState(securityRecht);

        if (state is null)
        {
            return; // keine berechtigung da
        }

        var organizationalUnit = GetOrganizationalUnit(securityRecht);

        rightsSet.DataRights.Add(new DataRight
        {
            Action = action,
            Type = typeof(T).Name,
            OrganizationalUnitId = organizationalUnit,
            State = state.NotNull(),
            Condition = condition,
            AssignedTo = !string.IsNullOrEmpty(securityRecht.Sachbearbeiter) ? Assignee.CurrentUser : Assignee.Everyone
        });
    }

    /// <summary>
    /// Works the same way as CreateDataRight, but adds a FieldRight that also carries the field
    /// name or path.
    /// </summary>
    private void CreateFieldRight<T>(RightsSet rightsSet, ISecurityRechtEntry securityRecht, string fieldName, FieldAction action, string? condition = null)
    {
        var state = GetState(securityRecht);

        if (state is null)
        {
            return; // keine berechtigung da
        }

        var organizationalUnit = GetOrganizationalUnit(securityRecht);

        rightsSet.FieldRights.Add(new FieldRight
        {
            Action = action,
            Type = typeof(T).Name,
            FieldName = fieldName,
            OrganizationalUnitId = organizationalUnit,
            State = state.NotNull(),
            Condition = condition,
            AssignedTo = !string.IsNullOrEmpty(securityRecht.Sachbearbeiter) ? Assignee.CurrentUser : Assignee.Everyone
        });
    }

    /// <summary>
    /// The params values are collected into a set, so several status values could share one right;
    /// every caller here passes one value.
    /// </summary>
    private void CreateFieldValueRight<T>(RightsSet rightsSet, ISecurityRechtEntry securityRecht, string fieldName, string condition, params string[] values)
    {
        var state = GetState(securityRecht);

        if (state is null)
        {
            return; // keine berechtigung da
        }

        var organizationalUnit = GetOrganizationalUnit(securityRecht);

        rightsSet.FieldValueRights.Add(new FieldValueRight
        {
            Type = typeof(T).Name,
            FieldName = fieldName,
            OrganizationalUnitId = organizationalUnit,
            State = state.NotNull(),
            Condition = condition,
            AssignedTo = !string.IsNullOrEmpty(securityRecht.Sachbearbeiter) ? Assignee.CurrentUser : Assignee.Everyone,
            Values = values.ToHashSet()
        });
    }

    /// <summary>
    /// Replaces "__" with "/" and "_" with " " in the enum name and then strips the prefix.
    /// Example: FFAktRevision__Akt_freigegeben becomes "FFAktRevision/Akt freigegeben", and the
    /// condition then compares RelName with "Revision/Akt freigegeben". The default null orga stays
    /// null.
    /// </summary>
    private void CreateFreiesFeldRight(RightsSet rightsSet, RightState state, Evvovio3Rechte evvovioRecht, Guid? orga = null,
        Assignee assignee = Assignee.Anybody)
    {
        orga = GetOrganizationalUnitForCustomFileGroup(orga);

        var rechtName = evvovioRecht.ToString();
        // The double underscore is replaced first; otherwise the single-underscore pass would turn
        // it into two spaces.
        rechtName = rechtName
            .Replace("__", "/", StringComparison.Ordinal)
            .Replace("_", " ", StringComparison.Ordinal);

        DataRight? dataRight = null;
        // FFAkt and FFNam strip 5 characters and use an exact match on RelName.
        if (rechtName.StartsWith("FFAkt", StringComparison.Ordinal))
        {
            // Exakt gleicher Name, only IAktFreiesFeld
            dataRight = new DataRight
            {
                Type = nameof(IAktFreiesFeld),
                Action = DataAction.Admin,
                State = state,
                OrganizationalUnitId = orga,
                Condition = $"x => x.{nameof(IAktFreiesFeld.RelName)} == \"{rechtName[5..]}\""
            };
        }
        else if (rechtName.StartsWith("FFEAkt", StringComparison.Ordinal))
        {
            // Alle welche mit gleichem Namen beginnen, only IAktFreiesFeld
            dataRight = new DataRight
            {
                Type = nameof(IAktFreiesFeld),
                Action = DataAction.Admin,
                State = state,
                OrganizationalUnitId = orga,
                Condition = $"x => x.{nameof(IAktFreiesFeld.RelName)}?.StartsWith(\"{rechtName[6..]}\", {typeof(StringComparison).FullName}.{nameof(StringComparison.Ordinal)}) == true"
            };
        }
        else if (rechtName.StartsWith("FFNam", StringComparison.Ordinal))
        {
            // Exakt gleicher Name, only IPersonFreiesFeld
            dataRight = new DataRight
            {
                Type = nameof(IPersonFreiesFeld),
                Action = DataAction.Admin,
                State = state,
                OrganizationalUnitId = orga,
                Condition = $"x => x.{nameof(IPersonFreiesFeld.RelName)} == \"{rechtName[5..]}\""
            };
        }
        else if (rechtName.StartsWith("FFENam", StringComparison.Ordinal))
        {
            // Alle welche mit gleichem Namen beginnen, only IPersonFreiesFeld
            dataRight = new DataRight
            {
                Type = nameof(IPersonFreiesFeld),
                Action = DataAction.Admin,
                State = state,
                OrganizationalUnitId = orga,
                Condition = $"x => x.{nameof(IPersonFreiesFeld.RelName)}?.StartsWith(\"{rechtName[6..]}\", {typeof(StringComparison).FullName}.{nameof(StringComparison.Ordinal)}) == true"
            };
        }

        // Names that start with FF but have none of the four prefixes produce no right.
        if (dataRight is not null)
        {
            dataRight.Action = DataAction.Admin;
            dataRight.OrganizationalUnitId = orga;
            dataRight.AssignedTo = assignee;
            rightsSet.DataRights.Add(dataRight);
        }
    }

    /// <summary>
    /// Adds fixed denials for anybody for a handful of exact Kanzlei values; a null or unlisted
    /// Kanzlei adds nothing.
    /// </summary>
    private void SetKanzleiDefaultRights(RightsSet rights)
    {
        switch (Kanzlei)
        {
            case "KANZLEI-NORD":
                // These calls pass no orga and rely on the default assignee, so the rights have no
                // unit and are assigned to anybody.
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFNamOrganizational_Affiliation);
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFAktPraxisGroup1);
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFENamReferral);
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFEAktReferral);
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFNamIndustry);

                rights.FieldRights.Add(new FieldRight
                {
                    Type = nameof(IPerson),
                    FieldName = nameof(IPerson.UstID),
                    Action = FieldAction.Write,
                    State = RightState.Deny,
                    AssignedTo = Assignee.Anybody
                });

                rights.FieldRights.Add(new FieldRight
                {
                    Type = nameof(IAkt),
                    FieldName = $"{nameof(IAkt.Felder)}.FreiesFeld2",
                    Action = FieldAction.Write,
                    State = RightState.Deny,
                    AssignedTo = Assignee.Anybody
                });

                rights.FieldRights.Add(new FieldRight
                {
                    Type = nameof(ILeistung),
                    FieldName = nameof(ILeistung.Barauslagen),
                    Action = FieldAction.Read | FieldAction.Write | FieldAction.Execute,
                    State = RightState.Deny,
                    AssignedTo = Assignee.Anybody
                });

                rights.DataRights.Add(new DataRight
                {
                    Type = nameof(ILeistung),
                    Action = DataAction.Write,
                    State = RightState.Deny,
                    AssignedTo = Assignee.Anybody,
                    Condition = $"x=>x.{nameof(ILeistung.LeistungKurz)}.StartsWith(\"POST\", System.StringComparison.OrdinalIgnoreCase) || x.{nameof(ILeistung.LeistungKurz)}.StartsWith(\"KNFEE\", System.StringComparison.OrdinalIgnoreCase) || x.{nameof(ILeistung.LeistungKurz)}.StartsWith(\"KNEEE\", System.StringComparison.OrdinalIgnoreCase)"
                });

                break;

            case "KANZLEI-SUED":

                rights.FieldRights.Add(new FieldRight
                {
                    Type = nameof(IAkt),
                    FieldName = nameof(IAkt.Status),
                    Action = FieldAction.Write,
                    State = RightState.Deny,
                    AssignedTo = Assignee.Anybody,
                    Condition = $"x => x.{nameof(IAkt.Status)}==\"OFF\""
                });


                rights.DataRights.Add(new DataRight
                {
                    Type = nameof(IPersonFreiesFeld),
                    Action = DataAction.Admin,
                    State = RightState.Deny,
                    AssignedTo = Assignee.Anybody,
                    Condition = $"x => x.{nameof(IPersonFreiesFeld.RelName)} == \"Klienten-Status\""
                });
                break;

            case "KANZLEI-OST":
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFAktConfidential);
                break;

            case "KANZLEI-WEST":

                rights.FieldRights.Add(new FieldRight
                {
                    Type = nameof(IAkt),
                    FieldName = nameof(IAkt.Team),
                    Action = FieldAction.Write,
                    State = RightState.Deny,
                    AssignedTo = Assignee.Anybody
                });
                break;

            case "KANZLEI-MITTE":
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFNamStrafregister);
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFAktStrafregister);
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFNamDienste);
                // Each letter found in the Kürzel map adds a create and write denial on persons
                // with that BeziehungKanzlei; letters that are missing from the map are skipped.
                foreach (var c in new[] { "A", "I", "J", "K", "P", "R", "S", "X", "B" })
                {
                    if (KanzleiBeziehungen.TryGetValue(c, out var beziehung))
                    {
                        rights.DataRights.Add(new DataRight
                        {
                            Type = nameof(IPerson),
                            Action = DataAction.Create | DataAction.Write,
                            State = RightState.Deny,
                            AssignedTo = Assignee.Anybody,
                            Condition = $"x => x.{nameof(IPerson.BeziehungKanzlei)} == \"{beziehung}\""
                        });
                    }
                }

                break;

            case "KANZLEI-ZENTRAL/2":
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFNamRevisionstätigkeiten__Revision_am);
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFNamRevisionstätigkeiten__Revision_vom);
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFAktRevision__Akt_freigegeben);
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFAktRevision__Revision_am);
                CreateFreiesFeldRight(rights, RightState.Deny, Evvovio3Rechte.FFAktRevision__Revision_durch);
                rights.DataRights.Add(new DataRight
                {
                    Type = nameof(IPerson),
                    Action = DataAction.Write | DataAction.Delete,
                    State = RightState.Deny,
                    AssignedTo = Assignee.Anybody,
                    Condition = $"x => x.{nameof(IPerson.NKurz)}.StartsWith(\"RA-\") || x.{nameof(IPerson.NKurz)} == \"RA\""
                });

                break;

            case "KANZLEI-RAND":

                // The collection initializer adds these five codes to the Values collection of the
                // new FieldValueRight. They match the five BillingStat cases.
                rights.FieldValueRights.Add(new FieldValueRight
                {
                    AssignedTo = Assignee.Anybody,
                    FieldName = nameof(IDokument.Status),
                    State = RightState.Deny,
                    Type = nameof(IDokument),
                    Values = { "AP", "COR", "E", "OH", "UN" }
                });
                break;
        }
    }

    /// <summary>
    /// Loads the Kürzel rows of kind RW_PB as a map from Text to Kurz that ignores case.
    /// ToDictionary throws if two rows share a Text that differs only by case.
    /// </summary>
    private Dictionary<string, string> GetKanzleiKürzel()
    {
        using var context = dataContextFactory.CreateContext();
        context.ChangeTracker.TrackEntities = false;

        return context.Query<IKürzel>().Where(x => x.Art == "RW_PB")
            .ToDictionary(x => x.Text!, x => x.Kurz!, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the same nullable Guid typed as object, which is the type the OrganizationalUnitId
    /// properties of action and visual rights take here.
    /// </summary>
    private object? GetOrganizationalUnit(ISecurityRechtEntry securityRecht)
    {
        return GetOrganizationalUnitForCustomFileGroup(securityRecht.SecurityBereichId);
    }

    /// <summary>
    /// Only a specific area counts as a unit. Null, the all-files area and the general groups
    /// loaded by GetRights all give null. A null id short-circuits before allgemeineGruppen is
    /// read, which is why the Kanzlei defaults work without it.
    /// </summary>
    private Guid? GetOrganizationalUnitForCustomFileGroup(Guid? securityBereichId)
    {
        if (securityBereichId.HasValue && securityBereichId != AlleAktenGuid && !allgemeineGruppen!.Contains(securityBereichId.Value))
        {
            return securityBereichId;
        }

        return null;
    }
}
