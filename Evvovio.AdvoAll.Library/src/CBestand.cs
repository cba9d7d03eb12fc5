/*
 * Models one data set on disk. The constructor derives its data, root, AdvoAll and lock paths from
 * an ini file or directory, and the methods build status and action file names, test locks and
 * delete stale files. IsLocked and IsSetupLocked combine three checks: a lock file common to all
 * computers, one lock file per computer, and a user lock read from an ini file through ReadValue
 * and the kernel32 profile call. A lock file on disk is tested by trying to open it for
 * read-write. CConcurrentFile does the retried writes and deletes, and CLog receives diagnostics
 * tagged with this instance. Equality and hashing depend only on AdvoAllDirectory.
 */
using Microsoft.VisualBasic;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Evvovio.AdvoAll.Library
{
    public class CBestand
    {

        /// <summary>
        /// Set once in the constructor to Admin\Setup under the root directory. Both lock file
        /// paths and the file written by CreateComputerLock live here.
        /// </summary>
        private readonly string _LockDirectory;
        private string _Name;
        private string _RootDirectory;
        private string _DataDirectory;
        private string _AdvoAllDirectory;
        private string _CommonLockFile;
        private string _ComputerLockFile;

        /// <summary>
        /// Any argument with an extension is taken as a file and its folder becomes the data
        /// directory, so a directory whose name contains a dot is cut back to its parent. Example:
        /// D:\App\Data\x.ini gives data D:\App\Data, root D:\App, AdvoAll
        /// D:\App\Data\Config\AdvoAll, and lock files A3LOCK.DAT and A3LOCK_&lt;machine&gt;.DAT in
        /// D:\App\Admin\Setup.
        /// </summary>
        public CBestand(string IniFileOrDirectory, string Name = "")
        {
            _Name = Name;
            string DataDirectory = Path.HasExtension(IniFileOrDirectory) ? Path.GetDirectoryName(IniFileOrDirectory) : IniFileOrDirectory;
            _DataDirectory = DataDirectory;
            _RootDirectory = Path.GetDirectoryName(DataDirectory);
            _AdvoAllDirectory = Path.Combine(DataDirectory, @"Config\AdvoAll");
            // Reads RootDirectory, which only has a value because _RootDirectory was set two
            // statements earlier. Moving this line up would pass null to Path.Combine.
            _LockDirectory = Path.Combine(RootDirectory, @"Admin\Setup");
            _CommonLockFile = Path.Combine(_LockDirectory, "A3LOCK.DAT");
            _ComputerLockFile = Path.Combine(_LockDirectory, $"A3LOCK_{CEnvironment.MachineName}.DAT");
        }

        public string Name
        {
            get
            {
                return _Name;
            }
        }

        public string RootDirectory
        {
            get
            {
                return _RootDirectory;
            }
        }

        public string DataDirectory
        {
            get
            {
                return _DataDirectory;
            }
        }

        public string AdvoAllDirectory
        {
            get
            {
                return _AdvoAllDirectory;
            }
        }

        private string CommonLockFile
        {
            get
            {
                return _CommonLockFile;
            }
        }

        private string ComputerLockFile
        {
            get
            {
                return _ComputerLockFile;
            }
        }

        /// <summary>
        /// Short form that uses this computer's and this user's names, which CEnvironment has
        /// already stripped of '$'.
        /// </summary>
        public string GetStatusFQPN(string AppName, string Id)
        {
            return GetStatusFQPN(AppName, CEnvironment.MachineName, CEnvironment.UserName, Id);
        }

        public string GetStatusFQPN(string AppName, string Computer, string User, string Id)
        {
            return GetFQPN(AppName, Computer, User, Id, "status");
        }

        public string GetActionFQPN(string AppName, string Id)
        {
            return GetActionFQPN(AppName, CEnvironment.MachineName, CEnvironment.UserName, Id);
        }

        public string GetActionFQPN(string AppName, string Computer, string User, string Id)
        {
            return GetFQPN(AppName, Computer, User, Id, "action");
        }

        /// <summary>
        /// Checks in order and stops at the first hit: the common lock file held open by another
        /// process, the computer lock file merely existing, then the user lock in the ini file.
        /// Unlike IsSetupLocked, an unused computer lock file counts as a lock here. A missing
        /// common file counts as unlocked, and a sharing violation costs a 500 ms wait before the
        /// answer.
        /// </summary>
        public bool IsLocked()
        {
            if (IsLocked(CommonLockFile))
            {
                CLog.LogDebug($"LockDatei {CommonLockFile} gesperrt", this);
                return true;
            }
            else if (File.Exists(ComputerLockFile))
            {
                CLog.LogDebug($"LockDatei {ComputerLockFile} existiert", this);
                return true;
            }
            else if (HasUserLock())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests both lock files by opening them, so a file that exists but is not held open does
        /// not lock here. Each busy file adds the 500 ms recheck.
        /// </summary>
        public bool IsSetupLocked()
        {
            return IsLocked(ComputerLockFile) || IsLocked(CommonLockFile) || HasUserLock();
        }

        /// <summary>
        /// Returns whether the file existed before the call. A failing File.Delete throws to the
        /// caller instead of returning false.
        /// </summary>
        public bool DeleteComputerLockFile()
        {
            bool exists = File.Exists(ComputerLockFile);
            if (exists)
            {
                File.Delete(ComputerLockFile);
                CLog.LogInfo($"Lockdatei {ComputerLockFile} wurde gelöscht", null);
            }

            return exists;
        }

        /// <summary>
        /// Deletes .status and .action files whose last write is more than two hours before now, in
        /// local time. The extension check is case-sensitive, so a .STATUS file stays. GetFiles
        /// throws if the AdvoAll directory is missing.
        /// </summary>
        public void CleanupAdvoAllDirectory()
        {
            DateTime twoHoursAgo = DateTime.Now.AddHours(-2);
            foreach (FileInfo fi in new DirectoryInfo(AdvoAllDirectory).GetFiles().Where(x => DateTime.Compare(x.LastWriteTime, twoHoursAgo) < 0))
            {
                if (fi.Extension == ".status" || fi.Extension == ".action")
                {
                    CConcurrentFile.Delete(fi.FullName);
                    CLog.LogInfo($"Verwaiste Datei {fi.Name} gelöscht", this);
                }
            }
        }

        /// <summary>
        /// Creates or empties A3LOCK_&lt;Computer&gt;.DAT for any named computer, not only this
        /// one, and IsLocked then sees that file through File.Exists. Admin\Setup must already
        /// exist, or the open fails after CConcurrentFile's retries.
        /// </summary>
        public void CreateComputerLock(string Computer)
        {
            string ComputerLockfileName = Path.Combine(_LockDirectory, $"A3LOCK_{Computer}.DAT");
            CConcurrentFile.WriteAllText(ComputerLockfileName, "");
            CLog.LogInfo($"Lockdatei für Computer {Computer} erstellt.", this);

        }
        /// <summary>
        /// Lower-cases the path before hashing, so two paths that Equals treats as equal because
        /// they differ only in case get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return AdvoAllDirectory.ToLowerInvariant().GetHashCode(StringComparison.Ordinal);
        }

        /// <summary>
        /// Two instances are equal when their AdvoAll directories match, ignoring case, even if
        /// their names differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CBestand otherBestand))
            {
                return false;
            }

            return string.Equals(AdvoAllDirectory, otherBestand.AdvoAllDirectory, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Opens the file for read-write while sharing read-write, so the open only fails when
        /// another handle denies sharing. A missing file or folder means unlocked. A sharing
        /// violation (low 16 bits of HResult equal 32) is rechecked once after 500 ms and reported
        /// as locked only if it recurs. Other I/O errors reach the caller.
        /// </summary>
        private bool IsLocked(string Path, bool SecondTry = false)
        {
            // Liefert True falls Datei gesperrt ist
            try
            {
                try
                {
                    using (var fs = new FileStream(Path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Access can be denied because of a read-only attribute, so the attributes are
                    // reset to Normal and the open is tried once more. A second access error
                    // propagates, while a sharing violation goes to the handlers below.
                    CLog.LogDebug($"UnauthorizedAccessException beim Überprüfen ob Datei {Path} gesperrt ist.", this);

                    // http://stackoverflow.com/questions/7254408/checking-a-file-for-read-only-permissions-using-c-sharp
                    // http://stackoverflow.com/questions/34443453/checking-file-lock-vb-net-2012
                    File.SetAttributes(Path, FileAttributes.Normal);
                    using (var fs = new FileStream(Path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                    }
                }

                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }

            catch (IOException ex) when ((ex.HResult & 0xFFFF) == 32)
            {
                // If Datei ist definitiv gesperrt (beim zweiten Mal, nachdem wir ein wenig gewartet haben),
                // dann geben wir SOFORT das Ergebnis zurück. M. E. ein Bug in der .NET Runtime. Wird eine Datei gesperrt, benötigt STATUS_USER_MAPPED_FILE
                // unter Windows 7/32Bit knappe 30ms um ERROR_SHARING_VIOLATION an .NET weiterzugeben.

                if (SecondTry)
                {
                    return true;
                }

                CLog.LogDebug($"Datei {Path} wurde gesperrt. Erneut testen um sicherzugehen, dass die Datei wirklich gesperrt wurde, Exception: {ex.Message}", this);
                Thread.Sleep(500);
                return IsLocked(Path, true);
            }
        }

        /// <summary>
        /// Prefixes a non-empty Id with '$'. Example: App, PC1, U1, Id 7 and status give
        /// &lt;AdvoAll&gt;\PC1$U1$App$7.status; with an empty or null Id the name is
        /// PC1$U1$App.status.
        /// </summary>
        private string GetFQPN(string AppName, string Computer, string User, string Id, string Extension)
        {
            if (!string.IsNullOrEmpty(Id))
            {
                Id = $"${Id}";
            }

            return Path.Combine(AdvoAllDirectory, $"{Computer}${User}${AppName}{Id}.{Extension}");
        }

        /// <summary>
        /// Any non-empty LockForUser value in the section Benutzer Default of the data directory's
        /// ini file locks the data set. A missing file or key reads as empty and means no lock.
        /// Each call that finds a lock logs it at Info level.
        /// </summary>
        private bool HasUserLock()
        {
            bool retVal = false;
            string evvovioIni = Path.Combine(DataDirectory, "Evvovio.ini");
            string lockForUser = ReadValue(evvovioIni, "LockForUser", "Benutzer Default");
            if (!string.IsNullOrEmpty(lockForUser))
            {
                CLog.LogInfo($"HasUserLock EVVOVIO in der '{evvovioIni}' ist mit 'LockForUser' von '{lockForUser}' gesperrt.", this);
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Reads into a 255-char buffer with an empty default, so an absent key returns empty.
        /// Trailing NULs are trimmed, and if the count returned by the API differs from the trimmed
        /// length, an InvalidOperationException is thrown. Example: the value abc returns 3 and
        /// trims to abc, so the check passes.
        /// </summary>
        public static string ReadValue(string IniPath, string Key, string Section)
        {
            var returnVal = new char[255];
            int returnCount = NativeMethods.GetPrivateProfileString(Section, Key, string.Empty, returnVal, 255, IniPath);
            string inifileResult = new string(returnVal).TrimEnd("\0".ToCharArray());
            if (returnCount != inifileResult.Length)
            {
                throw new InvalidOperationException("Buffer ist zu klein");
            }

            return inifileResult.ToString();
        }
    }
}
