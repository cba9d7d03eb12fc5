using Evvovio.BusinessModel;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Data.Extensions;
using System;
using System.IO;
using System.Linq;

namespace Evvovio.Dokumentverwaltung.Common;

/// <summary>
/// Extensions of IEvvovioContext for manipulating the dms tree and connecting or disconnecting a <see cref="IDmsElement"/> with a <see cref="IDokument"/> entry.
/// </summary>
public static class EvvovioContextDmsExtensions
{
    private static readonly ILocalizationService Localizer = global::Evvovio.Dokumentverwaltung.Common.Localizer.Instance;

    /// <summary>
    /// Rename folder and update all embedded <see cref="IDmsElement"/> and related <see cref="DocumentBaseClass.Dateipfad"/>.
    /// </summary>
    /// <param name="evvovioContext">context</param>
    /// <param name="path">old path</param>
    /// <param name="newPath">new path.</param>
    public static void ApplyRenamingOfFolderOnDmsElementsAndDokument(this IEvvovioContext evvovioContext, string path, string newPath)
    {
        ArgumentGuard.ThrowIfNull(evvovioContext);

        // Flat DMS types have no folder tree to rename; unlisted root types throw in
        // DmsSupportsFolder.
        if (!evvovioContext.DmsSupportsFolder(path))
        {
            throw new InvalidOperationException(Localizer.Localize("Der angegebene Pfad {0} unterstützt keine Ordnerstruktur", path));
        }

        // Both paths get a trailing separator so the lookups and UpdateDmsElement treat them as
        // folders.
        AddBackslash(ref path);
        AddBackslash(ref newPath);

        // Rejects the rename before any change when the target already exists, so no two elements
        // end up on the same path.
        if (evvovioContext.GetDmsElementByPath(newPath) is not null)
        {
            throw new InvalidOperationException(Localizer.Localize("{0} existiert bereits", newPath));
        }

        var dmsElement = evvovioContext.GetDmsElementByPath(path) ?? throw new InvalidOperationException(Localizer.Localize("Das DmsElement zum Pfad {0} existiert nicht.", path));

        // Only folders may be renamed, because the leaf documents' Dateipfad values are rewritten
        // from the folder's subtree.
        if (!dmsElement.IsFolder())
        {
            throw new InvalidOperationException(Localizer.Localize("{0} ist kein Ordner. Es können nur Ordner umbenannt werden.", path));
        }

        // Update DMSElement and corresponding leaf elements:
        evvovioContext.UpdateDmsElement(dmsElement, newPath);

        // Update all Dateipfad spalte in Dokument Tabelle based on the old path and changes
        evvovioContext.UpdateSpalteDokumentBasedOnDMSElementUpdate(dmsElement);
    }

    /// <summary>
    /// Set "DmsElement" based on "Dateipfad" of given <see cref="IDokument"/>.
    /// </summary>
    /// <param name="evvovioContext">context.</param>
    /// <param name="dokument">DocumentBaseClass to be added.</param>
    /// <param name="path">path the newly added document should point to.</param>
    public static void SetDmsElementByPath(this IEvvovioContext evvovioContext, IDokument dokument, string path)
    {
        ArgumentGuard.ThrowIfNull(evvovioContext);
        ArgumentGuard.ThrowIfNull(dokument);
        ArgumentGuard.ThrowIfNullOrEmpty(path);
        evvovioContext.ThrowIfDetached(dokument);

        // Missing folders and the file element are created as needed, and an existing element is
        // reused.
        dokument.DmsElement = evvovioContext.CreateOrGetDmsElement(path);
    }

    /// <summary>
    /// Updates <see cref="DmsElement"/> for given <see cref="DocumentBaseClass"/> based on "Dateipfad" and corresponding dms system.
    /// </summary>
    /// <param name="evvovioContext">Context.</param>
    /// <param name="dokument">Dokument to be updated.</param>
    /// <param name="path">Dateipfad with dms indicator preferred.</param>
    /// <exception cref="InvalidOperationException">Thrown when dokument does not have a dmsElement which should be updated.</exception>
    public static void UpdateDmsElementOfDokument(this IEvvovioContext evvovioContext, IDokument dokument, string path)
    {
        ArgumentGuard.ThrowIfNull(evvovioContext);
        ArgumentGuard.ThrowIfNull(dokument);
        ArgumentGuard.ThrowIfNullOrEmpty(path);
        evvovioContext.ThrowIfDetached(dokument);

        if (dokument.DmsElement is null)
        {
            throw new InvalidOperationException(Localizer.Localize("Dokument does not have a DmsElement which should be updated"));
        }

        // The element is updated in place, so every document sharing it sees the new path.
        evvovioContext.UpdateDmsElement(dokument.DmsElement, path);
    }

