/*
 * Runs the server side of licensing: it checks the current license against signature, dates, the
 * stored timestamp and the customer key, and hands out per-session floating licenses and
 * per-terminal workstation licenses. Validation failures caused by a changed environment fall back
 * to a seven-day temporary license, whose expiry is kept in the license store. Floating grants
 * live in the session store, and terminal grants live in the license store; both are changed under
 * the matching store lock. Setting CurrentLicense refreshes the cached floating and workstation
 * flags that the acquire methods read. A recurring task started in the constructor keeps checking
 * the signature until Dispose removes it.
 */
namespace Evvovio.License
{
    using System;
    using System.Linq;
    using Evvovio.Core;
    using Evvovio.Core.Localization;
    using Evvovio.Core.RecurringTasks;
    using System.Timers;

    /// <summary>
    /// Implementation of a license server service.
    /// </summary>
    public sealed class LicenseServerService : LicenseServiceBase, ILicenseServerService, IDisposable
    {
        /// <summary>
        /// Shared localizer for all result texts; the German source strings are the lookup keys.
        /// </summary>
        private static readonly ILocalizationService Localizer = Evvovio.License.Localizer.Instance;

        private readonly IRecurringTaskService recurringTaskService;
        private readonly RecurringTask recurringTask;

        private readonly ISessionStore sessionStore;
        private readonly ILicenseStore licenseStore;
        private readonly ILicenseSignatureValidator signatureValidator;
        private readonly ICustomerKeyCalculator customerKeyCalculator;
        private readonly INewInstallationPlausibilityCheck newInstallationPlausibilityCheck;

        /// <summary>
        /// Cached by the CurrentLicense setter so the acquire methods can return early without
        /// counting license entries on every call.
        /// </summary>
        private bool hasFloatingLicenses;
        private bool hasWorkstationLicenses;

        /// <summary>
        /// Gets or sets the terminal limit.
        /// </summary>
        public int TerminalLimit { get; set; } = 10;

        /// <summary>
        /// Gets or sets the terminal warning limit.
        /// </summary>
        public int TerminalWarningLimit { get; set; } = 3;

        /// <summary>
        /// Gets or sets the max. number of days until a license is expired and renewal from the evvovio update server is required.
        /// </summary>
        public int PortableLicenseDaysUntilExpired { get; set; } = 7;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseServerService"/> class.
        /// </summary>
        /// <param name="signatureValidator">The signature validator.</param>
        /// <param name="customerKeyCalculator">The customer key calculator.</param>
        /// <param name="licenseStore">The license store.</param>
        /// <param name="sessionStore">The session store.</param>
        /// <param name="newInstallationPlausibilityCheck">The new installation plausibility check.</param>
        /// <param name="recurringTaskService">The recurring task service.</param>
        public LicenseServerService(
            ILicenseSignatureValidator signatureValidator,
            ICustomerKeyCalculator customerKeyCalculator,
            ILicenseStore licenseStore,
            ISessionStore sessionStore,
            INewInstallationPlausibilityCheck newInstallationPlausibilityCheck,
            IRecurringTaskService recurringTaskService)            
        {
            // Only recurringTaskService is null-checked; the other dependencies are stored as
            // given and fail at first use if null.
            this.signatureValidator              = signatureValidator;
            this.licenseStore                    = licenseStore;
            this.customerKeyCalculator           = customerKeyCalculator;
            this.newInstallationPlausibilityCheck = newInstallationPlausibilityCheck;
            this.sessionStore                    = sessionStore;

            this.recurringTaskService = ArgumentGuard.ThrowIfNull(recurringTaskService, nameof(recurringTaskService));
            // Every five minutes ValidityCheck runs, which drops the license and throws if its
            // signature no longer verifies.
            this.recurringTask        = new RecurringTask(() => ValidityCheck(), 
                                           new IntervalRecurrence(TimeSpan.FromMinutes(5)))
                                        {
                                            Tag = nameof(LicenseServerService) + ".ValidityCheck"
                                        };
            // The task is registered at construction, so the instance must be disposed to stop
            // these checks.
            this.recurringTaskService.AddTask(this.recurringTask);
        }

        /// <inheritdoc/>
        public override License CurrentLicense
        {
            get => base.CurrentLicense;
            protected set
            {
                base.CurrentLicense      = value;
                // Both flags are derived from the counts for module id 0 whenever the license is
                // replaced.
                this.hasFloatingLicenses = value.GetFloatingLicenseCount(0, out _) > 0;
                this.hasWorkstationLicenses = value.GetWorkstationLicenseCount(0, out _) > 0;
            }
        }

