/*
 * Inspects Roslyn class and accessor declarations to answer questions the generator asks about
 * generated code. IsInherited and GetPrimaryInterface both read a class's base list and compare
 * only simple type names, taking the right-hand part of a qualified name, so namespaces are
 * ignored. IsExplicitInterface climbs from an accessor to its owning property.
 */
using System;
using System.Linq;

using Evvovio.Core;
using Evvovio.Core.Localization;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Evvovio.CodeGeneration;

/// <summary>Syntax Extension Methods</summary>
public static class SyntaxExtensions
{
    #region static fields

    private static readonly ILocalizationService Localizer = Evvovio.CodeGeneration.Localizer.Instance;

    #endregion static fields

    #region public methods

    public static bool IsInherited(this ClassDeclarationSyntax classDeclaration, ModelDescription modelDescription)
    {
        ArgumentGuard.ThrowIfNull(classDeclaration, nameof(classDeclaration));
        ArgumentGuard.ThrowIfNull(modelDescription, nameof(modelDescription));

        // Only the first base list entry is checked, because C# requires a base class, when
        // present, to be listed before any interfaces.
        var firstBaseType = classDeclaration.BaseList?.Types.FirstOrDefault();
        if (firstBaseType == null)
        {
            return false;
        }

        // Is inherited
        var firstChild = firstBaseType.ChildNodes().FirstOrDefault();
        if (firstChild is QualifiedNameSyntax qualifiedNameSyntax)
        {
            var typeName = qualifiedNameSyntax.Right.ToString();
            return modelDescription.EntityDescriptors.Any(x => x.Name == typeName);
        }

        // A generic base such as Entity<int> is neither a qualified nor an identifier name, so it
        // falls through and yields false.
        if (firstChild is IdentifierNameSyntax identifierName)
        {
            return modelDescription.EntityDescriptors.Any(x => x.Name == identifierName.Identifier.Text);
        }

        return false;
    }

    /// <summary>Gets the primary interface of the <see cref="ClassDeclarationSyntax" />.</summary>
    /// <param name="classDeclaration">The class declaration.</param>
    /// <returns>Name of the primary interface.</returns>
    public static BaseTypeSyntax? GetPrimaryInterface(this ClassDeclarationSyntax classDeclaration)
    {
        ArgumentGuard.ThrowIfNull(classDeclaration, nameof(classDeclaration));

        if (classDeclaration.BaseList == null)
        {
            return null;
        }

        // The first entry whose simple name is "I" plus the class name wins; for class Order :
        // Entity, Models.IOrder the Models.IOrder entry is returned.
        foreach (var @interface in classDeclaration.BaseList.Types)
        {
            var singleChild = @interface.ChildNodes().FirstOrDefault();
            if (singleChild is QualifiedNameSyntax qualifiedNameSyntax)
            {
                if (qualifiedNameSyntax.Right.ToString() == "I" + classDeclaration.Identifier.Text)
                {
                    return @interface;
                }
            }
            else if (singleChild is IdentifierNameSyntax identifierName)
            {
                if (identifierName.Identifier.Text == "I" + classDeclaration.Identifier.Text)
                {
                    return @interface;
                }
            }
        }

        return null;
    }

    public static bool IsExplicitInterface(this AccessorDeclarationSyntax accessorDeclaration, out PropertyDeclarationSyntax propertyDeclaration)
    {
        ArgumentGuard.ThrowIfNull(accessorDeclaration, nameof(accessorDeclaration));

        // The accessor's parent is the accessor list, whose parent is the declaration; indexer or
        // event accessors fail the cast and throw instead of returning false.
        return (propertyDeclaration = accessorDeclaration.Parent?.Parent as PropertyDeclarationSyntax ?? throw new ArgumentException(Localizer.Localize("Accessor has no PropertyDeclaration."), nameof(accessorDeclaration))).ExplicitInterfaceSpecifier != null;
    }

    #endregion public methods
}