    /// <summary>
    /// Delete <see cref="DocumentBaseClass"/> from database including corresponding relations and corresponding <see cref="IDmsElement"/> (if necessary).
    /// </summary>
    /// <param name="evvovioContext">Context.</param>
    /// <param name="dokument">Dokument to be deleted.</param>
    /// <returns>True if corresponding <see cref="IDmsElement"/> was removed aswell.</returns>
    /// <exception cref="InvalidOperationException">Thrown when DocumentBaseClass cannot be deleted (Currently when model is still linked to TerminDokumente).</exception>
    public static bool DeleteDokument(this IEvvovioContext evvovioContext, IDokument dokument)
    {
        ArgumentGuard.ThrowIfNull(evvovioContext);
        ArgumentGuard.ThrowIfNull(dokument);
        evvovioContext.ThrowIfDetached(dokument);

        // Deletion is refused while appointment links block it; in that case nothing has been
        // changed yet.
        if (dokument.CanBeDeletedAccordinglyToAppointmentLinks() == false)
        {
            throw new InvalidOperationException(Localizer.Localize("Das Dokument kann nicht gelöscht werden, weil es von einem Termin verlinkt ist."));
        }

        foreach (ITerminDokument terminDokument in dokument.TerminDokumente)
        {
            evvovioContext.Delete(terminDokument);
        }

        foreach (IDokumentZusatz additionalInformation in dokument.Zusätze)
        {
            evvovioContext.Delete(additionalInformation);
        }

        // Appointments, postings and open items keep existing but lose their reference, so none of
        // them points to the deleted document.
        foreach (ITermin appointmentThatDependsOnDocument in evvovioContext.Termine.Where(t => t.DokumentId == dokument.Id))
        {
            appointmentThatDependsOnDocument.Dokument = null;
        }

        foreach (ILeistung postingThatDependsOnDocument in evvovioContext.LeistungenInklusiveVorlagen.Where(ls => ls.DokumentId == dokument.Id))
        {
            postingThatDependsOnDocument.Dokument = null;
        }

        foreach (IOffenerPosten openItemThatDependsOnDocument in evvovioContext.OffenePosten.Where(op => op.DokumentId == dokument.Id))
        {
            openItemThatDependsOnDocument.Dokument = null;
        }

        // This has to run before the document is deleted, so that the usage count still includes
        // this document and a shared element is kept.
        bool dmsElementWasRemoved = evvovioContext.RemoveDmsElementOfDokument(dokument);

        evvovioContext.Delete(dokument);
        return dmsElementWasRemoved;
    }

    /// <summary>
    /// Removes <see cref="IDmsElement"/> if exists how it was similar done in CaLogic.RemoveDocumentFromDocumentClipboard(IDocument document).
    /// </summary>
    /// <param name="evvovioContext">Context.</param>
    /// <param name="dokument">Dokument to be updated.</param>
    /// <returns>True if <see cref="IDmsElement"/> was removed.</returns>
    public static bool RemoveDmsElementOfDokument(this IEvvovioContext evvovioContext, IDokument dokument)
    {
        ArgumentGuard.ThrowIfNull(evvovioContext);
        ArgumentGuard.ThrowIfNull(dokument);
        evvovioContext.ThrowIfDetached(dokument);

        if (dokument.DmsElement is null)
        {
            return false;
        }

        // The element is deleted only when this document is its sole user. A count of 0 or of 2 or
        // more leaves the element in place.
        var dmsElementIsOnlyUsedByThisDokument = evvovioContext.Dokumente.Count(dokumentDB => dokumentDB.DmsElementId == dokument.DmsElementId) is 1;
        if (dmsElementIsOnlyUsedByThisDokument)
        {
            evvovioContext.Delete(dokument.DmsElement);
        }

        // The link is cleared even when the element is kept for other documents.
        dokument.DmsElement = null;

        // Returns whether the element itself was deleted, not whether the link was cleared.
        return dmsElementIsOnlyUsedByThisDokument;
    }