        /// <summary>
        /// Initializes the service with a license.
        /// </summary>
        /// <param name="license">The last valid license.</param>
        public void Init(License license)
        {
            // Init may only set the first license; later replacements must go through
            // ActivateLicense, which validates before swapping. Init itself does no validation.
            if (this.CurrentLicense != null)
            {
                throw new InvalidOperationException("License is already set");
            }

            this.CurrentLicense = license;
        }

        /// <inheritdoc />
        public override LicenseValidationResult ValidateLicense()
        {
            if (this.CurrentLicense == null)
            {
                return new LicenseValidationResult
                {
                    Status = LicenseStatus.NoLicense,
                    Text = Localizer.Localize("Es ist aktuell keine Lizenz hinterlegt")
                };
            }

            // The signature is checked before any date check, so a tampered license reports
            // InvalidSignature even when it has also expired.
            if (!this.signatureValidator.IsValid(this.CurrentLicense))
            {
                return new LicenseValidationResult
                {
                    Status = LicenseStatus.InvalidSignature,
                    Text = Localizer.Localize("Die Lizenz ist ungültig. Wenden Sie sich an den EVVOVIO Kundendienst")
                };
            }

            // Today has no time part, so a ValidUntil at midnight of a given day still passes on
            // that day and fails from the next.
            if (this.CurrentLicense.Data.ValidUntil != null &&
                DateTime.Today > this.CurrentLicense.Data.ValidUntil.Value)
            {
                return new LicenseValidationResult
                {
                    Status = LicenseStatus.Expired,
                    Text = Localizer.Localize("Die Lizenz ist abgelaufen. Wenden Sie sich an den EVVOVIO Kundendienst")
                };
            }

            // A portable license ages out after PortableLicenseDaysUntilExpired days. With the
            // default 7 and today being the 10th, Created on the 3rd still passes (3 < 3 is
            // false), while Created on the 2nd fails.
            if (this.CurrentLicense is PortableLicense portableLicense
             && portableLicense.PortableData.Created < DateTime.Today - TimeSpan.FromDays(this.PortableLicenseDaysUntilExpired))
            {
                return new LicenseValidationResult
                {
                    Status = LicenseStatus.PortableLicenseExpired,
                    Text   = Localizer.Localize("Die portable Lizenz ist abgelaufen, erneuern Sie die Lizenz am Server")
                };
            }

            // falls Timestamp nicht vorhanden ist...
            var timestamp = this.licenseStore.GetTimestamp();
            // A missing timestamp is accepted only on a new installation; otherwise the store
            // counts as wiped.
            if (!timestamp.HasValue)
            {
                if (!this.newInstallationPlausibilityCheck.IsNewInstallation())
                {
                    return new LicenseValidationResult
                    {
                        Status = LicenseStatus.LicenseStoreCleared,
                        Text = Localizer.Localize("Der Lizenzspeicher wurde gelöscht. Wenden Sie sich an den EVVOVIO Kundendienst.")
                    };
                }
            }
            else
            {
                // ts ist vorhanden => pruefe ts-diff zu jetzt
                var diff = DateTime.UtcNow - timestamp;
                // Trips when the stored UTC timestamp is more than one hour ahead of now, for
                // example stored 12:00 and now 10:30 gives -1.5 h. That points to the clock having
                // been set back, and the service falls back to the temporary license.
                if (diff < -TimeSpan.FromHours(1))
                {
                    // ts liegt in der Zukunft
                    return this.TryActivateTemporaryLicense(LicenseStatus.InvalidTimestamp);
                }
            }

            // pruefe cc
            var customerKey = this.customerKeyCalculator.GetCustomerKey();
            // A changed customer key does not fail at once; the temporary license gives seven days
            // to obtain a matching license.
            if (this.CurrentLicense.Data.CustomerCode != customerKey)
            {
                // cc hat sich geändert => temp lizenz
                return this.TryActivateTemporaryLicense(LicenseStatus.CustomerCodeChanged);
            }

            // A creation date after today also means the system clock does not fit the license.
            if (DateTime.Today < this.CurrentLicense.Data.Created)
            {
                // datum der lizenz im nachhinein aendern geht auch.
                return this.TryActivateTemporaryLicense(LicenseStatus.InvalidTimestamp);
            }

            // Only a fully valid run refreshes the timestamp and clears any temporary-license
            // expiry, so the next environment change starts a fresh seven-day window.
            this.licenseStore.SetTimestamp();
            this.licenseStore.SetExpirationDate(null);
            return new LicenseValidationResult
            {
                Status = LicenseStatus.IsValid,
            };
        }

