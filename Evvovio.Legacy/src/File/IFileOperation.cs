using System.Collections.Generic;

namespace Evvovio.Legacy.File
{
    /// <summary>
    /// Interfaces für Dateioperationen, z.B.löschen, kopieren etc.
    /// </summary>
    public interface IFileOperation
    {
        /// <summary>
        /// Einstellbare Verwendung der shFileOperation Routine statt der .net Framework basierenden File.XYZ Routine.
        /// </summary>
        bool AlwaysUseSHFileOperation { get; set; }

        /// <summary>
        /// Die Collection der zu blockierenden Dateien/Directories. (z.B. "test.txt")
        /// </summary>
        /// <remarks>
        /// Sobald die LW-Buchstaben gemapt sind, werden nicht nur die hinzugefügten, 
        /// sondern auch die gemappten Pfadangaben geblockt.
        /// Evtl. vorhandene 'test.txt' und 'X:\path\to\test.txt' werden also nicht gelöscht, ist 'X:' auf 'Y:' gemapped.
        /// </remarks>
        ISet<string> FileBlackList { get; }

        /// <summary>
        /// Die Collection der zu blockierenden Dateien/Directories z.B. "c:\windows").
        /// </summary>
        /// <remarks>
        /// Sobald die LW-Buchstaben gemapt sind, werden nicht nur die hinzugefügten, 
        /// sondern auch die gemappten Pfadangaben geblockt.
        /// Evtl. vorhandene 'c:\windows' und 'X:\windows' werden also nicht gelöscht, ist 'X:' auf 'c:' gemapped.
        /// </remarks>
        ISet<string> DirectoryBlackList { get; }

        /// <summary>
        /// Überprüfen, ob das File in Benutzung ist
        /// </summary>
        /// <param name="path">FullQualifiedPath+Name des Files.</param>
        /// <returns>true, wenn File in Benutzung, false wenn File nicht in Benutzung.</returns>
        bool IsFileInUse(string path);

        /// <summary>
        /// Try a File Operation, source and target can contain wildcards for multiple selections.
        /// </summary>
        /// <param name="source">Quellpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="target">Zielpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <returns>true, wenn erfolgreich, sonst false.</returns>
        bool TryCopy(string source, string target,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation);

        /// <summary>
        /// Try a File Operation, source and target can contain wildcards for multiple selections.
        /// </summary>
        /// <param name="fileOrDirectory">Datei oder Ordner der gelöscht werden soll.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <returns>true, wenn erfolgreich, sonst false.</returns>
        bool TryDelete(string fileOrDirectory,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation);

        /// <summary>
        /// Try a File Operation, source and target can contain wildcards for multiple selections.
        /// </summary>
        /// <param name="source">Quellpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="target">Zielpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <returns>true, wenn erfolgreich, sonst false.</returns>
        bool TryMove(string source, string target,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation);

        /// <summary>
        /// Try a File Operation, source and target can contain wildcards for multiple selections.
        /// </summary>
        /// <param name="source">Quellname, kann auch Platzhalter enthalten.</param>
        /// <param name="target">Zielname, kann auch Platzhalter enthalten.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <returns>true, wenn erfolgreich, sonst false.</returns>
        bool TryRename(string source, string target,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation);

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
        void Copy(string source, string target,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation);

        /// <summary>
        /// File Operation
        /// </summary>
        /// <param name="fileOrDirectory">Datei oder Ordner der gelöscht werden soll.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <exception cref="FileOperationException">Allgemeiner Error, detaillierte Informationen stecken in der die Exception.</exception>
        void Delete(string fileOrDirectory,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation);

        /// <summary>
        /// File Operation, source and target can contain wildcards for multiple selections.
        /// </summary>
        /// <param name="source">Quellpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="target">Zielpfad, kann auch Platzhalter enthalten.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <exception cref="FileOperationInvalidOperationException">Ungültige Operation, wenn Quelle oder Ziel nicht existiert. Ziel nur UNC-Properways ohne Mapping.</exception>
        /// <exception cref="FileOperationAccessDeniedException">Zugriff nicht möglich.</exception>
        /// <exception cref="FileOperationException">Allgemeiner Error, detaillierte Informationen stecken in der die Exception.</exception>
        void Move(string source, string target,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation);