    /// <summary>
    /// Retrieves if exists the document id of an <see cref="IDmsElement"/>. Propagates the NullReferenceException if no <see cref="IDmsElement"/> is available for Document Id.
    /// </summary>
    /// <param name="evvovioContext">BusinessModel context.</param>
    /// <param name="documentPath">path of which Document Id is to be found.</param>
    /// <returns>Document Id based on path.</returns>
    public static int? GetDocumentIdOfDmsElementForPath(this IEvvovioContext evvovioContext, string documentPath)
    {
        ArgumentGuard.ThrowIfNull(evvovioContext);
        ArgumentGuard.ThrowIfNullOrEmpty(documentPath);

        var rootDmsElement = evvovioContext.GetRootDmsElementForPath(documentPath);

        // Flat DMS types resolve the document id by a single whole-path lookup instead of walking
        // the tree.
        if (rootDmsElement.Type.IsIn(DmsElementType.FilenetCM3, DmsElementType.DomeaRoot, DmsElementType.Expertenmaster, DmsElementType.Unknown))
        {
            return evvovioContext.LookUp(documentPath)?.DocumentId;
        }

        var root = rootDmsElement.LoadFullDMSElementPath();

        // Replace removes every case-insensitive occurrence of the root path before splitting,
        // then the leading separator is trimmed.
        var partialPath = documentPath.Replace(root!, string.Empty, StringComparison.OrdinalIgnoreCase).TrimStart('\\').Split("\\");
        return evvovioContext.TraverseTree(rootDmsElement, partialPath)?.DocumentId;
    }

    /// <summary>
    /// Retrieves path of a <see cref="IDocument"/> entry given by its Id. Propagates the NullReferenceException, if no id is available at dms backend.
    /// </summary>
    /// <param name="evvovioContext">BusinessModel context.</param>
    /// <param name="id">Id of which Path is to be found.</param>
    /// <returns>Relative Document Path</returns>
    public static string GetPathForDocumentIdOfDmsElement(this IEvvovioContext evvovioContext, int id)
    {
        ArgumentGuard.ThrowIfNull(evvovioContext);

        // If several elements carry the same DocumentId, the first one returned is used. Null is
        // returned when none matches.
        var dmsElement = evvovioContext.DmsElemente.FirstOrDefault(dmsElement => dmsElement.DocumentId == id);

        if (dmsElement is null)
        {
            return null;
        }

        return dmsElement.LoadFullDMSElementPath();
    }

    /// <summary>
    /// Updates Document Id of <see cref="IDmsElement"/> entry identifed by given dms path. Propagates, if no corresponding <see cref="IDmsElement"/> for given path is found!
    /// </summary>
    /// <param name="evvovioContext">BusinessModel context.</param>
    /// <param name="pathOfDocument">path to IDmsElement of which Document Id is to be updated.</param>
    /// <param name="id">Id of which Path is to be found.</param>
    /// <exception cref="InvalidOperationException">Thrown when dmsElement is not found.</exception>
    public static void UpdateDocumentIdOfDmsElementForPath(this IEvvovioContext evvovioContext, string pathOfDocument, int id)
    {
        ArgumentGuard.ThrowIfNull(evvovioContext);
        ArgumentGuard.ThrowIfNullOrEmpty(pathOfDocument);

        var rootDmsElement = evvovioContext.GetRootDmsElementForPath(pathOfDocument);

        // Both branches throw through ThrowIfDmsElementIsNull when no element matches, so the id
        // is never set on a missing element.
        if (rootDmsElement.Type.IsIn(DmsElementType.FilenetCM3, DmsElementType.DomeaRoot, DmsElementType.Expertenmaster, DmsElementType.Unknown))
        {
            var dmsElement = evvovioContext.LookUp(pathOfDocument);
            ThrowIfDmsElementIsNull(dmsElement, Localizer.Localize("DmsElement for {0} does not exist", pathOfDocument));
            dmsElement.DocumentId = id;
        }
        else
        {
            var root = rootDmsElement.LoadFullDMSElementPath();

            var partialPath = pathOfDocument.Replace(root!, string.Empty, StringComparison.OrdinalIgnoreCase).TrimStart('\\').Split("\\");
            var dmsElement = evvovioContext.TraverseTree(rootDmsElement, partialPath);
            ThrowIfDmsElementIsNull(dmsElement, Localizer.Localize("DmsElement for {0} does not exist", pathOfDocument));
            dmsElement.DocumentId = id;
        }
    }