        /// <inheritdoc />
        public LicenseAcquirationResult AcquireFloatingLicense(int moduleId, string sessionId, string localKey = null)
        {
            // Portable licenses are bound to one local key, and callers presenting another key are
            // refused before any counting.
            if (this.CurrentLicense is PortableLicense portableLicense &&
                portableLicense.PortableData.LocalKey != localKey)
            {
                return LicenseAcquirationResult.InvalidLocalKey;
            }

            if (!this.hasFloatingLicenses)
            {
                return LicenseAcquirationResult.NoRemainingFloatingLicenses;
            }

            // success only becomes true when AddModule fails under the lock, so that case repeats
            // the whole attempt; every other path returns from inside the loop.
            var success = false;
            do
            {
                // The count is looked up per requested module, and baseModule is the module the
                // sessions are counted under.
                var floatingLicenseCount = this.CurrentLicense.GetFloatingLicenseCount(moduleId, out var baseModule);

                // A session already holding the base module gets Ok without taking a second slot;
                // this check runs before the lock is taken.
                if (this.sessionStore.HasModule(sessionId, baseModule))
                {
                    return LicenseAcquirationResult.Ok;
                }

                using (var lockObject = this.sessionStore.Lock())
                {
                    // Free slots are the license count minus sessions holding baseModule. For
                    // example, 5 licensed and 5 in use leaves 0, so the request is refused.
                    var currentFloatingLicenses = this.sessionStore.GetSessionCount(baseModule);
                    if (floatingLicenseCount - currentFloatingLicenses > 0)
                    {
                        if (this.sessionStore.AddModule(sessionId, moduleId, lockObject))
                        {
                            return LicenseAcquirationResult.Ok;
                        }
                        else
                        {
                            success = true;
                            // Multiple Instanzen sind in die Session eingetragen => Ouch
                        }
                    }
                    else
                    {
                        return LicenseAcquirationResult.NoRemainingFloatingLicenses;
                    }
                }

            } while (success);
            return LicenseAcquirationResult.NoRemainingFloatingLicenses;
        }

        /// <inheritdoc />
        public LicenseAcquirationResult AcquireWorkstationLicense(int moduleId, int terminalNumber, string localKey, bool force)
        {
            // Same local-key binding for portable licenses as for floating acquisition.
            if (this.CurrentLicense is PortableLicense portableLicense &&
                portableLicense.PortableData.LocalKey != localKey)
            {
                return LicenseAcquirationResult.InvalidLocalKey;
            }

            if (!this.hasWorkstationLicenses)
            {
                return LicenseAcquirationResult.NoRemainingWorkstationLicenses;
            }

            // The loop repeats while a pass wrote terminals back. The next pass reloads them under
            // a fresh lock, and for a terminal that already has the module and the same key
            // nothing changes, so the loop ends and Ok is returned.
            bool success;
            do
            {
                using (var lockObject = this.licenseStore.LockTerminals())
                {
                    success = false;

                    var terminals = this.licenseStore.GetTerminals();

                    var workstationLicenseCount = this.CurrentLicense.GetWorkstationLicenseCount(moduleId, out var baseModule);

                    var terminal = terminals.FirstOrDefault(x => x.Number == terminalNumber);
                    if (terminal != null)
                    {
                        // A known terminal number reporting a different local key counts as a
                        // terminal change.
                        if (terminal.LocalKey != localKey)
                        {
                            // With the defaults 10 and 3, a terminal at Counter 3 gets
                            // TerminalChangeWarning unless force is set; with force it moves to 4.
                            // Counter 10 is refused outright.
                            if (terminal.Counter < this.TerminalLimit)
                            {
                                if (terminal.Counter >= this.TerminalWarningLimit &&
                                    !force)
                                {
                                    return LicenseAcquirationResult.TerminalChangeWarning;
                                }

                                ++terminal.Counter;
                                terminal.LocalKey = localKey;
                                success           = true;
                            }
                            else
                            {
                                return LicenseAcquirationResult.TerminalChangeCountExeeded;
                            }
                        }
                    }
                    else
                    {
                        // An unknown terminal number is registered with Counter 1 and the caller's
                        // local key.
                        terminal = new Terminal(Array.Empty<int>())
                        {
                            Counter  = 1,
                            LocalKey = localKey,
                            Number   = terminalNumber
                        };
                        terminals.Add(terminal);
                        success = true;
                    }

                    // The license count is only checked when the module is newly added to this
                    // terminal.
                    if (terminal.Modules.Add(baseModule))
                    {
                        // Seats are counted as distinct local keys among terminals holding the
                        // base module, so two terminal numbers on the same machine key use one
                        // seat.
                        var count = terminals
                            .Where(x => x.Modules.Contains(baseModule))
                            .Select(x => x.LocalKey)
                            .Distinct()
                            .Count();

                        // For example, with a count of 2 and keys A and B already holding the
                        // module, adding key C gives 3 and is refused. The early return leaves the
                        // lock without calling SetTerminals, so nothing is stored.
                        if (count <= workstationLicenseCount)
                        {
                            success = true;
                        }
                        else
                        {
                            return LicenseAcquirationResult.NoRemainingWorkstationLicenses;
                        }
                    }

                    if (success)
                    {
                        this.licenseStore.SetTerminals(terminals, lockObject);
                    }
                }

            } while (success);

            return LicenseAcquirationResult.Ok;
        }

