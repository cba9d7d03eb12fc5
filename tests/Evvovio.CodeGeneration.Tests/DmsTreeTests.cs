/*
 * Checks the dms element extensions against the generated model. One context saves a file-system
 * root and creates the element for a path below it, and a new context then finds that element by
 * path and by document id. Because the lookup uses a new context, the result comes from the
 * database and not from objects the first context already holds.
 */
using Evvovio.BusinessModel;
using Evvovio.Dokumentverwaltung.Common;
using Xunit;

namespace Evvovio.CodeGeneration.Tests;

/// <summary>The dms tree operations of Evvovio.Dokumentverwaltung.Common on the generated contexts.</summary>
public class DmsTreeTests
{
    [Fact]
    public void DocumentPathIsBuiltAsTreeBelowItsRootAndFoundAgain()
    {
        var factory = GeneratedModel.Instance.EvvovioContextFactory;
        using (var context = factory.CreateContext())
        {
            var root = context.Create<IDmsElement>();
            root.Type = DmsElementType.FileSystemRoot;
            root.PartialPath = @"C:\Akten";
            context.SaveChanges();
            context.CreateOrGetDmsElement(@"C:\Akten\A\b.doc").DocumentId = 7;
            context.SaveChanges();
        }

        using var readContext = factory.CreateContext();
        var file = readContext.GetDmsElementByPath(@"C:\Akten\A\b.doc");

        // Only the full path was passed in, yet the file's parent is expected to be a saved folder
        // named A, created between the root and the file.
        Assert.Equal(("A", DmsElementType.FileSystemFolder), (file.Parent.PartialPath, file.Parent.Type));
        Assert.Equal(7, readContext.GetDocumentIdOfDmsElementForPath(@"C:\Akten\A\b.doc"));
        Assert.Equal(@"C:\Akten\A\b.doc", readContext.GetPathForDocumentIdOfDmsElement(7));
    }
}
