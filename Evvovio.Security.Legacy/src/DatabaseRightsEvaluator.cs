using Evvovio.BusinessModel;
using Evvovio.BusinessModel.Extensions;
using Evvovio.Data.Extensions;
using Evvovio.Security.Model;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;

namespace Evvovio.Security.Legacy
{
    /// <summary>
    /// Reads the rights straight from the database; each call opens its own context from the
    /// service provider and disposes it.
    /// </summary>
    internal class DatabaseRightsEvaluator : IReadRightsEvaluator
    {
        private readonly IServiceProvider serviceProvider;

        public DatabaseRightsEvaluator(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public AlleAktenStatus GetAlleAktenStatus(string benutzerKürzel)
        {
            using var context = serviceProvider.GetRequiredService<IEvvovioContext>();

            // Entries are only read, so tracking is turned off.
            context.ChangeTracker.TrackEntities = false;

            // Alle interessanten Rechte laden
            var query = context.Query<ISecurityRechtEntry>()
                .Where(x =>
                    x.Recht == (int)DefaultAcr.AlleAkten &&
                    x.SecurityBereichId == EvvovioRightsProvider.AlleAktenGuid &&
                    (x.Sachbearbeiter == benutzerKürzel ||
                     x.GruppeId == EvvovioRightsProvider.GruppeJederId ||
                     x.Gruppe.Mitglieder.Any(m => m.Sachbearbeiter == benutzerKürzel)));

            // Materialized once so the precedence rules run in memory over the user's own, group 3
            // and membership entries.
            var interest = query.ToList();

            // Hol mir die Rechte aus der InMemory Liste für den Sachbearbeiter (zuzulassen + verweigert) bzw. Gruppe (zuzulassen+verweigert)
            Evaluate(interest, out bool? sachbearbeiter, out bool? gruppe);

            // Auswertung:
            // überhaupt keine Rechte vorhanden
            if (sachbearbeiter == null && gruppe == null)
            {
                return AlleAktenStatus.NichtGesetzt;
            }

            // benutzerspezifische Rechte bestehen
            if (sachbearbeiter.HasValue)
            {
                // Any user-specific entry decides, even when a group entry says the opposite.
                return sachbearbeiter.Value ? AlleAktenStatus.ErlaubtBenutzer : AlleAktenStatus.VerweigertBenutzer;
            }

            // hier anhand der Gruppe (Administratoren, Alle) entscheiden
            return gruppe!.Value ? AlleAktenStatus.ErlaubtGruppe : AlleAktenStatus.VerweigertGruppe;
        }

        public bool IsAnyDenied(string benutzerKürzel, bool checkGruppen)
        {
            using var context = serviceProvider.GetRequiredService<IEvvovioContext>();

            context.DisableLazyLoadingTemporary();

            if (checkGruppen)
            {
                // With groups, a denial on group 3 or on any group the user belongs to counts as
                // well as a personal one.
                return context.Query<ISecurityRechtEntry>().Any(x =>
                    x.Recht == (int)DefaultAcr.AlleAkten &&
                    x.Verweigern == true &&
                    (x.Sachbearbeiter == benutzerKürzel ||
                     x.GruppeId == EvvovioRightsProvider.GruppeJederId ||
                     x.Gruppe.Mitglieder.Any(m => m.Sachbearbeiter == benutzerKürzel)));
            }
            else
            {
                return context.Query<ISecurityRechtEntry>().Any(x =>
                    x.Recht == (int)DefaultAcr.AlleAkten &&
                    x.Sachbearbeiter == benutzerKürzel &&
                    x.Verweigern == true);
            }
        }

        /// <summary>
        /// Prüft, ob für den Sachbearbeiter die <seealso cref="EvvovioRightsProvider.StandardAktenGuid"/>-Rolle zulässig ist.
        /// </summary>
        public bool IsStandardAktenGruppeAllowed(string benutzerKürzel, AlleAktenStatus status)
        {
            using var context = serviceProvider.GetContext();
            context.DisableLazyLoadingTemporary();

            // Alle interessanten Rechte laden
            var query = context.Query<ISecurityRechtEntry>()
                .Where(x =>
                    x.Recht == (int)DefaultAcr.AlleAkten &&
                    x.SecurityBereichId == EvvovioRightsProvider.StandardAktenGuid);

            // The all-files status decides which entries can still change the standard-files
            // answer.
            switch (status)
            {
                // einzelfallrecht erlaubt
                case AlleAktenStatus.ErlaubtBenutzer:
                    // Personal all-files allow: only a personal denial on standard files removes
                    // them.
                    return !query.Any(x =>
                        x.Verweigern == true &&
                        x.Sachbearbeiter == benutzerKürzel);
                // gruppenrecht erlaubt
                case AlleAktenStatus.ErlaubtGruppe:
                    return !query.Any(x =>
                        x.Verweigern == true &&
                        (x.Sachbearbeiter == benutzerKürzel ||
                         x.GruppeId == EvvovioRightsProvider.GruppeJederId ||
                         x.Gruppe.Mitglieder.Any(m => m.Sachbearbeiter == benutzerKürzel)));
                // gruppenrecht verweigert - zulassen auf einzelfallrecht
                case AlleAktenStatus.VerweigertGruppe:
                    // Group denial on all files: standard files need an explicit personal allow.
                    return query.Any(x =>
                        x.Zulassen == true &&
                        x.Sachbearbeiter == benutzerKürzel);
                // auswerten, ob anhand der Einzelfall- oder der Gruppenrechte entschieden werden soll
                case AlleAktenStatus.NichtGesetzt:
                    return IsStandardAktenGruppeAllowed(query, benutzerKürzel);

                default:
                    // A personal denial on all files also denies standard files.
                    return false;
            }
        }

        private static bool IsStandardAktenGruppeAllowed(IQueryable<ISecurityRechtEntry> query, string benutzerKürzel)
        {
            // relevante Rechte ziehen (Flaschenhals?)
            var interest = query
                .Where(x =>
                    x.Sachbearbeiter == benutzerKürzel ||
                    x.GruppeId == EvvovioRightsProvider.GruppeJederId ||
                    x.Gruppe.Mitglieder.Any(m => m.Sachbearbeiter == benutzerKürzel))
                .ToList();

            // Hol mir die Rechte aus der InMemory Liste für den Sachbearbeiter (zuzulassen + verweigert) bzw. Gruppe (zuzulassen+verweigert)
            Evaluate(interest, out bool? sachbearbeiter, out bool? gruppe);

            // benutzerspezifische Rechte haben Vorrang
            if (sachbearbeiter != null)
            {
                // Personal entries win over group entries; no entry at all means not allowed.
                return sachbearbeiter.Value;
            }

            // abschließend anhand der Gruppenrechte entscheiden
            return gruppe != null && gruppe.Value;
        }

        /// <summary>
        /// Evaluiert die Rechte und gibt zurück, ob der Sachbearbeiter Einzelzulässigkeiten<br/>
        /// bzw. Gruppenzulässigkeiten hat.
        /// </summary>
        private static void Evaluate(System.Collections.Generic.IEnumerable<ISecurityRechtEntry> leseRechte, out bool? sachbearbeiter, out bool? gruppe)
        {
            sachbearbeiter = null;
            gruppe = null;

            foreach (var recht in leseRechte)
            {
                // Recht bezieht sich auf den Sachbearbeiter
                if (!string.IsNullOrEmpty(recht.Sachbearbeiter))
                {
                    // Recht wird zugelassen und ist noch nicht verweigert
                    if (recht.Zulassen == true && (sachbearbeiter ?? true))
                    {
                        sachbearbeiter = true;
                    }
                    // Recht wird verweigert
                    if (recht.Verweigern == true)
                    {
                        sachbearbeiter = false;
                    }
                }
                // Recht bezieht sich auf die Gruppe/Administratoren
                else
                {
                    // Recht wird zugelassen und ist noch nicht verweigert
                    if (recht.Zulassen == true && (gruppe ?? true))
                    {
                        gruppe = true;
                    }
                    // Recht wird verweigert
                    if (recht.Verweigern == true)
                    {
                        gruppe = false;
                    }
                }
            }
        }
    }
}