        /// <inheritdoc />
        public void ReleaseFloatingModule(int moduleId, string sessionId)
        {
            // Removal happens under the session lock so it cannot interleave with the
            // count-then-add step in AcquireFloatingLicense.
            using (this.sessionStore.Lock())
            {
                this.sessionStore.RemoveModule(sessionId, moduleId);
            }
        }

        /// <inheritdoc />
        public void ReleaseAllFloatingModules(string sessionId)
        {
            using (this.sessionStore.Lock())
            {
                this.sessionStore.RemoveSession(sessionId);
            }
        }

        /// <inheritdoc />
        public bool HasModuleAcquired(int moduleId, string sessionId, int terminalNumber, string localKey)
        {
            // Without a license nothing counts as acquired.
            if (this.CurrentLicense == null)
            {
                return false;
            }

            // Floating sessions are checked first; a terminal grant is only consulted when the
            // session does not hold the base module.
            if (this.hasFloatingLicenses &&
                this.CurrentLicense.GetFloatingLicenseCount(moduleId, out var baseModule) > 0 &&
                this.sessionStore.HasModule(sessionId, baseModule))
            {
                return true;
            }

            if (this.hasWorkstationLicenses)
            {
                // The terminal is looked up by number together with local key, so a terminal whose
                // key has changed does not match.
                var terminal = this.licenseStore.GetTerminal(terminalNumber, localKey);
                return terminal != null && this.CurrentLicense.GetWorkstationLicenseCount(moduleId, out baseModule) > 0 && terminal.Modules.Contains(baseModule);
            }

            return false;
        }

        /// <inheritdoc />
        public override LicenseValidationResult ActivateLicense(License license)
        {
            // The hash comparison lets a re-sent identical license, such as a renewed portable
            // copy, report OldLicense instead of resetting state.
            if (this.CurrentLicense != null)
            {
                // z.test wegen update von portable
                if (this.CurrentLicense.Signature.Hash == license.Signature.Hash)
                {
                    // keine änderung
                    return new LicenseValidationResult
                    {
                        Status = LicenseStatus.OldLicense,
                        Text = Localizer.Localize("Die Lizenz ist bereits aktiv")
                    };
                }

                // pruefe ob die neue lizenz aelter ist
                if (this.CurrentLicense.Data.Created > license.Data.Created)
                {
                    // ja, war wohl nix.
                    return new LicenseValidationResult
                    {
                        Status = LicenseStatus.OldLicense,
                        Text = Localizer.Localize("Die Lizenz ist älter als die aktuelle. Wenden Sie sich an den EVVOVIO-Support.")
                    };
                }
            }

            // lizenz ausserhalb der Umgebung pruefen:
            var result = this.ValidateLicenseWithoutEnvironment(license);
            // Only the license's own signature, dates and customer key are checked here, not the
            // stored timestamp or the portable age.
            if (result.Status != LicenseStatus.IsValid)
            {
                return result;
            }

            // Unlike the acquire loops, this one retries until SetTerminals reports success.
            var success = false;
            do
            {
                using (var lockObject = this.licenseStore.LockTerminals())
                {
                    var terminals = this.licenseStore.GetTerminals();
                    foreach (var terminal in terminals)
                    {
                        // zaehler der termnialaenderungen auf 1 setzen
                        terminal.Counter = 1;
                    }

                    // expirationdate & timestamp loeschen.
                    this.licenseStore.SetExpirationDate(null);
                    // Activation resets every terminal change counter to 1, clears any
                    // temporary-license expiry and writes a new timestamp before the license is
                    // swapped.
                    this.licenseStore.SetTimestamp();
                    success = this.licenseStore.SetTerminals(terminals, lockObject);
                }
            } while (!success);

            // Lizenz überschreiben.
            this.CurrentLicense = license;

            // kein update der sessions noetig,
            // denn die Autorisierung bleibt vorhanden.
            return result;
        }

