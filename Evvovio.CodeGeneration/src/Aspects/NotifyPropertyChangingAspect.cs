/*
 * Rewrites C# syntax trees so that classes raise PropertyChanging before a property is set. It
 * mirrors the PropertyChanged aspect, adding INotifyPropertyChanging, a public PropertyChanging
 * event and a protected OnPropertyChanging method. The notification is placed at the start of each
 * setter body rather than at its end. ApplyAspect drives a ClassRewriter across the tree. The
 * rewriter handles the setters while walking a class's members, then appends the event and method
 * unless IsInherited holds for the class.
 */
namespace Evvovio.CodeGeneration.Aspects;

using System.ComponentModel;
using System.Reflection;
using Evvovio.CodeGeneration.CSharpSyntax;
using Evvovio.Core;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

/// <summary>
///     An aspect for generating logic that invokes the <see cref="INotifyPropertyChanging.PropertyChanging" /> event.
/// </summary>
public class NotifyPropertyChangingAspect : IAspect
{
    /// <summary>
    /// The whole root is visited, so all classes, nested ones included, are handled in one pass; a
    /// new tree is returned rather than the input being changed.
    /// </summary>
    public SyntaxTree ApplyAspect(SyntaxTree syntaxTree, ModelDescription modelDescription)
    {
        // Only syntaxTree is checked here; a null modelDescription is passed on and only reaches
        // IsInherited.
        ArgumentGuard.ThrowIfNull(syntaxTree, nameof(syntaxTree));

        var classRewriter = new ClassRewriter(modelDescription);

        SyntaxNode root = syntaxTree.GetRoot();
        root = classRewriter.Visit(root);

        // SyntaxFactory.SyntaxTree is given only the node, so the result has the default empty
        // path and default parse options.
        return SyntaxFactory.SyntaxTree(root);
    }

    /// <summary>
    /// Exposes the assembly containing INotifyPropertyChanging and PropertyChangingEventHandler,
    /// which the rewritten code names in its base list and event declaration.
    /// </summary>
    public IEnumerable<Assembly> References { get; } =
        new[] { typeof(INotifyPropertyChanging).Assembly };

    private class ClassRewriter : CSharpSyntaxRewriter
    {
        /// <summary>
        /// The only state; it is read when deciding whether a class gets the generated members.
        /// </summary>
        private readonly ModelDescription modelDescription;

        /// <summary>
        /// Passing false keeps the walk out of structured trivia such as XML documentation and
        /// preprocessor directives.
        /// </summary>
        public ClassRewriter(ModelDescription modelDescription)
            : base(visitIntoStructuredTrivia: false)
        {
            this.modelDescription = modelDescription;
        }

        public override SyntaxNode VisitClassDeclaration(ClassDeclarationSyntax classDeclaration)
        {
            // Visiting the children first means the setters and nested classes are already
            // rewritten when the members below are added, and those added members are not walked.
            classDeclaration = (ClassDeclarationSyntax)base.VisitClassDeclaration(classDeclaration);

            // Such a class returns here with its setters rewritten to call this.OnPropertyChanging
            // but without the interface, event or method being added.
            if (classDeclaration.IsInherited(modelDescription))
            {
                return classDeclaration;
            }

            // The interface is appended to the end of any existing base list.
            classDeclaration = classDeclaration.AddBaseListTypes(
                SyntaxFactory.SimpleBaseType(typeof(INotifyPropertyChanging).GetTypeSyntax()));

            // Declares public event PropertyChangingEventHandler PropertyChanging, the member that
            // the interface requires.
            classDeclaration = classDeclaration.AddMembers(
                SyntaxFactory.EventFieldDeclaration(SyntaxFactory.VariableDeclaration(typeof(PropertyChangingEventHandler).GetTypeSyntax())
                    .WithVariables(SyntaxFactory.SingletonSeparatedList(
                        SyntaxFactory.VariableDeclarator(SyntaxFactory.Identifier("PropertyChanging"))))).WithModifiers(
                    SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.PublicKeyword))));

