using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evvovio.Core;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Evvovio.CodeGeneration.Aspects;

public class IdBasedEqualsAndHashCodeAspect : IAspect
{
    public SyntaxTree ApplyAspect(SyntaxTree syntaxTree, ModelDescription modelDescription)
    {
        // The model description is not checked here; a null one fails only when the first class
        // declaration is visited and its complex-type interfaces are read.
        ArgumentGuard.ThrowIfNull(syntaxTree);

        SyntaxNode syntaxRoot = syntaxTree.GetRoot();

        var rewriter = new ClassRewriter(modelDescription);
        // Syntax nodes are immutable, so Visit returns a new root and the input tree is left as it
        // was.
        syntaxRoot = rewriter.Visit(syntaxRoot)!;

        // The new tree is built from the root alone, so the input tree's file path and parse
        // options are not carried over.
        return SyntaxFactory.SyntaxTree(syntaxRoot);
    }

    /// <summary>
    /// The generated members call only object members and the class's own Id, so no assembly
    /// references are needed to compile them.
    /// </summary>
    public IEnumerable<Assembly> References { get; } = Array.Empty<Assembly>();

    private class ClassRewriter : CSharpSyntaxRewriter
    {
        /// <summary>
        /// Read only for the complex-type check that decides which classes are left unchanged.
        /// </summary>
        private readonly ModelDescription modelDescription;
        /// <summary>
        /// Set while the properties of the class currently being visited are visited; it is reset
        /// for each class and restored afterwards for an enclosing class.
        /// </summary>
        private bool hasIdProperty;

        public ClassRewriter(ModelDescription modelDescription)
        {
            this.modelDescription = modelDescription;
        }

        public override SyntaxNode VisitClassDeclaration(ClassDeclarationSyntax classDeclaration)
        {
            // Example: a class Address is skipped when an interface named IAddress is listed;
            // because the original node is returned before any member is visited, classes nested
            // inside it are not rewritten either.
            if (modelDescription.ComplexTypeInterfaces.Any(x => x.Name == ("I" + classDeclaration.Identifier.Text)))
            {
                return classDeclaration;
            }

            // The flag is saved and cleared so that an Id on a nested class marks only that nested
            // class, and an outer Id property seen before the nested class is not lost when the
            // nested visit ends.
            bool outerHasIdProperty = hasIdProperty;
            hasIdProperty = false;
            // Visiting the members first is what lets VisitPropertyDeclaration set the flag before
            // the next line reads it.
            classDeclaration = (ClassDeclarationSyntax)base.VisitClassDeclaration(classDeclaration)!;
            bool classHasIdProperty = hasIdProperty;
            hasIdProperty = outerHasIdProperty;

            // Equals and GetHashCode are appended together at the end of the class, Equals first,
            // so the pair always agrees on which instances are equal.
            if (classHasIdProperty)
            {
                classDeclaration = OverrideEquals(classDeclaration);
                classDeclaration = OverrideGetHashCode(classDeclaration);
            }

            return classDeclaration;
        }

        public override SyntaxNode? VisitPropertyDeclaration(PropertyDeclarationSyntax propertyDeclaration)
        {
            // The children are visited and the result is returned as it is; the property itself is
            // only recorded, never rewritten.
            SyntaxNode? node = base.VisitPropertyDeclaration(propertyDeclaration);

            // Only the exact name "Id" counts. The generated code compares it with default, so an
            // unsaved int Id of 0 counts as not set, like a null one.
            if (propertyDeclaration.Identifier.Text == "Id")
            {
                hasIdProperty = true;
            }

            return node;
        }

