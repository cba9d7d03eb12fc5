/*
 * Wraps Windows file-system access so that each incoming path first passes through the injected
 * drive mapper, then runs either through the shell routine SHFileOperation or through System.IO
 * code. Copy, move, rename and delete come in throwing and Try forms; both trim trailing
 * backslashes, ask UseUnsafeFileOperation which route fits the flags and paths, and then call
 * UnsafeFileOperation or NetFileOperation. The System.IO route splits multi-entry sources on
 * NativeMethods.FILE_CHAR_SEP, expands wildcards itself, merges directories recursively and can
 * rename on collision. Directory deletes on both routes consult two case-insensitive blacklists
 * whose entries are stored in mapped form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Evvovio.Legacy.Arguments;
using Evvovio.Legacy.Extensions;
using Serilog;

namespace Evvovio.Legacy.File
{
    /// <summary>
    /// Holds no state besides the mapper, the two blacklists and the AlwaysUseSHFileOperation
    /// switch; the static helpers work only on paths that the public members have already mapped.
    /// </summary>
    internal class FileOperation : IFileOperation
    {
        /// <summary>
        /// Static Serilog logger tagged with this class as source context and shared by all
        /// instances; it records blocked directory deletes and the failures that the Try methods
        /// turn into false.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.Logger.ForContext<FileOperation>();
        /// <summary>
        /// Translates every caller-supplied path before any file-system call; the private helpers
        /// expect already mapped paths and never map again.
        /// </summary>
        private readonly IDriveMapper driveMapper;

        [SuppressMessage("Globalization", "CA1307:Specify StringComparison", Justification = "<Ausstehend>")]
        public FileOperation(IDriveMapper driveMapper)
        {
            this.driveMapper = driveMapper;
            // Both blacklists share the mapper, so entries and lookups are mapped the same way,
            // and they compare ordinally ignoring case, so 'C:\Windows' and 'c:\windows' count as
            // one entry.
            FileBlackList = new CustomHashSet(this.driveMapper, StringComparer.OrdinalIgnoreCase);
            DirectoryBlackList = new CustomHashSet(this.driveMapper, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Einstellbare Verwendung der shFileOperation Routine statt der .net Framework basierenden File.XYZ Routine.
        /// </summary>
        public bool AlwaysUseSHFileOperation { get; set; }

        /// <summary>
        /// Die Collection der zu blockierenden Dateien/Directories. (z.B. "test.txt")
        /// </summary>
        /// <remarks>
        /// Sobald die LW-Buchstaben gemapt sind, werden nicht nur die hinzugefügten, 
        /// sondern auch die gemappten Pfadangaben geblockt.
        /// Evtl. vorhandene 'test.txt' und 'X:\path\to\test.txt' werden also nicht gelöscht, ist 'X:' auf 'Y:' gemapped.
        /// </remarks>
        public ISet<string> FileBlackList { get; }

        /// <summary>
        /// Die Collection der zu blockierenden Dateien/Directories z.B. "c:\windows").
        /// </summary>
        /// <remarks>
        /// Sobald die LW-Buchstaben gemapt sind, werden nicht nur die hinzugefügten, 
        /// sondern auch die gemappten Pfadangaben geblockt.
        /// Evtl. vorhandene 'c:\windows' und 'X:\windows' werden also nicht gelöscht, ist 'X:' auf 'c:' gemapped.
        /// </remarks>
        public ISet<string> DirectoryBlackList { get; }

        /// <summary>
        /// Überprüfen, ob das File in Benutzung ist
        /// </summary>
        /// <param name="path">FullQualifiedPath+Name des Files.</param>
        /// <returns>true, wenn File in Benutzung, false wenn File nicht in Benutzung.</returns>
        public bool IsFileInUse(string path)
        {
            Boolean isInUse = false;
            // Opens the existing file for writing with share mode 0, asking for exclusive access;
            // if another handle is open on the file, Windows refuses the open with a sharing
            // violation.
            IntPtr handle = NativeMethods.CreateFileW(driveMapper.MapPath(path), 
                NativeMethods.GENERIC_WRITE, 
                0, IntPtr.Zero, 
                NativeMethods.OPEN_EXISTING, 
                (int)(NativeMethods.FILE_ATTRIBUTE.Normal | NativeMethods.FILE_ATTRIBUTE.PosixSemantics | NativeMethods.FILE_ATTRIBUTE.OpenReparsePoint), 
                IntPtr.Zero);

            if (handle == new IntPtr(-1)) // Eigentlich -1, aber in IntPtr verpackt.
            {
                // Only a sharing violation counts as in use; a missing file, a bad path or denied
                // access also make the open fail but yield false.
                isInUse = (Marshal.GetLastWin32Error() == NativeMethods.ERROR_SHARING_VIOLATION);
            }
            else
            {
                // The open succeeded, so no other handle blocks the file; the handle is closed at
                // once so this probe does not itself keep the file locked.
                NativeMethods.CloseHandle(handle);
            }

            return isInUse;
        }

        /// <summary>
        /// Try a File Operation, source and target can contain wildcards for multiple selections.
        /// </summary>
        /// <param name="source">Quellpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="target">Zielpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <returns>true, wenn erfolgreich, sonst false.</returns>
        public bool TryCopy(string source, string target,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation)
        {
            // Paths are mapped here, before TryDoFileOperation routes them; a failure on either
            // route comes back as false rather than an exception.
            return TryDoFileOperation(NativeMethods.FileOpFunction.Copy, driveMapper.MapPath(source),
                driveMapper.MapPath(target), flags);
        }

        /// <summary>
        /// Try a File Operation, source and target can contain wildcards for multiple selections.
        /// </summary>
        /// <param name="fileOrDirectory">Datei oder Ordner der gelöscht werden soll.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <returns>true, wenn erfolgreich, sonst false.</returns>
        public bool TryDelete(string fileOrDirectory,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation)
        {
            // Delete has no target; null travels through TryDoFileOperation and, on the shell
            // route, becomes a To field holding only the two terminating null characters.
            return TryDoFileOperation(NativeMethods.FileOpFunction.Delete, driveMapper.MapPath(fileOrDirectory), null,
                flags);
        }

        /// <summary>
        /// Try a File Operation, source and target can contain wildcards for multiple selections.
        /// </summary>
        /// <param name="source">Quellpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="target">Zielpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <returns>true, wenn erfolgreich, sonst false.</returns>
        public bool TryMove(string source, string target,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation)
        {
            return TryDoFileOperation(NativeMethods.FileOpFunction.Move, driveMapper.MapPath(source),
                driveMapper.MapPath(target), flags);
        }

        /// <summary>
        /// Try a File Operation, source and target can contain wildcards for multiple selections.
        /// </summary>
        /// <param name="source">Quellname, kann auch Platzhalter enthalten.</param>
        /// <param name="target">Zielname, kann auch Platzhalter enthalten.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <returns>true, wenn erfolgreich, sonst false.</returns>
        public bool TryRename(string source, string target,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation)
        {
            // Both full paths are mapped; the System.IO route handles the rename only when both
            // lie in the same folder, otherwise SHFileOperation performs it.
            return TryDoFileOperation(NativeMethods.FileOpFunction.Rename, driveMapper.MapPath(source),
                driveMapper.MapPath(target), flags);
        }

        /// <summary>
        /// File Operation, source and target can contain wildcards for multiple selections.
        /// </summary>
        /// <param name="source">Quellpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="target">Zielpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <exception cref="FileOperationInvalidOperationException">Ungültige Operation, wenn Quelle oder Ziel nicht existiert. Ziel nur UNC-Properways ohne Mapping.</exception>
        /// <exception cref="FileOperationAccessDeniedException">Zugriff nicht möglich.</exception>
        /// <exception cref="FileOperationInvalidOperationException">Ungültige Operation, wenn Quelle oder Ziel nicht existiert. Ziel nur UNC-Properways ohne Mapping.</exception>
        /// <exception cref="FileOperationException">Allgemeiner Error, detaillierte Informationen stecken in der die Exception.</exception>
        public void Copy(string source, string target,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation)
        {
            // Unlike TryCopy, failures reach the caller: a nonzero shell result becomes an
            // IOException carrying the code, and System.IO exceptions propagate unchanged.
            DoFileOperation(NativeMethods.FileOpFunction.Copy, driveMapper.MapPath(source),
                driveMapper.MapPath(target), flags);
        }

        /// <summary>
        /// File Operation
        /// </summary>
        /// <param name="fileOrDirectory">Datei oder Ordner der gelöscht werden soll.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <exception cref="FileOperationException">Allgemeiner Error, detaillierte Informationen stecken in der die Exception.</exception>
        public void Delete(string fileOrDirectory,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation)
        {
            // Directories protected by the blacklists are skipped rather than reported, so this
            // call can return normally while leaving them in place.
            DoFileOperation(NativeMethods.FileOpFunction.Delete, driveMapper.MapPath(fileOrDirectory), null, flags);
        }

        /// <summary>
        /// File Operation, source and target can contain wildcards for multiple selections.
        /// </summary>
        /// <param name="source">Quellpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="target">Zielpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <exception cref="FileOperationInvalidOperationException">Ungültige Operation, wenn Quelle oder Ziel nicht existiert. Ziel nur UNC-Properways ohne Mapping.</exception>
        /// <exception cref="FileOperationAccessDeniedException">Zugriff nicht möglich.</exception>
        /// <exception cref="FileOperationException">Allgemeiner Error, detaillierte Informationen stecken in der die Exception.</exception>
        public void Move(string source, string target,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation)
        {
            DoFileOperation(NativeMethods.FileOpFunction.Move, driveMapper.MapPath(source), driveMapper.MapPath(target),
                flags);
        }

        /// <summary>
        /// File Operation, source and target can contain wildcards for multiple selections.
        /// </summary>
        /// <param name="source">Quellname, kann auch Platzhalter enthalten.</param>
        /// <param name="target">Zielname, kann auch Platzhalter enthalten.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <exception cref="FileOperationInvalidOperationException">Ungültige Operation, wenn Quelle oder Ziel nicht existiert. Ziel nur UNC-Properways ohne Mapping.</exception>
        /// <exception cref="FileOperationAccessDeniedException">Zugriff nicht möglich.</exception>
        /// <exception cref="FileOperationException">Allgemeiner Error, detaillierte Informationen stecken in der die Exception.</exception>
        public void Rename(string source, string target,
             FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation)
        {
            DoFileOperation(NativeMethods.FileOpFunction.Rename, driveMapper.MapPath(source), driveMapper.MapPath(target),
                flags);
        }

        public void SetAttributes(string path, FileAttributes fileAttributes)
        {
            // Same pattern as all the wrappers that follow: the path is mapped and handed
            // unchanged to the System.IO call, whose exceptions reach the caller directly.
            System.IO.File.SetAttributes(driveMapper.MapPath(path), fileAttributes);
        }

        public FileAttributes GetAttributes(string path)
        {
            return System.IO.File.GetAttributes(driveMapper.MapPath(path));
        }

        public FileStream Create(string path)
        {
            // An existing file is truncated; the returned stream is open and the caller must
            // dispose it.
            return System.IO.File.Create(driveMapper.MapPath(path));
        }

        public FileStream OpenFile(string path, FileMode mode, FileAccess fileAccess = FileAccess.ReadWrite, FileShare fileShare = FileShare.ReadWrite)
        {
            // The defaults give read-write access and read-write sharing, so other handles may
            // read and write the same file while this stream is open.
            return System.IO.File.Open(driveMapper.MapPath(path), mode, fileAccess, fileShare);
        }

        public bool ExistsFile(string path)
        {
            // File.Exists yields false for a directory and for an invalid or inaccessible path, so
            // false does not prove the file is absent.
            return System.IO.File.Exists(driveMapper.MapPath(path));
        }

        public void WriteAllText(string path, string contents, Encoding encoding = null)
        {
            // A null encoding falls back to Encoding.UTF8, which writes a UTF-8 byte-order mark at
            // the start of the file.
            System.IO.File.WriteAllText(driveMapper.MapPath(path), contents, encoding ?? Encoding.UTF8);
        }

        public string ReadAllText(string path, Encoding encoding = null)
        {
            return System.IO.File.ReadAllText(driveMapper.MapPath(path), encoding ?? Encoding.UTF8);
        }

        public string[] ReadAllLines(string path, Encoding encoding = null)
        {
            return System.IO.File.ReadAllLines(driveMapper.MapPath(path), encoding ?? Encoding.UTF8);
        }

        public void WriteAllLines(string path, string[] contents, Encoding encoding = null)
        {
            System.IO.File.WriteAllLines(driveMapper.MapPath(path), contents, encoding ?? Encoding.UTF8);
        }

        public IEnumerable<string> ReadLines(string path, Encoding encoding = null)
        {
            // The lines are read while the sequence is enumerated, so the file stays open until
            // enumeration ends or the enumerator is disposed.
            return System.IO.File.ReadLines(driveMapper.MapPath(path), encoding ?? Encoding.UTF8);
        }

        public void WriteAllLines(string path, IEnumerable<string> contents, Encoding encoding = null)
        {
            System.IO.File.WriteAllLines(driveMapper.MapPath(path), contents, encoding ?? Encoding.UTF8);
        }

        public byte[] ReadAllBytes(string path)
        {
            return System.IO.File.ReadAllBytes(driveMapper.MapPath(path));
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            System.IO.File.WriteAllBytes(driveMapper.MapPath(path), bytes);
        }

        public DateTime GetFileCreationTime(string path)
        {
            // The non-Utc variants return local time; each Utc twin returns the same instant
            // without conversion.
            return System.IO.File.GetCreationTime(driveMapper.MapPath(path));
        }

        public DateTime GetFileCreationTimeUtc(string path)
        {
            return System.IO.File.GetCreationTimeUtc(driveMapper.MapPath(path));
        }

        public DateTime GetFileLastAccessTime(string path)
        {
            return System.IO.File.GetLastAccessTime(driveMapper.MapPath(path));
        }

        public DateTime GetFileLastAccessTimeUtc(string path)
        {
            return System.IO.File.GetLastAccessTimeUtc(driveMapper.MapPath(path));
        }

        public DateTime GetFileLastWriteTime(string path)
        {
            return System.IO.File.GetLastWriteTime(driveMapper.MapPath(path));
        }

        public DateTime GetFileLastWriteTimeUtc(string path)
        {
            return System.IO.File.GetLastWriteTimeUtc(driveMapper.MapPath(path));
        }

        public void SetFileCreationTime(string path, DateTime creationTime)
        {
            System.IO.File.SetCreationTime(driveMapper.MapPath(path), creationTime);
        }

        public void SetFileCreationTimeUtc(string path, DateTime creationTimeUtc)
        {
            System.IO.File.SetCreationTimeUtc(driveMapper.MapPath(path), creationTimeUtc);
        }

        public void SetFileLastAccessTime(string path, DateTime lastAccessTime)
        {
            System.IO.File.SetLastAccessTime(driveMapper.MapPath(path), lastAccessTime);
        }

        public void SetFileLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc)
        {
            System.IO.File.SetLastAccessTimeUtc(driveMapper.MapPath(path), lastAccessTimeUtc);
        }

        public void SetFileLastWriteTime(string path, DateTime lastWriteTime)
        {
            System.IO.File.SetLastWriteTime(driveMapper.MapPath(path), lastWriteTime);
        }

        public void SetFileLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc)
        {
            System.IO.File.SetLastWriteTimeUtc(driveMapper.MapPath(path), lastWriteTimeUtc);
        }

        public bool ExistsDirectory(string path)
        {
            // Directory.Exists yields false when the path names a file.
            return Directory.Exists(driveMapper.MapPath(path));
        }

        public DateTime GetDirectoryCreationTime(string path)
        {
            return Directory.GetCreationTime(driveMapper.MapPath(path));
        }

        public DateTime GetDirectoryCreationTimeUtc(string path)
        {
            return Directory.GetCreationTimeUtc(driveMapper.MapPath(path));
        }

        public DateTime GetDirectoryLastAccessTime(string path)
        {
            return Directory.GetLastAccessTime(driveMapper.MapPath(path));
        }

        public DateTime GetDirectoryLastAccessTimeUtc(string path)
        {
            return Directory.GetLastAccessTimeUtc(driveMapper.MapPath(path));
        }

        public DateTime GetDirectoryLastWriteTime(string path)
        {
            return Directory.GetLastWriteTime(driveMapper.MapPath(path));
        }

        public DateTime GetDirectoryLastWriteTimeUtc(string path)
        {
            return Directory.GetLastWriteTimeUtc(driveMapper.MapPath(path));
        }

        public void SetDirectoryCreationTime(string path, DateTime creationTime)
        {
            Directory.SetCreationTime(driveMapper.MapPath(path), creationTime);
        }

        public void SetDirectoryCreationTimeUtc(string path, DateTime creationTimeUtc)
        {
            Directory.SetCreationTimeUtc(driveMapper.MapPath(path), creationTimeUtc);
        }

        public void SetDirectoryLastAccessTime(string path, DateTime lastAccessTime)
        {
            Directory.SetLastAccessTime(driveMapper.MapPath(path), lastAccessTime);
        }

        public void SetDirectoryLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc)
        {
            Directory.SetLastAccessTimeUtc(driveMapper.MapPath(path), lastAccessTimeUtc);
        }

        public void SetDirectoryLastWriteTime(string path, DateTime lastWriteTime)
        {
            Directory.SetLastWriteTime(driveMapper.MapPath(path), lastWriteTime);
        }

        public void SetDirectoryLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc)
        {
            Directory.SetLastWriteTimeUtc(driveMapper.MapPath(path), lastWriteTimeUtc);
        }

        public DirectoryInfo CreateDirectory(string path)
        {
            // Creates every missing parent folder as well and does not fail when the directory
            // already exists.
            return Directory.CreateDirectory(driveMapper.MapPath(path));
        }

        public IEnumerable<string> EnumerateFiles(string path, string searchPattern = null)
        {
            // A null pattern selects the overload without one, which lists every file; either way
            // only the top folder is searched, not its subfolders.
            if (searchPattern != null)
            {
                return Directory.EnumerateFiles(driveMapper.MapPath(path), searchPattern);
            }
            else
            {
                return Directory.EnumerateFiles(driveMapper.MapPath(path));
            }
        }

        public IEnumerable<string> EnumerateDirectories(string path, string searchPattern = null)
        {
            if (searchPattern != null)
            {
                return Directory.EnumerateDirectories(driveMapper.MapPath(path), searchPattern);
            }
            else
            {
                return Directory.EnumerateDirectories(driveMapper.MapPath(path));
            }
        }

        private static void RenameFile(string source, string destination, FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation)
        {
            // Without RenameOnCollision the destination stays as given; with it an occupied name
            // gets a counter but no ' - Kopie' suffix, so an existing 'D:\t\b.txt' becomes 'D:\t\b
            // (2).txt'.
            destination = CheckCollision(destination, flags.HasFlag(FileOperationOptions.RenameOnCollision), false);

            FileInfo fileInfo = new FileInfo(source);
            if (fileInfo.Exists)
            {
                FileInfo destinationFileInfo = new FileInfo(destination);
                // An existing destination file is deleted first so MoveTo can succeed; the name
                // comparison skips this when source and destination differ only in case, as in
                // renaming 'a.txt' to 'A.txt', where deleting the destination would delete the
                // source itself.
                if (destinationFileInfo.Exists && !string.Equals(destinationFileInfo.FullName, fileInfo.FullName, StringComparison.OrdinalIgnoreCase)) destinationFileInfo.Delete();
                fileInfo.MoveTo(destination);
            }
            else
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(source);
                if (directoryInfo.Exists)
                {
                    // A directory source is merged into the destination in move mode, which
                    // amounts to a plain directory move when the destination does not exist yet.
                    DirectoryMerge(directoryInfo, destination, false);
                }
                else
                {
                    throw new FileNotFoundException("Quelle " + source + " existiert nicht");
                }
            }
        }

        private static void CopyMoveFile(string source, string destination, FileOperationOptions flags, bool copy)
        {
            // A source containing '*' or '?' is read as one folder plus a name pattern; otherwise
            // it may hold several entries joined by FILE_CHAR_SEP.
            if (ContainsWildcard(source))
            {
                CopyMoveFileWildcard(source, destination, flags, copy);
            }
            else
            {
                CopyMoveFileList(source, destination, flags, copy);
            }
        }

        private static void CopyMoveFileWildcard(string source, string destination, FileOperationOptions flags, bool copy)
        {
            // The last segment is the pattern and the rest is the folder to search: 'C:\in\*.log'
            // gives 'C:\in' and '*.log'. Wildcards in the folder part are not expanded.
            var sourcePath = Path.GetDirectoryName(source);
            var searchTerm = Path.GetFileName(source);

            DirectoryInfo sourceDirectory = new DirectoryInfo(sourcePath);

            var files = sourceDirectory.EnumerateFiles(searchTerm, SearchOption.TopDirectoryOnly);

            // Here the destination is always a folder; it is created with any missing parents
            // before the first file arrives.
            if (!Directory.Exists(destination)) Directory.CreateDirectory(destination);

            foreach (var file in files)
            {
                var target = Path.Combine(destination, file.Name);
                // Collisions add the ' - Kopie' suffix: an occupied 'D:\out\a.txt' becomes
                // 'D:\out\a - Kopie.txt', and if that is taken too, 'D:\out\a - Kopie (2).txt'.
                target = CheckCollision(target, flags.HasFlag(FileOperationOptions.RenameOnCollision), true);
                // Moving a file onto its own path would delete it in the move branch below before
                // MoveTo runs, so this case is refused up front.
                if (!copy && string.Equals(file.FullName, target, StringComparison.OrdinalIgnoreCase)) throw new IOException("Datei '" + file.FullName + "' darf nicht auf sich selbst verschoben werden");

                if (copy)
                {
                    file.CopyTo(target, true);
                }
                else
                {
                    FileInfo targetFile = new FileInfo(target);
                    // FileInfo.MoveTo without an overwrite flag fails on an existing target, so
                    // the old target is removed first.
                    if (targetFile.Exists) targetFile.Delete();
                    file.MoveTo(target);
                }
            }

            //copy/move files only -> stop here
            if (flags.HasFlag(FileOperationOptions.FilesOnly)) return;

            // Folders are matched with the same pattern, so '*' selects both files and folders;
            // each matching folder is merged into a same-named folder under the destination.
            var directories = sourceDirectory.EnumerateDirectories(searchTerm, SearchOption.TopDirectoryOnly);

            foreach (var directory in directories)
            {
                var target = Path.Combine(destination, directory.Name);
                target = CheckCollision(target, flags.HasFlag(FileOperationOptions.RenameOnCollision), true);

                // Happens when the destination is the searched folder itself, e.g. 'C:\d\*' into
                // 'C:\d', where subfolder 'C:\d\x' would land on 'C:\d\x'.
                if (string.Equals(directory.FullName, target, StringComparison.OrdinalIgnoreCase)) throw new IOException("Ordner '" + directory.FullName + "' darf nicht auf sich selbst verschoben/kopiert werden");

                // The destination folder itself matched the pattern, e.g. 'C:\d\*' into
                // 'C:\d\sub', so this would put a folder inside itself. A move is refused; a copy
                // needs RenameOnCollision and then copies only the subfolders, not the folder's
                // own files.
                if (string.Equals(directory.FullName, destination, StringComparison.OrdinalIgnoreCase))
                {
                    if (!copy) throw new IOException("Ordner '" + directory.FullName + "' darf nicht in einen eigenen Unterordner verschoben werden");
                    if (!flags.HasFlag(FileOperationOptions.RenameOnCollision)) throw new IOException("Ordner '" + directory.FullName + "' darf nicht in einen eigenen Unterordner kopiert werden");
                    DirectoryMerge(directory, target, true, false);
                }
                else
                {
                    DirectoryMerge(directory, target, copy);
                }
            }
        }

        private static void CopyMoveFileList(string source, string destination, FileOperationOptions flags, bool copy)
        {
            // Empty entries are dropped, so doubled or trailing separators do not produce blank
            // paths.
            var sources = source.Split(new char[] { NativeMethods.FILE_CHAR_SEP }, StringSplitOptions.RemoveEmptyEntries);
            var targets = destination.Split(new char[] { NativeMethods.FILE_CHAR_SEP }, StringSplitOptions.RemoveEmptyEntries);

            // Without MultiDestinationFiles every source goes under the first target.
            if (!flags.HasFlag(FileOperationOptions.MultiDestinationFiles))
            {
                //only take first target
                targets = targets.Take(1).ToArray();
            }

            string targetPath = null;

            // Several sources with one target: the target is a folder that receives all of them
            // and is created if missing.
            if (sources.Length > 1 && targets.Length == 1)
            {
                targetPath = targets.First();
                DirectoryInfo targetFolder = new DirectoryInfo(targetPath);
                //create target directory for multiple file operation
                if (!targetFolder.Exists) targetFolder.Create();
            }

            // Every source is checked before the first copy or move, so a missing entry aborts the
            // batch with nothing changed; a failure later in the loop can still leave earlier
            // entries done.
            CheckSources(sources);

            for (int i = 0; i <= sources.Length - 1; i++)
            {
                // When UseUnsafeFileOperation has routed the call here, there is either a single
                // target or as many targets as sources, so targets[i] pairs source i with target
                // i.
                var target = targetPath ?? targets[i];

                // Into a folder, either the shared target or an existing directory, the source's
                // own name is appended: 'C:\a.txt' to an existing 'D:\out' gives 'D:\out\a.txt'.
                // Otherwise the target is the full new path, so 'D:\out' becomes a file named
                // 'out', and its parent folder is created.
                if (!string.IsNullOrEmpty(targetPath) || Directory.Exists(target))
                {
                    target = Path.Combine(target, Path.GetFileName(sources[i]));
                }
                else
                {
                    DirectoryInfo targetFolder = new DirectoryInfo(Path.GetDirectoryName(target));
                    if (!targetFolder.Exists) targetFolder.Create();
                }

                // Collisions get the ' - Kopie' suffix plus a counter, as in the wildcard branch.
                target = CheckCollision(target, flags.HasFlag(FileOperationOptions.RenameOnCollision), true);

                DirectoryInfo directory = new DirectoryInfo(sources[i]);

                // A source that is a folder is merged into the target; anything else is handled as
                // a file.
                if (directory.Exists)
                {
                    DirectoryMerge(directory, target, copy);
                }
                else
                {
                    FileInfo fileInfo = new FileInfo(sources[i]);

                    // Same self-move guard as in the wildcard branch: deleting the existing target
                    // before MoveTo would destroy the source.
                    if (!copy && string.Equals(fileInfo.FullName, target, StringComparison.OrdinalIgnoreCase)) throw new IOException("Datei '" + fileInfo.FullName + "' darf nicht auf sich selbst verschoben werden");

                    if (copy)
                    {
                        fileInfo.CopyTo(target, true);
                    }
                    else
                    {
                        FileInfo destinationFileInfo = new FileInfo(target);
                        if (destinationFileInfo.Exists) destinationFileInfo.Delete();
                        fileInfo.MoveTo(target);
                    }
                }
            }
        }

        /// <summary>
        /// Copies or moves a tree into destinationDirectory, merging with what is already there;
        /// includeFiles false skips only the source folder's own files, because the recursive calls
        /// use the default and include files again.
        /// </summary>
        private static void DirectoryMerge(DirectoryInfo sourceDirectory, string destinationDirectory, bool copy, bool includeFiles = true)
        {
            DirectoryInfo destinationInfo = new DirectoryInfo(destinationDirectory);

            //create destination folder
            if (copy && !destinationInfo.Exists)
            {
                destinationInfo.Create();
                // DirectoryInfo caches Exists; without Refresh the check below would still see
                // false and move the source away instead of copying it.
                destinationInfo.Refresh();
            }

            //nothing to merge, yet
            if (!destinationInfo.Exists)
            {
                // Reached only when moving: with no destination the whole tree moves in one step
                // and nothing needs merging.
                sourceDirectory.MoveTo(destinationDirectory);
                return;
            }

            if (includeFiles)
            {
                var sourceFiles = sourceDirectory.GetFiles();

                foreach (var sourceFile in sourceFiles)
                {
                    var targetFileName = Path.Combine(destinationDirectory, sourceFile.Name);

                    // Same self-move guard as the other move loops: the delete below would
                    // otherwise remove the source file.
                    if (!copy && string.Equals(sourceFile.FullName, targetFileName, StringComparison.OrdinalIgnoreCase)) throw new IOException("Datei '" + sourceFile.FullName + "' darf nicht auf sich selbst verschoben werden");

                    if (copy)
                    {
                        // In copy mode existing files in the destination are overwritten.
                        sourceFile.CopyTo(targetFileName, true);
                    }
                    else
                    {
                        FileInfo destinationFileInfo = new FileInfo(targetFileName);
                        // Moving into an occupied name removes the old file first, because MoveTo
                        // fails on an existing target.
                        if (destinationFileInfo.Exists) destinationFileInfo.Delete();
                        sourceFile.MoveTo(targetFileName);
                    }
                }
            }

            var sourceSubDirectory = sourceDirectory.GetDirectories();

            foreach (var subDirectory in sourceSubDirectory)
            {
                // Skips the subfolder that is the destination itself, which happens when a folder
                // is copied into its own subfolder; without this the recursion would keep copying
                // the destination into itself.
                if (!string.Equals(subDirectory.FullName, destinationInfo.FullName, StringComparison.OrdinalIgnoreCase)) DirectoryMerge(subDirectory, Path.Combine(destinationDirectory, subDirectory.Name), copy);
            }

            // After all contents are moved out, the source folder and its emptied subfolders are
            // removed; in copy mode the source stays.
            if (!copy) sourceDirectory.Delete(true);
        }

        /// <summary>
        /// Returns the path unchanged unless renameOnCollision is set and a file or directory
        /// already occupies it. For a file the extension follows the suffix and counter; for a
        /// directory the whole name is the stem. Counting starts at 2: with useSuffix 'a.txt' tries
        /// 'a - Kopie.txt', then 'a - Kopie (2).txt'; without it the first candidate is the
        /// occupied path itself, so the result starts at 'a (2).txt'.
        /// </summary>
        private static string CheckCollision(string path, Boolean renameOnCollision, Boolean useSuffix)
        {
            if (!renameOnCollision) return path;

            string extension = null;
            string filename = null;

            if (System.IO.File.Exists(path))
            {
                extension = Path.GetExtension(path);
                filename = Path.Combine(Path.GetDirectoryName(path),
                    Path.GetFileNameWithoutExtension(path));
            }
            else if (Directory.Exists(path))
            {
                filename = Path.Combine(Path.GetDirectoryName(path),
                    Path.GetFileName(path));
            }

            // filename stays null when nothing occupies the path, and the path is then returned as
            // it came.
            if (!string.IsNullOrEmpty(filename))
            {
                int i = 1;
                string suffix = useSuffix ? " - Kopie" : string.Empty;
                var newName = filename + suffix + extension;
                // Both kinds are tested so the new name clashes with neither a file nor a folder.
                while (System.IO.File.Exists(newName) || Directory.Exists(newName))
                {
                    i++;
                    newName = $"{filename}{suffix} ({i}){extension}";
                }

                path = newName;
            }

            return path;
        }

        /// <summary>
        /// Throws FileNotFoundException for the first entry that is neither a folder nor a file.
        /// </summary>
        private static void CheckSources(IEnumerable<string> sources)
        {
            foreach (var source in sources)
            {
                if (!Directory.Exists(source) && !System.IO.File.Exists(source))
                {
                    throw new FileNotFoundException("Quelle " + source + " existiert nicht");
                }
            }
        }

        private static Boolean ContainsWildcard(string path)
        {
            // A null path counts as having no wildcard; only '*' and '?' are recognized.
            return !(path is null) && (path.Contains('*', StringComparison.OrdinalIgnoreCase) ||
                                       path.Contains('?', StringComparison.OrdinalIgnoreCase));
        }

        private bool TryDoFileOperation(NativeMethods.FileOpFunction fileFunction, string source,
            string target,
            FileOperationOptions flags, IntPtr hwnd = default)
        {
            // Trailing backslashes are removed so Path.GetFileName and GetDirectoryName see the
            // last segment: 'C:\dir\' would give an empty file name, 'C:\dir' gives 'dir'.
            source = source.TrimEnd('\\');
            target = target?.TrimEnd('\\');

            if (UseUnsafeFileOperation(fileFunction, flags, source, target))
            {
                // SHFileOperation signals success with 0; any other code becomes false without
                // being logged.
                return UnsafeFileOperation(fileFunction, source, target, flags, hwnd) == 0;
            }
            else
            {
                try
                {
                    NetFileOperation(fileFunction, source, target, flags);
                    return true;
                }
                catch (Exception ex) when (ex.IsFileSystemException())
                {
                    // Only exceptions accepted by IsFileSystemException are logged and turned into
                    // false; any other exception still reaches the caller.
                    Log.Warning(ex, "Fehler bei einer Dateisystemoperation.");
                    return false;
                }
            }
        }

        private void DoFileOperation(NativeMethods.FileOpFunction fileFunction, string source,
            string target,
            FileOperationOptions flags, IntPtr hwnd = default)
        {
            source = source.TrimEnd('\\');
            target = target?.TrimEnd('\\');

            if (UseUnsafeFileOperation(fileFunction, flags, source, target))
            {
                // Shares routing and trimming with TryDoFileOperation but converts a nonzero shell
                // result into an IOException that carries the code.
                var ret = UnsafeFileOperation(fileFunction, source, target, flags, hwnd);
                if (ret != 0)
                {
                    throw new IOException($"Dateioperation konnte nicht durchgeführt werden, Fehlercode: {ret};");
                }
            }
            else
            {
                NetFileOperation(fileFunction, source, target, flags);
            }
        }

        /// <summary>
        /// Prüft auf Blacklist Verzeichnisse.
        /// </summary>
        /// <param name="path">Zu prüfendes Verzeichnis.</param>
        /// <returns></returns>
        [SuppressMessage("Globalization", "CA1307:Specify StringComparison", Justification = "<Ausstehend>")]
        private bool IsDirectoryDeleteAllowed(string path)
        {
            // Checks each entry of a possibly multi-entry delete source; wildcard entries and
            // entries that are not existing folders pass unchecked, and one blocked folder rejects
            // the whole operation.
            var fileSources = path.Split(new[] {NativeMethods.FILE_CHAR_SEP}, StringSplitOptions.RemoveEmptyEntries);

            foreach (var fileSource in fileSources)
            {
                if (!ContainsWildcard(fileSource))
                {
                    var directory = new DirectoryInfo(fileSource);
                    if (directory.Exists && !IsDirectoryDeleteAllowed(directory))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool IsDirectoryDeleteAllowed(DirectoryInfo directoryInfo)
        {
            // Blocks when any blacklisted directory begins with this folder's full path, that is,
            // lies inside it or is the folder itself: with 'C:\Windows' listed, deleting 'C:\' or
            // 'C:\Windows' is refused. The test is a case-insensitive string prefix.
            if (DirectoryBlackList.Any(x => x.StartsWith(directoryInfo.FullName, StringComparison.OrdinalIgnoreCase)))
            {
                Log.Warning(
                    "Es wurde versucht das Verzeichnis '{DirectoryName}' zu löschen.\r\nDas Verzeichnis oder eines seiner Unterverzeichnisse stehen aber auf der Blacklist.",
                    directoryInfo.FullName);

                return false;
            }

            // Walks the whole tree below the folder and compares only file names, not paths, with
            // FileBlackList, so one listed name anywhere beneath blocks the delete; the cost grows
            // with the number of files in the tree.
            if (directoryInfo.EnumerateFiles("*", SearchOption.AllDirectories)
                .Any(x => FileBlackList.Contains(x.Name)))
            {
                Log.Warning(
                    "Es wurde versucht ein Verzeichnis '{DirectoryName}' zu löschen.\r\nDas Verzeichnis enthält aber Dateien, die auf der Blacklist stehen.",
                    directoryInfo.FullName);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks the route: true sends the operation to SHFileOperation, false to the System.IO
        /// code. Checks run in order and the first that needs the shell wins. Example: Copy
        /// 'C:\a.txt' to 'D:\b' with the default Silent|NoConfirmation passes every check and ends
        /// in the Copy case with false.
        /// </summary>
        [SuppressMessage("Globalization", "CA1307:Specify StringComparison", Justification = "<Ausstehend>")]
        private bool UseUnsafeFileOperation(NativeMethods.FileOpFunction fileFunction,
            FileOperationOptions fileFlags 
            , string source, string target)
        {
            /*
             * Unsafe - Options with special UI (progress format, undo method, overwrite dialog)
                        left side is relative (*.*):
                        (arg1: \files\*.*) to (arg2: \target) - file "\target\files\*.*"
                        (arg1: \files)     to (arg2: \target) - folder "\target\files"
                        (arg1: \files\*)   to (arg2: \target) - folder content "\target\*" (incl. files "\target\*.*")

                        left side is determining *.* matches all files or folders (same result)
                        left side is absolute (\files\*.*):
                        (arg1: \files\*.*) to (arg2: \target) - folder content "\target\*"
                        (arg1: \files)     to (arg2: \target) - folder "\target\files"
                        (arg1: \files\*)   to (arg2: \target) - folder content "\target\*"
             */

            //use SHFileOperation
            if (AlwaysUseSHFileOperation)
                return true;

            // An empty or blank source is left for the shell to reject.
            if (string.IsNullOrWhiteSpace(source))
                return true;

            // Progress display and undo exist only in the shell routine, so either flag forces
            // that route.
            if (fileFlags.HasFlag(FileOperationOptions.SimpleProgress))
                return true;

            if (fileFlags.HasFlag(FileOperationOptions.AllowUndo))
                return true;

            // The System.IO code expands wildcards only in sources, never in targets.
            if (ContainsWildcard(target))
                return true;

            var sources = source.Split(new char[] { NativeMethods.FILE_CHAR_SEP },
                StringSplitOptions.RemoveEmptyEntries);
            // A null target, as in Delete, yields an empty list rather than a null array.
            var targets = target?.Split(new char[] { NativeMethods.FILE_CHAR_SEP },
                    StringSplitOptions.RemoveEmptyEntries)
                          ?? Array.Empty<string>();

            // The System.IO code does not resolve relative entries itself, so any unrooted source
            // goes to the shell.
            foreach (var s in sources)
            {
                if (!Path.IsPathRooted(s))
                    return true;
            }

            if (fileFunction != NativeMethods.FileOpFunction.Delete)
            {
                // Copy, Move and Rename need at least one target, and every target must be rooted
                // as well.
                if (targets.Length == 0)
                    return true;

                foreach (var t in targets)
                {
                    if (!Path.IsPathRooted(t))
                        return true;
                }
            }

            if (ContainsWildcard(sources.First()))
            {
                // The wildcard branch of CopyMoveFile handles one pattern into one folder only, so
                // a pattern combined with further entries goes to the shell.
                if (sources.Length > 1 || targets.Length > 1)
                    return true;
            }

            //NetFileOperation! ...SHFileOperation...
            if (!fileFlags.HasFlag(FileOperationOptions.Silent))
            {
                // Without Silent the shell shows its progress window, and a wildcard source is
                // always left to it here.
                if (ContainsWildcard(sources.First()))
                    return true;

                if (sources.Length == 1)
                {
                    //use NetFileOperation for small files less than 8 MB for SYSTEM (time is 2x faster than SHFileOperation)
                    var info = new FileInfo(sources.First());
                    // 8388608 bytes is 8 × 1024 × 1024. Silent is added only to this method's copy
                    // of the flags, for the switch below; the flags passed on to NetFileOperation
                    // stay as the caller gave them.
                    if (info.Exists && info.Length <= 8388608)
                        fileFlags |= FileOperationOptions.Silent; //NetFileOperation!
                }
            }

            switch (fileFunction)
            {
                case NativeMethods.FileOpFunction.Move:
                case NativeMethods.FileOpFunction.Copy:
                    // Copy and Move stay on System.IO only when they are silent and need no
                    // confirmation.
                    if (!fileFlags.HasFlag(FileOperationOptions.Silent))
                    {
                        //use SHFileOperation
                        return true;
                    }
                    if (!fileFlags.HasFlag(FileOperationOptions.NoConfirmation))
                    {
                        //use SHFileOperation
                        return true;
                    }
                    // With MultiDestinationFiles, pairing needs equal counts: 2 sources to 2
                    // targets stays on System.IO, 2 to 3 goes to the shell. Without the flag,
                    // extra targets are later cut to the first one by CopyMoveFileList.
                    if (targets.Length > 1 && fileFlags.HasFlag(FileOperationOptions.MultiDestinationFiles))
                    {
                        //use SHFileOperation for multi sources and multi targets
                        if (sources.Length != targets.Length)
                        {
                            return true; // "one to many" copy
                        }
                    }
                    return false; //NetFileOperation
                case NativeMethods.FileOpFunction.Rename:
                    // Rename stays on System.IO only when silent, wildcard-free, one entry each
                    // side and within one folder.
                    if (!fileFlags.HasFlag(FileOperationOptions.Silent))
                    {
                        //use SHFileOperation
                        return true;
                    }
                    if (ContainsWildcard(sources.First()))
                    {
                        //use SHFileOperation
                        return true;
                    }
                    if (sources.Length > 1 || targets.Length > 1)
                    {
                        //use SHFileOperation
                        return true;
                    }
                    // 'C:\a\x.txt' to 'C:\b\y.txt' changes folder and therefore goes to the shell.
                    // targets has at least one entry here because an empty list was routed away
                    // earlier.
                    if (!string.Equals(Path.GetDirectoryName(sources.First()), Path.GetDirectoryName(targets.First()),
                        StringComparison.OrdinalIgnoreCase))
                    {
                        //use SHFileOperation
                        return true;
                    }
                    if (!fileFlags.HasFlag(FileOperationOptions.RenameOnCollision))
                    {
                        if (System.IO.File.Exists(targets.First()) || Directory.Exists(targets.First()))
                        {
                            // An occupied target without RenameOnCollision: with NoConfirmation
                            // System.IO replaces the file or merges into the folder; without it
                            // the shell handles the conflict.
                            return !fileFlags.HasFlag(FileOperationOptions.NoConfirmation);
                        }
                    }
                    return false; //NetFileOperation
                case NativeMethods.FileOpFunction.Delete:
                    // A delete stays on System.IO only with both Silent and NoConfirmation set; if
                    // either is missing the shell performs it.
                    return !(fileFlags.HasFlag(FileOperationOptions.Silent) && fileFlags.HasFlag(FileOperationOptions.NoConfirmation));
                default:
                    // Any function value not named above goes to the shell.
                    return true; //SHFileOperation
            }
        }

        /// <summary>
        /// Calls SHFileOperation and returns its result, 0 meaning success. From and To end in two
        /// null characters because the shell reads them as null-separated lists closed by an empty
        /// entry; a null target yields only that terminator.
        /// </summary>
        private int UnsafeFileOperation(NativeMethods.FileOpFunction fileFunction, string source,
            string target,
            FileOperationOptions fileFlags, IntPtr hwnd)
        {
            /*
             * Unsafe - Options with special UI (progress format, undo method, overwrite dialog)
                        left side is relative (*.*):
                        (arg1: \files\*.*) to (arg2: \target) - file "\target\files\*.*"
                        (arg1: \files)     to (arg2: \target) - folder "\target\files"
                        (arg1: \files\*)   to (arg2: \target) - folder content "\target\*" (incl. files "\target\*.*")

                        left side is determining *.* matches all files or folders (same result)
                        left side is absolute (\files\*.*):
                        (arg1: \files\*.*) to (arg2: \target) - folder content "\target\*"
                        (arg1: \files)     to (arg2: \target) - folder "\target\files"
                        (arg1: \files\*)   to (arg2: \target) - folder content "\target\*"
             */

            var op = new NativeMethods.SHFILEOPSTRUCT
            {
                From = source + "\0\0",
                To = target + "\0\0",
                Flags = fileFlags,
                Func = fileFunction,
                Hwnd = hwnd
            };

            if (fileFunction == NativeMethods.FileOpFunction.Delete)
            {
                if (!IsDirectoryDeleteAllowed(source))
                {
                    // A delete that touches a blacklisted folder is dropped before the shell is
                    // called and reports 0, which callers treat as success.
                    return 0;
                }
            }

            return NativeMethods.SHFileOperation(ref op);
        }

        [SuppressMessage("Globalization", "CA1307:Specify StringComparison", Justification = "<Ausstehend>")]
        private void NetFileOperation(NativeMethods.FileOpFunction fileFunction, string source,
            string destination,
            FileOperationOptions fileFlags)
        {
            // Maps the function onto the System.IO helpers; Copy, Move and Rename require a
            // destination, while Delete takes none.
            switch (fileFunction)
            {
                case NativeMethods.FileOpFunction.Copy:
                    ArgumentGuard.ThrowIfNullOrEmpty(destination, nameof(destination));
                    CopyMoveFile(source, destination, fileFlags, true);
                    break;
                case NativeMethods.FileOpFunction.Move:
                    ArgumentGuard.ThrowIfNullOrEmpty(destination, nameof(destination));
                    CopyMoveFile(source, destination, fileFlags, false);
                    break;
                case NativeMethods.FileOpFunction.Rename:
                    ArgumentGuard.ThrowIfNullOrEmpty(destination, nameof(destination));
                    RenameFile(source, destination, fileFlags);
                    break;
                case NativeMethods.FileOpFunction.Delete:
                    DeleteFile(source, fileFlags);
                    break;
                default:
                    // Unreachable for the four known functions; any other value is rejected here
                    // rather than ignored.
                    throw new ArgumentException($"Unbekannte FileOpFunction '{fileFunction}'");
            }
        }

        private void DeleteFile(string source, FileOperationOptions flags)
        {
            // With a wildcard the last segment is a pattern matched in its folder only; matching
            // files are deleted without a blacklist check, while matching folders are deleted
            // recursively only if IsDirectoryDeleteAllowed agrees.
            if (ContainsWildcard(source))
            {
                var sourcePath = Path.GetDirectoryName(source);
                var searchTerm = Path.GetFileName(source);

                IEnumerable<DirectoryInfo> directories = null;

                DirectoryInfo sourceDirectory = new DirectoryInfo(sourcePath);

                var files = sourceDirectory.EnumerateFiles(searchTerm, SearchOption.TopDirectoryOnly);

                //delete folder
                if (!flags.HasFlag(FileOperationOptions.FilesOnly))
                {
                    // Folders are gathered only without FilesOnly; otherwise directories stays
                    // null, which the loop below tests.
                    directories = sourceDirectory.EnumerateDirectories(searchTerm, SearchOption.TopDirectoryOnly);
                }

                foreach (var file in files)
                {
                    file.Delete();
                }

                if (directories != null)
                {
                    foreach (var directory in directories)
                    {
                        if (IsDirectoryDeleteAllowed(directory))
                        {
                            // A blocked folder is skipped silently here, and only the warning from
                            // IsDirectoryDeleteAllowed records it.
                            directory.Delete(true);
                        }
                    }
                }
            }
            else
            {
                //single file or multiple file
                var sources = source.Split(new char[] { NativeMethods.FILE_CHAR_SEP },
                    StringSplitOptions.RemoveEmptyEntries);

                // Every entry is checked before the first delete, so a missing entry aborts the
                // batch with nothing removed.
                CheckSources(sources);

                foreach (var s in sources)
                {
                    //single file or multiple file
                    FileInfo file = new FileInfo(s);

                    // Each entry is tried as a file first, then as a folder; a blocked folder is
                    // left in place.
                    if (file.Exists)
                    {
                        file.Delete();
                    }
                    else
                    {
                        //specified folder
                        DirectoryInfo directory = new DirectoryInfo(s);
                        if (directory.Exists)
                        {
                            if (IsDirectoryDeleteAllowed(directory))
                            {
                                directory.Delete(true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ISet wrapper over a HashSet whose Add, Contains and Remove pass each item through the
        /// drive mapper first, so entries are stored and looked up in mapped form.
        /// </summary>
        [SuppressMessage("Globalization", "CA1307:Specify StringComparison", Justification = "<Ausstehend>")]
        private class CustomHashSet : ISet<string>
        {
            private readonly HashSet<string> set;
            private IDriveMapper driveMapper;

            public CustomHashSet(IDriveMapper driveMapper, IEqualityComparer<string> comparer)
            {
                this.driveMapper = driveMapper;
                // FileOperation supplies StringComparer.OrdinalIgnoreCase, so membership ignores
                // case.
                set = new HashSet<string>(comparer);
            }

            public int Count => set.Count;

            public bool IsReadOnly => false;

            public bool Add(string item)
            {
                // Returns false when the mapped form is already present, so two spellings that map
                // to the same path count as one entry.
                return set.Add(driveMapper.MapPath(item));
            }

            public void Clear()
            {
                set.Clear();
            }

            public bool Contains(string item)
            {
                // FileBlackList is queried with bare file names from IsDirectoryDeleteAllowed,
                // which are mapped here just like full paths.
                return set.Contains(driveMapper.MapPath(item));
            }

            public void CopyTo(string[] array, int arrayIndex)
            {
                set.CopyTo(array, arrayIndex);
            }

            /// <summary>
            /// Unlike Add, Contains and Remove, this and the other set-algebra members hand their
            /// items to the inner set without mapping them.
            /// </summary>
            public void ExceptWith(IEnumerable<string> other)
            {
                set.ExceptWith(other);
            }

            public IEnumerator<string> GetEnumerator()
            {
                // Yields the stored, mapped forms; IsDirectoryDeleteAllowed compares these against
                // DirectoryInfo.FullName.
                return set.GetEnumerator();
            }

            public void IntersectWith(IEnumerable<string> other)
            {
                set.IntersectWith(other);
            }

            public bool IsProperSubsetOf(IEnumerable<string> other)
            {
                return set.IsProperSubsetOf(other);
            }

            public bool IsProperSupersetOf(IEnumerable<string> other)
            {
                return set.IsProperSupersetOf(other);
            }

            public bool IsSubsetOf(IEnumerable<string> other)
            {
                return set.IsSubsetOf(other);
            }

            public bool IsSupersetOf(IEnumerable<string> other)
            {
                return set.IsSupersetOf(other);
            }

            public bool Overlaps(IEnumerable<string> other)
            {
                return set.Overlaps(other);
            }

            public bool Remove(string item)
            {
                return set.Remove(driveMapper.MapPath(item));
            }

            public bool SetEquals(IEnumerable<string> other)
            {
                return set.SetEquals(other);
            }

            public void SymmetricExceptWith(IEnumerable<string> other)
            {
                set.SymmetricExceptWith(other);
            }

            public void UnionWith(IEnumerable<string> other)
            {
                set.UnionWith(other);
            }

            void ICollection<string>.Add(string item)
            {
                // The explicit ICollection form routes through the mapping Add and discards its
                // bool result.
                Add(item);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
