/*
 * Rewrites generated entity classes for remote lazy loading. In each class whose name matches an
 * entity descriptor, an if-guarded this.lazyLoader.Load(this) call is placed at the start of every
 * navigation getter, and a private ILazyLoader field is added. Unlike the EF Core aspect, no
 * constructor, interface or removal method is added, so nothing inside the class assigns the
 * field, and Load receives only the entity.
 */
using Evvovio.Core;
using Evvovio.Data;
using Evvovio.Data.Remote;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evvovio.CodeGeneration.Remote
{
    /// <summary>
    /// Lets the navigation properties of entity classes load on first access through a remote
    /// context: the <see cref="RemoteChangeTracker"/> puts its loader into the added
    /// <see cref="ILazyLoader"/> field of each tracked entity, and each navigation getter asks it to
    /// load the navigation, named by the getter.
    /// </summary>
    public class RemoteLazyLoadingAspect : IAspect
    {
        /// <inheritdoc />
        public IEnumerable<Assembly> References { get; } = new[] { typeof(ILazyLoader).Assembly };

        /// <inheritdoc />
        public SyntaxTree ApplyAspect(SyntaxTree syntaxTree, ModelDescription modelDescription)
        {
            ArgumentGuard.ThrowIfNull(syntaxTree, nameof(syntaxTree));
            ArgumentGuard.ThrowIfNull(modelDescription, nameof(modelDescription));

            // As in the EF Core aspect, VisitClassDeclaration never calls the base visitor, so
            // nested classes are left as they are.
            return SyntaxFactory.SyntaxTree(new ClassRewriter(modelDescription).Visit(syntaxTree.GetRoot()));
        }

        private class ClassRewriter : CSharpSyntaxRewriter
        {
            private readonly ModelDescription modelDescription;

            public ClassRewriter(ModelDescription modelDescription)
            {
                this.modelDescription = modelDescription;
            }

            public override SyntaxNode VisitClassDeclaration(ClassDeclarationSyntax classDeclaration)
            {
                // Classes are matched by simple class name; unmatched classes get neither the
                // field nor changed getters.
                var descriptor = modelDescription.EntityDescriptors.FirstOrDefault(x => x.Name == classDeclaration.Identifier.Text);
                if (descriptor == null)
                {
                    return classDeclaration;
                }

                var navigationNames = modelDescription.GetNavigationNames(descriptor);

                // if (this.lazyLoader != null) this.lazyLoader.Load(this);
                var load = SyntaxFactory.ParseStatement("if (this.lazyLoader != null) this.lazyLoader.Load(this);");
                // The one parsed load statement above is inserted into every matched getter;
                // syntax nodes are immutable, so a single instance can be reused.
                var navigations = classDeclaration.Members.OfType<PropertyDeclarationSyntax>()
                    .Where(x => x.ExplicitInterfaceSpecifier == null && navigationNames.Contains(x.Identifier.Text))
                    .ToList();
                // ReplaceNodes changes all navigations in one pass, since nodes of the old tree
                // can't be found in a tree that has already been rewritten once.
                classDeclaration = classDeclaration.ReplaceNodes(navigations, (original, _) =>
                {
                    // A navigation needs exactly one getter with a block body. Unlike the EF Core
                    // aspect, its statements need not end in a return, because the inserted call
                    // refers to no field.
                    var getter = original.AccessorList!.Accessors.Single(x => x.IsKind(SyntaxKind.GetAccessorDeclaration));
                    return original.ReplaceNode(getter, getter.WithBody(getter.Body!.WithStatements(getter.Body.Statements.Insert(0, load))));
                });

                // private ILazyLoader lazyLoader;
                return classDeclaration.AddMembers(SyntaxFactory.FieldDeclaration(
                        SyntaxFactory.VariableDeclaration(SyntaxFactory.ParseTypeName(typeof(ILazyLoader).FullName!))
                            .AddVariables(SyntaxFactory.VariableDeclarator("lazyLoader")))
                    .AddModifiers(SyntaxFactory.Token(SyntaxKind.PrivateKeyword)));
            }
        }
    }
}