        /// <summary>
        /// Emits "obj is T t &amp;&amp; (this.Id == default ? base.Equals(obj) : this.Id == t.Id)". An
        /// entity without an Id falls back to reference equality, so two unsaved instances are
        /// never equal.
        /// </summary>
        private static ClassDeclarationSyntax OverrideEquals(ClassDeclarationSyntax classDeclarationSyntax)
        {
            // The class name becomes the pattern type, and its camel-cased form names the pattern
            // variable whose Id the generated comparison reads.
            string typeName = classDeclarationSyntax.Identifier.Text;
            string identifierName = typeName.ToCamelCase();

            // Trace: two instances of the class, both with Id 5, pass the type pattern, and the
            // conditional compares 5 == 5, giving true. If this.Id is set but the other Id is
            // default, the comparison gives false. An object of an unrelated type makes && stop at
            // false before any Id is read.
            return classDeclarationSyntax.AddMembers(
                SyntaxFactory
                    .MethodDeclaration(
                        SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.BoolKeyword)),
                    "Equals")
                    .WithModifiers(
                        SyntaxFactory.TokenList(
                            SyntaxFactory.Token(SyntaxKind.PublicKeyword),
                            SyntaxFactory.Token(SyntaxKind.OverrideKeyword)))
                    .WithParameterList(
                        SyntaxFactory.ParameterList(
                            SyntaxFactory.SingletonSeparatedList(
                                SyntaxFactory.Parameter(
                                    SyntaxFactory.Identifier("obj"))
                                .WithType(
                                    SyntaxFactory.PredefinedType(
                                        SyntaxFactory.Token(SyntaxKind.ObjectKeyword))))))
                    .WithBody(
                        SyntaxFactory.Block(
                            SyntaxFactory.SingletonList<StatementSyntax>(
                                SyntaxFactory.ReturnStatement(
                                    SyntaxFactory.BinaryExpression(
                                        SyntaxKind.LogicalAndExpression,
                                        SyntaxFactory.ParenthesizedExpression(
                                            SyntaxFactory.IsPatternExpression(
                                                SyntaxFactory.IdentifierName("obj"),
                                                SyntaxFactory.DeclarationPattern(
                                                    SyntaxFactory.IdentifierName(typeName),
                                                    SyntaxFactory.SingleVariableDesignation(
                                                        SyntaxFactory.Identifier(identifierName))))),
                                        SyntaxFactory.ParenthesizedExpression(
                                            SyntaxFactory.ConditionalExpression(
                                                SyntaxFactory.BinaryExpression(
                                                    SyntaxKind.EqualsExpression,
                                                    SyntaxFactory.MemberAccessExpression(
                                                        SyntaxKind.SimpleMemberAccessExpression,
                                                        SyntaxFactory.ThisExpression(),
                                                        SyntaxFactory.IdentifierName("Id")),
                                                    SyntaxFactory.LiteralExpression(
                                                        SyntaxKind.DefaultLiteralExpression,
                                                        SyntaxFactory.Token(SyntaxKind.DefaultKeyword))),
                                                SyntaxFactory.InvocationExpression(
                                                    SyntaxFactory.MemberAccessExpression(
                                                        SyntaxKind.SimpleMemberAccessExpression,
                                                        SyntaxFactory.BaseExpression(),
                                                        SyntaxFactory.IdentifierName("Equals")))
                                                    .WithArgumentList(
                                                        SyntaxFactory.ArgumentList(
                                                            SyntaxFactory.SingletonSeparatedList(
                                                                SyntaxFactory.Argument(
                                                                    SyntaxFactory.IdentifierName("obj"))))),
                                                SyntaxFactory.BinaryExpression(
                                                    SyntaxKind.EqualsExpression,
                                                    SyntaxFactory.MemberAccessExpression(
                                                        SyntaxKind.SimpleMemberAccessExpression,
                                                        SyntaxFactory.ThisExpression(),
                                                        SyntaxFactory.IdentifierName("Id")),
                                                    SyntaxFactory.MemberAccessExpression(
                                                        SyntaxKind.SimpleMemberAccessExpression,
                                                        SyntaxFactory.IdentifierName(identifierName),
                                                        SyntaxFactory.IdentifierName("Id")))))))))));
        }

        /// <summary>
        /// Emits a hash that agrees with Equals: base.GetHashCode() while Id is default, otherwise
        /// GetType().GetHashCode() ^ Id.GetHashCode(). The hash therefore changes once an Id is
        /// assigned, so an entity stored in a hashed collection before that point can no longer be
        /// found there.
        /// </summary>
        private static ClassDeclarationSyntax OverrideGetHashCode(ClassDeclarationSyntax classDeclarationSyntax)
        {
            // The second return is reached only when Id is not default, so a nullable Id is
            // non-null when GetHashCode is called on it. XORing in the hash of the runtime type
            // means the same Id on objects of different runtime types usually gives different
            // hashes.
            return classDeclarationSyntax.AddMembers(
                SyntaxFactory
                    .MethodDeclaration(
                        SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.IntKeyword)),
                        "GetHashCode")
                    .WithModifiers(
                        SyntaxFactory.TokenList(
                            SyntaxFactory.Token(SyntaxKind.PublicKeyword),
                            SyntaxFactory.Token(SyntaxKind.OverrideKeyword)))
                    .WithBody(
                        SyntaxFactory.Block(
                            SyntaxFactory.IfStatement(
                                SyntaxFactory.BinaryExpression(
                                    SyntaxKind.EqualsExpression,
                                    SyntaxFactory.MemberAccessExpression(
                                        SyntaxKind.SimpleMemberAccessExpression,
                                        SyntaxFactory.ThisExpression(),
                                        SyntaxFactory.IdentifierName("Id")),
                                    SyntaxFactory.LiteralExpression(
                                        SyntaxKind.DefaultLiteralExpression,
                                        SyntaxFactory.Token(SyntaxKind.DefaultKeyword))),
                                SyntaxFactory.Block(
                                    SyntaxFactory.SingletonList<StatementSyntax>(
                                        SyntaxFactory.ReturnStatement(
                                            SyntaxFactory.InvocationExpression(
                                                SyntaxFactory.MemberAccessExpression(
                                                    SyntaxKind.SimpleMemberAccessExpression,
                                                    SyntaxFactory.BaseExpression(),
                                                    SyntaxFactory.IdentifierName("GetHashCode"))))))),
                            SyntaxFactory.ReturnStatement(
                                SyntaxFactory.BinaryExpression(
                                    SyntaxKind.ExclusiveOrExpression,
                                    SyntaxFactory.InvocationExpression(
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            SyntaxFactory.InvocationExpression(
                                                SyntaxFactory.MemberAccessExpression(
                                                    SyntaxKind.SimpleMemberAccessExpression,
                                                    SyntaxFactory.ThisExpression(),
                                                    SyntaxFactory.IdentifierName("GetType"))),
                                            SyntaxFactory.IdentifierName("GetHashCode"))),
                                    SyntaxFactory.InvocationExpression(
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            SyntaxFactory.MemberAccessExpression(
                                                SyntaxKind.SimpleMemberAccessExpression,
                                                SyntaxFactory.ThisExpression(),
                                                SyntaxFactory.IdentifierName("Id")),
                                            SyntaxFactory.IdentifierName("GetHashCode"))))))));
        }
    }
}