        /// <summary>
        /// File Operation, source and target can contain wildcards for multiple selections.
        /// </summary>
        /// <param name="source">Quellname, kann auch Platzhalter enthalten.</param>
        /// <param name="target">Zielname, kann auch Platzhalter enthalten.</param>
        /// <param name="flags">Optionen (wie z.B. Silent).</param>
        /// <exception cref="FileOperationInvalidOperationException">Ungültige Operation, wenn Quelle oder Ziel nicht existiert. Ziel nur UNC-Properways ohne Mapping.</exception>
        /// <exception cref="FileOperationAccessDeniedException">Zugriff nicht möglich.</exception>
        /// <exception cref="FileOperationException">Allgemeiner Error, detaillierte Informationen stecken in der die Exception.</exception>
        void Rename(string source, string target,
            FileOperationOptions flags = FileOperationOptions.Silent | FileOperationOptions.NoConfirmation);

        /// <summary>
        /// Sets attributes on the file at the drive-mapped path; every path-taking member below
        /// maps the path the same way before use.
        /// </summary>
        void SetAttributes(string path, System.IO.FileAttributes fileAttributes);

        System.IO.FileAttributes GetAttributes(string path);

        /// <summary>
        /// Creates or truncates the file at the mapped path; the caller owns and must dispose the
        /// returned stream.
        /// </summary>
        System.IO.FileStream Create(string path);

        /// <summary>
        /// Defaults to read-write access that other handles may also share for reading and writing.
        /// </summary>
        System.IO.FileStream OpenFile(string path, System.IO.FileMode mode,
            System.IO.FileAccess fileAccess = System.IO.FileAccess.ReadWrite,
            System.IO.FileShare fileShare = System.IO.FileShare.ReadWrite);

        bool ExistsFile(string path);

        /// <summary>
        /// When encoding is null, UTF-8 is used for this and for every other text reader and writer
        /// below.
        /// </summary>
        void WriteAllText(string path, string contents, System.Text.Encoding encoding = null);
        string ReadAllText(string path, System.Text.Encoding encoding = null);

        string[] ReadAllLines(string path, System.Text.Encoding encoding = null);
        void WriteAllLines(string path, string[] contents, System.Text.Encoding encoding = null);

        /// <summary>
        /// Reads lazily, so the file stays open until the sequence is fully enumerated or disposed.
        /// </summary>
        IEnumerable<string> ReadLines(string path, System.Text.Encoding encoding = null);
        void WriteAllLines(string path, IEnumerable<string> contents, System.Text.Encoding encoding = null);

        byte[] ReadAllBytes(string path);
        void WriteAllBytes(string path, byte[] bytes);

        System.DateTime GetFileCreationTime(string path);
        System.DateTime GetFileCreationTimeUtc(string path);

        System.DateTime GetFileLastAccessTime(string path);
        System.DateTime GetFileLastAccessTimeUtc(string path);

        System.DateTime GetFileLastWriteTime(string path);
        System.DateTime GetFileLastWriteTimeUtc(string path);
        
        void SetFileCreationTime(string path, System.DateTime creationTime);
        void SetFileCreationTimeUtc(string path, System.DateTime creationTimeUtc);
        
        void SetFileLastAccessTime(string path, System.DateTime lastAccessTime);
        void SetFileLastAccessTimeUtc(string path, System.DateTime lastAccessTimeUtc);
        
        void SetFileLastWriteTime(string path, System.DateTime lastWriteTime);
        void SetFileLastWriteTimeUtc(string path, System.DateTime lastWriteTimeUtc);

        bool ExistsDirectory(string path);

        System.DateTime GetDirectoryCreationTime(string path);
        System.DateTime GetDirectoryCreationTimeUtc(string path);

        System.DateTime GetDirectoryLastAccessTime(string path);
        System.DateTime GetDirectoryLastAccessTimeUtc(string path);

        System.DateTime GetDirectoryLastWriteTime(string path);
        System.DateTime GetDirectoryLastWriteTimeUtc(string path);

        void SetDirectoryCreationTime(string path, System.DateTime creationTime);
        void SetDirectoryCreationTimeUtc(string path, System.DateTime creationTimeUtc);

        void SetDirectoryLastAccessTime(string path, System.DateTime lastAccessTime);
        void SetDirectoryLastAccessTimeUtc(string path, System.DateTime lastAccessTimeUtc);

        void SetDirectoryLastWriteTime(string path, System.DateTime lastWriteTime);
        void SetDirectoryLastWriteTimeUtc(string path, System.DateTime lastWriteTimeUtc);

        System.IO.DirectoryInfo CreateDirectory(string path);
        
        /// <summary>
        /// A null searchPattern lists every entry in the top directory only.
        /// </summary>
        IEnumerable<string> EnumerateFiles(string path, string searchPattern = null);
        IEnumerable<string> EnumerateDirectories(string path, string searchPattern = null);
    }
}