        /// <inheritdoc />
        public void KeepAlive(string sessionId)
        {
            // Timestamp updates are made without the session lock.
            this.sessionStore.UpdateTimestamp(sessionId);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Removes the recurring validity task registered in the constructor.
            if (this.recurringTask != null)
            {
                this.recurringTaskService.RemoveTask(this.recurringTask);
            }
        }

        /// <summary>
        /// Runs the checks that depend only on the license and the customer key, in order:
        /// signature, expiry, creation date in the future, customer code; the first failure is
        /// returned.
        /// </summary>
        private LicenseValidationResult ValidateLicenseWithoutEnvironment(License license)
        {
            // signatur sollte passenn.
            if (!this.signatureValidator.IsValid(license))
            {
                return new LicenseValidationResult
                {
                    Status = LicenseStatus.InvalidSignature,
                    Text = Localizer.Localize("Die Lizenz ist ungültig. Wenden Sie sich an den EVVOVIO Kundendienst")
                };
            }

            // prüfe ob Lizenz in der Vergangenheit liegt.
            if (license.Data.ValidUntil.HasValue)
            {
                if (DateTime.Today > license.Data.ValidUntil.Value)
                {
                    return new LicenseValidationResult
                    {
                        Status = LicenseStatus.Expired,
                        Text = Localizer.Localize("Die Lizenz ist abgelaufen. Wenden Sie sich an den EVVOVIO Kundendienst")
                    };
                }
            }

            if (DateTime.Today < license.Data.Created)
            {
                return new LicenseValidationResult
                {
                    Status = LicenseStatus.InvalidTimestamp,
                    Text = Localizer.Localize("Das Lizenzdatum passt nicht mehr der Systemzeit zusammen. Wenden Sie sich an den EVVOVIO Kundendienst")
                };
            }

            if (this.customerKeyCalculator.GetCustomerKey() != license.Data.CustomerCode)
            {
                return new LicenseValidationResult
                {
                    Status = LicenseStatus.CustomerCodeChanged,
                    Text = Localizer.Localize("Der Kundencode hat sicht geändert. Wenden Sie sich an den EVVOVIO Kundendienst.")
                };
            }

            return new LicenseValidationResult { Status = LicenseStatus.IsValid };
        }

        /// <summary>
        /// The first call stores an expiry of today plus seven days and returns the given reason as
        /// status. ValidateLicense clears that expiry again only after a fully valid run.
        /// </summary>
        private LicenseValidationResult TryActivateTemporaryLicense(LicenseStatus reason)
        {
            const int TempLicDays = 7;

            var expirationDate = this.licenseStore.GetExpirationDate();
            if (expirationDate == null)
            {
                this.licenseStore.SetExpirationDate(DateTime.Today.AddDays(TempLicDays));
                
                return new LicenseValidationResult
                {
                    Status = reason, Text = Localizer.Localize("Die temporäre Lizenz wurde aktiviert. Sie ist noch x Tage gültig")
                };                
            }
            else
            {
                // falls noch nicht ablaufdatum, dann gueltig,
                // sonst muss halt die welt untergehen.
                var diff = expirationDate.Value - DateTime.Today;
                // The expiry day itself still counts. For example, an expiry three days after
                // today gives TotalDays 3 and the text shows 4 days left; one day past expiry
                // gives a negative difference and TemporaryLicenseExpired.
                if (diff < TimeSpan.Zero)
                {
                    return new LicenseValidationResult
                    {
                        Status = LicenseStatus.TemporaryLicenseExpired,
                        Text = Localizer.Localize("Die temporäre Lizenz ist abgelaufen. Wenden Sie sich an den EVVOVIO-Support.")
                    };
                }

                // The status remains the failure reason rather than IsValid, so callers can tell
                // temporary operation from a valid license.
                return new LicenseValidationResult 
                { 
                    Status = reason, 
                    Text = Localizer.Localize("Die temporäre Lizenz ist noch {0} Tage gültig", (int)diff.TotalDays + 1)
                };
            }
        }

        private void ValidityCheck_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.ValidityCheck();
        }
        
        private void ValidityCheck() 
        { 
            // Only a failed signature acts here; expiry, date or customer-code results from the
            // same check are ignored.
            if (this.CurrentLicense is not null
                &&
                this.ValidateLicenseWithoutEnvironment(this.CurrentLicense).Status 
             == 
                LicenseStatus.InvalidSignature)
            {
                // The license is cleared before the exception is raised, so later validations
                // report NoLicense.
                this.CurrentLicense = null;
                throw new UnauthorizedAccessException(Localizer.Localize("The license has been changed without authorization"));
            }
        }
    }
}
