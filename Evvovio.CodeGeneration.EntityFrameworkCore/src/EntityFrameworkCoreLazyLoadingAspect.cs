/*
 * Rewrites generated entity classes so EF Core can lazy-load their navigations. ApplyAspect runs a
 * syntax rewriter over the tree. For each class whose name matches an entity descriptor, the
 * navigation getters get a guarded Load call, and the class gains a loader field, a storing
 * constructor and a removal method. Classes without a descriptor pass through unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Evvovio.Core;
using Evvovio.Data.EntityFrameworkCore;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Evvovio.CodeGeneration.EntityFrameworkCore
{
    /// <summary>
    /// Lets the navigation properties of entity classes load on first access: EF Core passes its
    /// <see cref="ILazyLoader" /> to an added constructor, and each navigation getter asks it to load
    /// the navigation. <see cref="ILazyLoaderEntity.RemoveLazyLoader" /> drops the loader again.
    /// </summary>
    public class EntityFrameworkCoreLazyLoadingAspect : IAspect
    {
        /// <summary>
        /// This one name serves as the field name, the constructor parameter name and the text
        /// inside each generated Load call, so all three stay in step.
        /// </summary>
        private const string LazyLoaderFieldName = "lazyLoader";

        /// <inheritdoc />
        public IEnumerable<Assembly> References { get; } = new[] { typeof(ILazyLoader).Assembly, typeof(ILazyLoaderEntity).Assembly };

        /// <inheritdoc />
        public SyntaxTree ApplyAspect(SyntaxTree syntaxTree, ModelDescription modelDescription)
        {
            ArgumentGuard.ThrowIfNull(syntaxTree, nameof(syntaxTree));
            ArgumentGuard.ThrowIfNull(modelDescription, nameof(modelDescription));

            // VisitClassDeclaration never calls the base visitor, so classes nested inside another
            // class are not rewritten.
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
                // Classes match descriptors by simple identifier only, so namespace and nesting
                // play no part; the first descriptor with that name wins.
                var descriptor = modelDescription.EntityDescriptors.FirstOrDefault(x => x.Name == classDeclaration.Identifier.Text);
                if (descriptor == null)
                {
                    return classDeclaration;
                }

                var navigationNames = modelDescription.GetNavigationNames(descriptor);

                // Only properties named as navigations are changed, and explicit interface
                // implementations are skipped even when they carry a navigation name.
                var navigations = classDeclaration.Members.OfType<PropertyDeclarationSyntax>()
                    .Where(x => x.ExplicitInterfaceSpecifier == null && navigationNames.Contains(x.Identifier.Text))
                    .ToList();
                // ReplaceNodes swaps all matched properties in one pass. Replacing them one at a
                // time would not work, because after the first replacement the remaining nodes no
                // longer belong to the new tree.
                classDeclaration = classDeclaration.ReplaceNodes(navigations, (original, _) => AddLoadToGetter(original));

                var lazyLoaderType = SyntaxFactory.ParseTypeName(typeof(ILazyLoader).FullName!);
                var lazyLoaderField = SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.ThisExpression(), SyntaxFactory.IdentifierName(LazyLoaderFieldName));

                // private ILazyLoader lazyLoader;
                var field = SyntaxFactory.FieldDeclaration(
                        SyntaxFactory.VariableDeclaration(lazyLoaderType)
                            .AddVariables(SyntaxFactory.VariableDeclarator(LazyLoaderFieldName)))
                    .AddModifiers(SyntaxFactory.Token(SyntaxKind.PrivateKeyword));

                // public Class(ILazyLoader lazyLoader) : this() { this.lazyLoader = lazyLoader; }
                var constructor = SyntaxFactory.ConstructorDeclaration(classDeclaration.Identifier.Text)
                    .AddModifiers(SyntaxFactory.Token(SyntaxKind.PublicKeyword))
                    .AddParameterListParameters(SyntaxFactory.Parameter(SyntaxFactory.Identifier(LazyLoaderFieldName)).WithType(lazyLoaderType))
                    .WithInitializer(SyntaxFactory.ConstructorInitializer(SyntaxKind.ThisConstructorInitializer))
                    .WithBody(SyntaxFactory.Block(SyntaxFactory.ExpressionStatement(
                        SyntaxFactory.AssignmentExpression(SyntaxKind.SimpleAssignmentExpression, lazyLoaderField, SyntaxFactory.IdentifierName(LazyLoaderFieldName)))));

                // public void RemoveLazyLoader() { this.lazyLoader = null; }
                var removeLazyLoader = SyntaxFactory.MethodDeclaration(SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.VoidKeyword)), nameof(ILazyLoaderEntity.RemoveLazyLoader))
                    .AddModifiers(SyntaxFactory.Token(SyntaxKind.PublicKeyword))
                    .WithBody(SyntaxFactory.Block(SyntaxFactory.ExpressionStatement(
                        SyntaxFactory.AssignmentExpression(SyntaxKind.SimpleAssignmentExpression, lazyLoaderField, SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression)))));

                // The generated constructor chains to this(), so each matched class needs a
                // parameterless constructor or the rewritten code won't compile. The interface is
                // appended after any base types the class already lists.
                return classDeclaration
                    .AddBaseListTypes(SyntaxFactory.SimpleBaseType(SyntaxFactory.ParseTypeName(typeof(ILazyLoaderEntity).FullName!)))
                    .AddMembers(field, constructor, removeLazyLoader);
            }

            /// <summary>
            /// Puts "if (this.lazyLoader != null) LazyLoaderExtensions.Load(this.lazyLoader, this, ref this.field);"
            /// before the getter's "return this.field;". Load takes the property name as the navigation name.
            /// </summary>
            private static PropertyDeclarationSyntax AddLoadToGetter(PropertyDeclarationSyntax property)
            {
                // Each navigation needs exactly one getter with a block body that ends in a return
                // statement. Single, the cast and the null-forgiving accesses throw otherwise, for
                // example on auto-properties or expression-bodied getters.
                var getter = property.AccessorList!.Accessors.Single(x => x.IsKind(SyntaxKind.GetAccessorDeclaration));
                // The text of the returned expression becomes the ref argument. Example: get {
                // return this.orders; } yields "this.orders", and the inserted statement calls
                // Load on LazyLoaderExtensions, by its full type name, with this.lazyLoader, this
                // and ref this.orders.
                var field = ((ReturnStatementSyntax)getter.Body!.Statements.Last()).Expression!.ToString();

                var load = SyntaxFactory.ParseStatement(
                    $"if (this.{LazyLoaderFieldName} != null) {typeof(LazyLoaderExtensions).FullName}.Load(this.{LazyLoaderFieldName}, this, ref {field});");

                // Inserting at index 0 makes the load run before any other getter statement, so
                // the return reads the loaded field.
                return property.ReplaceNode(getter, getter.WithBody(getter.Body.WithStatements(getter.Body.Statements.Insert(0, load))));
            }
        }
    }
}