    /// <summary>
    /// Removes <see cref="DocumentBaseClass"/> from database including corresponding relations and corresponding <see cref="IDmsElement"/> (if necessary).
    /// </summary>
    /// <param name="evvovioContext">Context.</param>
    /// <param name="path">Dokument to be deleted.</param>
    /// <exception cref="ArgumentException">Thrown when dmsElement is not found.</exception>
    /// <exception cref="InvalidOperationException">Thrown when DmsElement is a root element or DmsElement has children.</exception>
    public static void DeleteDmsElementByPath(this IEvvovioContext evvovioContext, string path)
    {
        ArgumentGuard.ThrowIfNull(evvovioContext);
        ArgumentGuard.ThrowIfNullOrEmpty(path);

        var foundDmsElement = evvovioContext.GetDmsElementByPath(path) ?? throw new ArgumentException(Localizer.Localize("Ein Element zu diesem Pfad ist nicht vorhanden."));
        // Root elements anchor the path routing in GetRootDmsElementForPath and are never deleted
        // here.
        if (foundDmsElement.IsRoot())
        {
            throw new InvalidOperationException(Localizer.Localize("Ein Stammelement kann nicht gelöscht werden."));
        }

        // A document still linked to the element blocks deletion even when the element has no
        // children.
        if (evvovioContext.Dokumente.Any(d => d.DmsElement != null && d.DmsElement.Id == foundDmsElement.Id))
        {
            throw new InvalidOperationException(Localizer.Localize("Das Element ist in der Dokument-Tabelle verlinkt und kann deswegen nicht gelöscht werden."));
        }

        if (foundDmsElement.Children.Any())
        {
            throw new InvalidOperationException(Localizer.Localize("Das Element besitzt untergeordnete Elemente."));
        }

        evvovioContext.Delete(foundDmsElement);
    }

    /// <summary>
    /// Retrives DmsElement matching the given Path. If the given path is not available, NULL is returned!
    /// </summary>
    /// <param name="evvovioContext">BusinessModel context.</param>
    /// <param name="path">path to DmsElement which is meant to be updated.</param>
    /// <returns>DmsElement.</returns>
    public static IDmsElement GetDmsElementByPath(this IEvvovioContext evvovioContext, string path)
    {
        ArgumentGuard.ThrowIfNull(evvovioContext);
        ArgumentGuard.ThrowIfNullOrEmpty(path);

        var root = evvovioContext.GetRootDmsElementForPath(path);

        // Flat DMS types keep the whole path in one element's PartialPath, so the path is looked
        // up as a single segment.
        string[] partialPath = root.Type switch
        {
            DmsElementType.FilenetCM3 or DmsElementType.DomeaRoot or DmsElementType.Expertenmaster or DmsElementType.Unknown => new[] { path },
            _ => path[root.LoadFullDMSElementPath().Length..].TrimStart('\\').Split("\\"),
        };

        return evvovioContext.GetDmsElementRecursively(root, partialPath);
    }

    /// <summary>
    /// Creates a new DmsElement if it does not already exist.
    /// </summary>
    /// <param name="evvovioContext">BusinessModel context.</param>
    /// <param name="path">Dms Path.</param>
    /// <returns>DmsElement.</returns>
    public static IDmsElement CreateOrGetDmsElement(this IEvvovioContext evvovioContext, string path)
    {
        ArgumentGuard.ThrowIfNull(evvovioContext);
        ArgumentGuard.ThrowIfNullOrEmpty(path);

        var root = evvovioContext.GetRootDmsElementForPath(path);

        switch (root.Type)
        {
            case DmsElementType.FilenetCM3:
            case DmsElementType.DomeaRoot:
            case DmsElementType.Expertenmaster:
            case DmsElementType.Unknown:
            {
                var dmsElement = evvovioContext.LookUp(path);
                var dmsElementType = root.Type.GetChildTypeOfRoot();
                return dmsElement ?? evvovioContext.CreateDmsElement(root, path, dmsElementType);
            }

            default:
            {
                // The +1 skips the separator after the root path. Example: root "C:\Akten" and
                // path "C:\Akten\A\b.doc" give "A\b.doc", which splits to ["A", "b.doc"]. A folder
                // path "C:\Akten\A\" gives ["A", ""].
                var partialPath = path[(root.LoadFullDMSElementPath().Length + 1)..].TrimStart('\\').Split("\\");
                return evvovioContext.CreateDmsElementRecursively(root, partialPath);
            }
        }
    }

