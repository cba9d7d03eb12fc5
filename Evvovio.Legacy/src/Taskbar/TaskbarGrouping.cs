/*
 * Sets and reads the Windows explicit AppUserModelID of the current process, which decides how its
 * windows group on the taskbar. SetGrouping derives the ID from a case-insensitive hash of the
 * given name and applies it. It then registers notification defaults and a display name for that
 * ID under the current user's registry, keeping existing values. A failed ID call throws from
 * SetGrouping but only logs in GetGrouping.
 */
using System;
using System.Runtime.InteropServices;
using Serilog;
using Evvovio.Legacy.Arguments;
using Microsoft.Win32;
using System.Security;
using Evvovio.Legacy.Extensions;

namespace Evvovio.Legacy.Taskbar
{
    [Guid("0A098337-5498-4D8A-B6AC-932F347F34F8")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class TaskbarGrouping : ITaskbarGrouping
    {
        private static readonly ILogger Log = Serilog.Log.Logger.ForContext<TaskbarGrouping>();

        /// <summary>
        /// Unlike string.GetHashCode this is deterministic across processes, so every process
        /// passing the same name gets the same ID.
        /// </summary>
        private static int GetStableHashCode(string value)
        {
            unchecked
            {
                var hash = 17;
                foreach (var c in value)
                {
                    // Under unchecked this wraps on overflow, so the result may be negative. For
                    // example, "AB" gives 17*31+65 = 592, then 592*31+66 = 18418.
                    hash = hash * 31 + c;
                }

                return hash;
            }
        }

        public string GetGrouping()
        {
            string pszName;
            var hResult = NativeMethods.GetCurrentProcessExplicitAppUserModelID(out pszName);
            if (hResult != 0)
            {
                var message = $"Die Taskleistengruppierung konnte nicht gelesen werden. HRESULT:{hResult}";
                Log.Error(message);

                // A failed read returns an empty string instead of throwing.
                return string.Empty;
            }

            Log.Information("Die Taskleistengruppierung wurde auf '" + pszName + "' gesetzt.");

            return pszName;
        }

        public void SetGrouping(string name)
        {
            ArgumentGuard.ThrowIfNull(name, nameof(name));

            // Uppercasing first makes names that differ only in case share one ID; "ab" becomes
            // Evvovio.18418.
            var aumidString = "Evvovio." + GetStableHashCode(name.ToUpperInvariant());

            var hResult = NativeMethods.SetCurrentProcessExplicitAppUserModelID(aumidString);
            if (hResult != 0)
            {
                var message = $"Die Taskleistengruppierung konnte nicht gesetzt werden. HRESULT:{hResult}";
                Log.Error(message);

                throw new InvalidOperationException(message);
            }

#pragma warning disable CA1416
            try
            {
                using (var backupKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\PushNotifications\Backup", true))
                {
                    Log.Verbose("{backupKey}", backupKey);
                    if (backupKey != null)
                    {
                        using (var backupAppKey = backupKey.CreateSubKey(aumidString, true))
                        {
                            Log.Verbose("{backupAppKey}", backupAppKey);
                            // Values are written only when appType is absent, so settings already
                            // stored for this ID are kept.
                            if (backupAppKey.GetValue("appType") == null)
                            {
                                Log.Verbose("Setting values for {backupAppKey}", backupAppKey);
                                backupAppKey.SetValue("appType", "app:desktop");
                                backupAppKey.SetValue("Setting", "s:banner,s:toast,s:audio,c:toast,c:ringing");
                                backupAppKey.SetValue("wnsId", "NonImmersivePackage");
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e.IsFileSystemException())
            {
                // Only exceptions that IsFileSystemException accepts are caught here; others
                // propagate from SetGrouping.
                Log.Error(e, "Error setting Backup Keys");
            }

            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\AppUserModelId", true))
                {
                    Log.Verbose("{key}", key);
                    if (key != null)
                    {
                        // RegistryOptions.Volatile keeps the key in memory only, so it does not
                        // survive a restart.
                        using (var appIdKey = key.CreateSubKey(aumidString, true, RegistryOptions.Volatile))
                        {
                            Log.Verbose("{appIdKey}", appIdKey);
                            // The first name registered for an ID stays its display name; later
                            // names hashing to the same ID do not replace it.
                            if (appIdKey.GetValue("DisplayName") == null)
                            {
                                Log.Verbose("Setting DisplayName for {appIdKey}", appIdKey);
                                appIdKey.SetValue("DisplayName", name);
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e.IsFileSystemException())
            {
                Log.Error(e, "Error setting AppUserModelId");
            }
#pragma warning restore CA1416
        }
    }
}
