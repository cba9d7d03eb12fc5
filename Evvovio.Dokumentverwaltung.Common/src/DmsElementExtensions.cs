using Evvovio.BusinessModel;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Evvovio.Dokumentverwaltung.Common;

/// <summary>
/// Extensions of <see cref="IDmsElement"/> for walking the dms tree.
/// </summary>
public static class DmsElementExtensions
{
    /// <summary>
    /// Whether the element is a folder of a dms that has a folder tree.
    /// </summary>
    public static bool IsFolder(this IDmsElement dmsElement)
    {
        ArgumentGuard.ThrowIfNull(dmsElement);

        return dmsElement.Type.IsIn(DmsElementType.FileSystemFolder, DmsElementType.SharePointFolder, DmsElementType.IManageFolder);
    }

    /// <summary>
    /// Whether the element is one of the roots the paths are resolved from.
    /// </summary>
    public static bool IsRoot(this IDmsElement dmsElement)
    {
        ArgumentGuard.ThrowIfNull(dmsElement);

        return dmsElement.Type.IsIn(DmsElementType.FileSystemRoot, DmsElementType.SharePointLibraryList, DmsElementType.IManageRoot, DmsElementType.Expertenmaster,
            DmsElementType.DomeaRoot, DmsElementType.FilenetCM3, DmsElementType.Unknown);
    }

    /// <summary>
    /// The elements without children below the element, or the element itself when it has none.
    /// </summary>
    public static IEnumerable<IDmsElement> GetLeaves(this IDmsElement dmsElement, IEvvovioContext evvovioContext)
    {
        ArgumentGuard.ThrowIfNull(dmsElement);
        ArgumentGuard.ThrowIfNull(evvovioContext);

        var children = evvovioContext.DmsElemente.Where(x => x.ParentId == dmsElement.Id).ToList();
        return children.Count == 0 ? new[] { dmsElement } : children.SelectMany(x => x.GetLeaves(evvovioContext)).ToList();
    }

    /// <summary>
    /// The full path of the element: the partial paths from the top of the tree down to the element, joined by '\'.
    /// </summary>
    public static string LoadFullDMSElementPath(this IDmsElement dmsElement) => dmsElement.LoadFullDMSElementPathAndGetRoot().path;

    /// <summary>
    /// The top element of the tree (loading the parents) and the full path of the element.
    /// </summary>
    public static (IDmsElement root, string path) LoadFullDMSElementPathAndGetRoot(this IDmsElement dmsElement)
    {
        ArgumentGuard.ThrowIfNull(dmsElement);

        var elements = dmsElement.ChainTreeElements(x => x.Parent).Reverse().ToList();
        return (elements[0], string.Join('\\', elements.Select(x => x.PartialPath).Where(x => !string.IsNullOrEmpty(x))));
    }
}