    private static void UpdateSpalteDokumentBasedOnDMSElementUpdate(this IEvvovioContext evvovioContext, IDmsElement dmsElement)
    {
        var dmsElementLeaves = dmsElement.GetLeaves(evvovioContext);

        string? pathFromSharepointLibraryListToRoot = null;
        string? pathFromIManageRoot = null;

        dmsElementLeaves.ForEach(dmsElementLeaf =>
        {
            var (root, path) = dmsElementLeaf.LoadFullDMSElementPathAndGetRoot();

            evvovioContext.Dokumente.Where(doc => doc.DmsElementId == dmsElementLeaf.Id).ForEach(documentToUpdate =>
            {
                // Set Pattern and get relative path first.
                string pattern = string.Empty;

                if (root.Type == DmsElementType.SharePointServer)
                {
                    pattern = "::SP#";

                    // Find sharepoint subfolder which is directly under root and get its path.
                    pathFromSharepointLibraryListToRoot ??= dmsElement.ChainTreeElements(x => x.Parent).First(e => e.Type == DmsElementType.SharePointLibraryList).LoadFullDMSElementPath();
                }
                else if (root.Type == DmsElementType.IManageRoot)
                {
                    pattern = "::IM#";

                    // Find iManage root element and get its path.
                    pathFromIManageRoot ??= dmsElement.ChainTreeElements(x => x.Parent).First(e => e.Type == DmsElementType.IManageRoot).LoadFullDMSElementPath();
                }

                // The SharePoint library path, when found, replaces the root's PartialPath as the
                // prefix to strip. The +1 below removes the separator after it. Example: prefix
                // "X\Lib" and path "X\Lib\F\d.docx" with pattern "::SP#" give "::SP#F\d.docx".
                var partialPath = pathFromSharepointLibraryListToRoot ?? root.PartialPath;

                // Join pattern, relative path and filename and set it on document.
                var finalDateipfad = pattern + path[(partialPath!.Length + 1)..].Trim('\\');
                // Single quotes are doubled in the stored Dateipfad.
                documentToUpdate.Dateipfad = finalDateipfad.Replace("'", "''", StringComparison.Ordinal);
            });
        });
    }

    private static void UpdateDmsElement(this IEvvovioContext evvovioContext, IDmsElement dmsElement, string path)
    {
        var root = evvovioContext.GetRootDmsElementForPath(path);

        switch (root.Type)
        {
            case DmsElementType.FilenetCM3:
            case DmsElementType.DomeaRoot:
            case DmsElementType.Expertenmaster:
            case DmsElementType.Unknown:
                // Flat DMS elements store the whole path, so renaming only replaces PartialPath
                // and changes neither parent nor type.
                dmsElement.PartialPath = path;
                return;

            default:
                // A trailing backslash marks a folder. Callers renaming folders append it first so
                // the element keeps a folder type.
                var isFile = !path.EndsWith('\\');
                path = path.TrimEnd('\\');
                var updatedPartialPath = Path.GetFileName(path);
                var newParentDirectory = Path.GetDirectoryName(path)!;

                var fullDmsElementPath = root.LoadFullDMSElementPath();
                var pathInFileSystemRelativeToRoot = !string.IsNullOrEmpty(fullDmsElementPath) ? path[(fullDmsElementPath.Length + 1)..].TrimStart('\\') : path;
                // If the path relative to the root has no directory part, the element moves
                // directly under the root. Otherwise the parent chain is fetched or created. The
                // appended backslash makes that chain end in folder types.
                IDmsElement newParent = string.IsNullOrEmpty(Path.GetDirectoryName(pathInFileSystemRelativeToRoot)) ? root : evvovioContext.CreateOrGetDmsElement(newParentDirectory + '\\');

                // The new type is derived from the current parent's type, so this has to run
                // before Parent is reassigned below. Parent types outside these families throw.
                var newType = dmsElement.Parent.Type.IsIn(DmsElementType.FileSystemRoot, DmsElementType.FileSystemFolder)
                    ? isFile ? DmsElementType.FileSystemDocument : DmsElementType.FileSystemFolder
                    : dmsElement.Parent.Type.IsIn(DmsElementType.SharePointLibraryList, DmsElementType.SharePointFolder)
                        ? isFile ? DmsElementType.SharePointListItem : DmsElementType.SharePointFolder
                        : dmsElement.Parent.Type.IsIn(DmsElementType.IManageRoot, DmsElementType.IManageFolder)
                            ? isFile ? DmsElementType.IManageDocument : DmsElementType.IManageFolder
                            : throw new InvalidOperationException();

                dmsElement.Type = newType;
                dmsElement.PartialPath = updatedPartialPath;
                dmsElement.Parent = newParent;

                return;
        }
    }