            // Builds protected void OnPropertyChanging(string propertyName) {
            // this.PropertyChanging?.Invoke(this, new
            // System.ComponentModel.PropertyChangingEventArgs(propertyName)); }. With no
            // subscribers the ?. skips the call. The full namespace spares the generated file a
            // using directive.
            classDeclaration = classDeclaration.AddMembers(SyntaxFactory.MethodDeclaration(
                        SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.VoidKeyword)),
                        SyntaxFactory.Identifier("OnPropertyChanging"))
                    .WithModifiers(SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.ProtectedKeyword)))
                    .WithParameterList(SyntaxFactory.ParameterList(SyntaxFactory.SingletonSeparatedList(
                        SyntaxFactory.Parameter(SyntaxFactory.Identifier("propertyName"))
                            .WithType(SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.StringKeyword))))))
                .WithBody(SyntaxFactory.Block(SyntaxFactory.SingletonList<StatementSyntax>(SyntaxFactory
                    .ExpressionStatement(SyntaxFactory.ConditionalAccessExpression(
                        SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
                            SyntaxFactory.ThisExpression(),
                            SyntaxFactory.IdentifierName("PropertyChanging")),
                        SyntaxFactory.InvocationExpression(
                            SyntaxFactory.MemberBindingExpression(
                                SyntaxFactory.IdentifierName("Invoke"))).WithArgumentList(
                            SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList<ArgumentSyntax>(
                                new SyntaxNodeOrToken[]
                                {
                                    SyntaxFactory.Argument(SyntaxFactory.ThisExpression()),
                                    SyntaxFactory.Token(SyntaxKind.CommaToken),
                                    SyntaxFactory.Argument(SyntaxFactory.ObjectCreationExpression(
                                            SyntaxFactory.QualifiedName(
                                                SyntaxFactory.QualifiedName(
                                                    SyntaxFactory.IdentifierName("System"),
                                                    SyntaxFactory.IdentifierName("ComponentModel")),
                                                SyntaxFactory.IdentifierName(nameof(PropertyChangingEventArgs))))
                                        .WithArgumentList(
                                            SyntaxFactory.ArgumentList(
                                                SyntaxFactory.SingletonSeparatedList(
                                                    SyntaxFactory.Argument(
                                                        SyntaxFactory.IdentifierName("propertyName")))))),
                                })))))))));

            return classDeclaration;
        }

        public override SyntaxNode VisitPropertyDeclaration(PropertyDeclarationSyntax propertyDeclaration)
        {
            // Static setters are left alone because the inserted call goes through this, which a
            // static member cannot use; returning early also skips visiting their accessors.
            if (propertyDeclaration.Modifiers.Any(SyntaxKind.StaticKeyword))
            {
                return propertyDeclaration;
            }

            return base.VisitPropertyDeclaration(propertyDeclaration);
        }

        public override SyntaxNode VisitAccessorDeclaration(AccessorDeclarationSyntax accessorDeclaration)
        {
            // Get accessors, init accessors and anything else that is not a set accessor continue
            // through the normal visit.
            if (!accessorDeclaration.IsKind(SyntaxKind.SetAccessorDeclaration))
            {
                return base.VisitAccessorDeclaration(accessorDeclaration);
            }

            // The out parameter supplies the property whose identifier names the notification, and
            // setters of explicit interface implementations are left unchanged.
            if (accessorDeclaration.IsExplicitInterface(out PropertyDeclarationSyntax propertyDeclaration))
            {
                return accessorDeclaration;
            }

            // The accessor is replaced by the returned one because the block passed out is
            // searched for inside that accessor when it is replaced at the end.
            accessorDeclaration =
                accessorDeclaration.GetOrInsertUnequalityCheck(out BlockSyntax accessorBlock);

            // For a property Count this produces this.OnPropertyChanging("Count"), with the name
            // taken from the declaration as a string literal.
            StatementSyntax notifyStatement = SyntaxFactory
                .ExpressionStatement(SyntaxFactory.InvocationExpression(
                        SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
                            SyntaxFactory.ThisExpression(),
                            SyntaxFactory.IdentifierName("OnPropertyChanging")))
                    .WithArgumentList(SyntaxFactory.ArgumentList(
                        SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Argument(SyntaxFactory
                            .LiteralExpression(SyntaxKind.StringLiteralExpression,
                                SyntaxFactory.Literal(propertyDeclaration.Identifier.Text)))))));

            // A new list is built with the notification first and the block's existing statements
            // after it. Subscribers are therefore told before the field changes, while the old
            // value can still be read.
            SyntaxList<StatementSyntax> statements = default;
            statements = statements.Add(notifyStatement);
            statements = statements.AddRange(accessorBlock.Statements);

            BlockSyntax newAccessorBlock = accessorBlock.WithStatements(statements);

            // Since syntax nodes are immutable, the rebuilt block replaces the old block inside
            // the accessor, and the resulting accessor takes the original's place in the tree.
            return accessorDeclaration.ReplaceNode(accessorBlock, newAccessorBlock);
        }
    }
}