    private static void AddBackslash(ref string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            path = string.Empty;
        }
        else
        {
            // The separator already in use is kept: "/" if the path contains one, otherwise "\". A
            // null or empty path becomes empty.
            var slash = path.Contains('/', StringComparison.OrdinalIgnoreCase) ? "/" : "\\";
            path = path.EndsWith(slash, StringComparison.OrdinalIgnoreCase) ? path : path + slash;
        }
    }

    private static bool DmsSupportsFolder(this IEvvovioContext evvovioContext, string path) => evvovioContext.GetRootDmsElementForPath(path).Type switch
    {
        DmsElementType.FileSystemRoot or DmsElementType.SharePointServer or DmsElementType.SharePointLibraryList or DmsElementType.IManageRoot => true,
        DmsElementType.FilenetCM3 or DmsElementType.DomeaRoot or DmsElementType.Expertenmaster or DmsElementType.Unknown => false,
        _ => throw new InvalidOperationException(Localizer.Localize("Unbekanntes DMS")),
    };

    private static IDmsElement GetDmsElementRecursively(this IEvvovioContext evvovioContext, IDmsElement parent, string[] remainingPath)
    {
        // A trailing backslash leaves an empty last segment. Ending the walk here returns the
        // folder rather than looking up a child named "".
        if (remainingPath.Length is 0 || (remainingPath.Length is 1 && string.IsNullOrEmpty(remainingPath[0])))
        {
            return parent;
        }

        var dmsElement = evvovioContext.LookUp(remainingPath[0], parent);
        return dmsElement is not null ? evvovioContext.GetDmsElementRecursively(dmsElement, remainingPath[1..]) : null;
    }

    private static void ThrowIfDmsElementIsNull(IDmsElement dmsElement, string message)
    {
        if (dmsElement is null)
        {
            throw new InvalidOperationException(message);
        }
    }

    private static IDmsElement TraverseTree(this IEvvovioContext evvovioContext, IDmsElement parent, string[] remainingPath)
    {
        // Unlike GetDmsElementRecursively, an empty segment is not treated as the end. It is
        // looked up as a child named "", which normally yields null.
        if (remainingPath.Length == 0)
        {
            return parent;
        }

        var dmsElement = evvovioContext.LookUp(remainingPath[0], parent);
        if (dmsElement is null)
        {
            return null;
        }

        return evvovioContext.TraverseTree(dmsElement, remainingPath[1..]);
    }

    /// <summary>
    /// Find element by totalpath...
    /// </summary>
    /// <param name="evvovioContext">BusinessModel context.</param>
    /// <param name="parent">parent element.</param>
    /// <param name="remainingPath">remaining path to be found.or created.</param>
    /// <returns>Found path.</returns>
    private static IDmsElement CreateDmsElementRecursively(this IEvvovioContext evvovioContext, IDmsElement parent, string[] remainingPath)
    {
        // An empty segment ends creation, so a folder path with a trailing backslash returns the
        // folder and creates no nameless child.
        if (remainingPath.Length == 0 || string.IsNullOrEmpty(remainingPath[0]))
        {
            return parent;
        }

        var dmsElement = evvovioContext.LookUp(remainingPath[0], parent);
        if (dmsElement is not null)
        {
            return evvovioContext.CreateDmsElementRecursively(dmsElement, remainingPath[1..]);
        }

        // The number of remaining segments decides the type: more than one means further levels
        // follow, so a folder is created. Example: ["A", "b.doc"] creates "A" as a folder and
        // "b.doc" as a file. ["A", ""] also creates "A" as a folder.
        var dmsElementType = parent.Type.GetChildType(remainingPath);
        dmsElement = evvovioContext.CreateDmsElement(parent, remainingPath[0], dmsElementType);

        return evvovioContext.CreateDmsElementRecursively(dmsElement, remainingPath[1..]);
    }

    /// <summary>
    /// Create element by totalpath...
    /// </summary>
    /// <param name="evvovioContext">BusinessModel context.</param>
    /// <param name="parent">parent element.</param>
    /// <param name="partialPath">partial path of the newly created element.</param>
    /// <param name="type">DmsElementType.</param>
    /// <returns>Created DmsElement.</returns>
    private static IDmsElement CreateDmsElement(this IEvvovioContext evvovioContext, IDmsElement parent, string partialPath, DmsElementType type)
    {
        var newDmsElement = evvovioContext.Create<IDmsElement>();
        newDmsElement.Parent = parent;
        newDmsElement.PartialPath = partialPath;
        newDmsElement.Type = type;
        return newDmsElement;
    }

    /// <summary>
    /// Flat DMS roots have exactly one child type for every stored entry.
    /// </summary>
    private static DmsElementType GetChildTypeOfRoot(this DmsElementType rootType) => rootType switch
    {
        DmsElementType.FilenetCM3 => DmsElementType.FilenetCM3_FoldersAndFiles,
        DmsElementType.DomeaRoot => DmsElementType.DomeaItem,
        DmsElementType.Expertenmaster => DmsElementType.Expertenmaster_FoldersAndFiles,
        DmsElementType.Unknown => DmsElementType.Unknown_FoldersAndFiles,
        _ => throw new InvalidOperationException(Localizer.Localize("{0} has no single child item.", rootType))
    };

    /// <summary>
    /// Only these parent types can get children. Any other parent type, or an empty segment array,
    /// throws.
    /// </summary>
    private static DmsElementType GetChildType(this DmsElementType parentType, string[] remainingPath) => parentType switch
    {
        DmsElementType.FileSystemRoot when remainingPath.Length > 1 => DmsElementType.FileSystemFolder, // remainingPath.Count correponds with the missing levels to the remaining path.
        DmsElementType.FileSystemRoot when remainingPath.Length is 1 => DmsElementType.FileSystemDocument,

        DmsElementType.FileSystemFolder when remainingPath.Length > 1 => DmsElementType.FileSystemFolder, // remainingPath.Count correponds with the missing levels to the remaining path.
        DmsElementType.FileSystemFolder when remainingPath.Length is 1 => DmsElementType.FileSystemDocument,

        DmsElementType.SharePointLibraryList when remainingPath.Length > 1 => DmsElementType.SharePointFolder, // remainingPath.Count correponds with the missing levels to the remaining path.
        DmsElementType.SharePointLibraryList when remainingPath.Length is 1 => DmsElementType.SharePointListItem,

        DmsElementType.SharePointFolder when remainingPath.Length > 1 => DmsElementType.SharePointFolder,
        DmsElementType.SharePointFolder when remainingPath.Length is 1 => DmsElementType.SharePointListItem,

        DmsElementType.IManageRoot when remainingPath.Length > 1 => DmsElementType.IManageFolder, // remainingPath.Count correponds with the missing levels to the remaining path.
        DmsElementType.IManageRoot when remainingPath.Length is 1 => DmsElementType.IManageDocument,
        DmsElementType.IManageFolder when remainingPath.Length > 1 => DmsElementType.IManageFolder,
        DmsElementType.IManageFolder when remainingPath.Length is 1 => DmsElementType.IManageDocument,
        _ => throw new InvalidOperationException(Localizer.Localize("Child Type cannot be figured out with given {0} and path {1}", parentType, remainingPath))
    };

    private static IQueryable<IDmsElement> GetAllRoots(this IEvvovioContext evvovioContext) => evvovioContext.DmsElemente.Where(dmsElement =>
        dmsElement.Type == DmsElementType.FileSystemRoot ||
        dmsElement.Type == DmsElementType.SharePointLibraryList ||
        dmsElement.Type == DmsElementType.IManageRoot ||
        dmsElement.Type == DmsElementType.Expertenmaster ||
        dmsElement.Type == DmsElementType.DomeaRoot ||
        dmsElement.Type == DmsElementType.FilenetCM3 ||
        dmsElement.Type == DmsElementType.Unknown);

    private static IDmsElement GetRootDmsElementForPath(this IEvvovioContext evvovioContext, string path)
    {
       // Roots are loaded into memory because the branches below call LoadFullDMSElementPath and
       // do string prefix checks on the loaded elements.
       var roots = evvovioContext.GetAllRoots().ToList();

       bool isFilenetConfigured = roots.Any(dmsElement => dmsElement.Type == DmsElementType.FilenetCM3);
       bool isExpertenMasterConfigured = roots.Any(dmsElement => dmsElement.Type == DmsElementType.Expertenmaster);
       // A "::HDM" path goes to the FilenetCM3 root only when FilenetCM3 is configured and
       // Expertenmaster is not. This check has to stay ahead of the plain "::HDM" branch, which
       // otherwise requires an Expertenmaster root.
       bool isHdmPathForFilenet = path is not null && path.StartsWith("::HDM", StringComparison.OrdinalIgnoreCase) && isFilenetConfigured && !isExpertenMasterConfigured;

        // The branch order decides routing. "::AUT" and the redirected "::HDM" case both resolve
        // to FilenetCM3, and First throws when that root does not exist.
        if (path is not null && path.StartsWith("::AUT", StringComparison.OrdinalIgnoreCase))
        {
            return roots.First(dmsElement => dmsElement.Type == DmsElementType.FilenetCM3);
        }
        else if (isHdmPathForFilenet)
        {
            return roots.First(dmsElement => dmsElement.Type == DmsElementType.FilenetCM3);
        }
        else if (path is not null && path.StartsWith("::DOMEA:", StringComparison.OrdinalIgnoreCase))
        {
            return roots.First(dmsElement => dmsElement.Type == DmsElementType.DomeaRoot);
        }
        else if (path is not null && path.StartsWith("::HDM", StringComparison.OrdinalIgnoreCase))
        {
            return roots.First(dmsElement => dmsElement.Type == DmsElementType.Expertenmaster);
        }
        else
        {
           // Prefers a root whose full stored path is a case-insensitive prefix of the path,
           // skipping roots with an empty PartialPath. Without such a match it falls back to the
           // Unknown root, and First throws if none is configured. If two roots share a prefix,
           // the first one in list order wins.
           return roots.FirstOrDefault(dmsElement => !string.IsNullOrEmpty(dmsElement.PartialPath) && path!.StartsWith(dmsElement.LoadFullDMSElementPath()!, StringComparison.OrdinalIgnoreCase)) ?? roots.First(dmsElement => dmsElement.Type == DmsElementType.Unknown);
        }
    }

    /// <summary>
    /// The equality filter runs in the data source, so the source's own comparison decides which
    /// rows come back. The in-memory step then keeps the first row that matches ignoring case.
    /// </summary>
    private static IDmsElement LookUp(this IEvvovioContext evvovioContext, string path) =>
        evvovioContext.DmsElemente.Where(dmsElement => dmsElement.PartialPath == path)
                                               .ToList()
                                               .FirstOrDefault(e => string.Equals(e.PartialPath, path, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// This is the same two-step match as above, limited to direct children of the given parent.
    /// Elements without a parent are never matched.
    /// </summary>
    private static IDmsElement LookUp(this IEvvovioContext evvovioContext, string path, IDmsElement parent) =>
        evvovioContext.DmsElemente.Where(dmsElement => dmsElement.Parent != null && dmsElement.Parent.Id == parent.Id && dmsElement.PartialPath == path)
                                  .ToList()
                                  .FirstOrDefault(e => string.Equals(e.PartialPath, path, StringComparison.OrdinalIgnoreCase));
}
