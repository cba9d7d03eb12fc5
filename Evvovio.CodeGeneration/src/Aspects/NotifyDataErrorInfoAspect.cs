/*
 * Rewrites C# syntax trees so that class declarations gain data-error notification backed by a
 * validation service. ApplyAspect runs the nested ClassRewriter over the tree's root. For each
 * class, the rewriter first visits its members, adding a call to OnDataErrorChanged to each
 * non-private property's set accessor, and then adds members to the class itself. A class that the
 * model description marks as inherited only gets an overriding _InterfaceType. Any other class
 * gains the IValidatorServiceObject base type, the ErrorsChanged event, a _hasErrors cache field,
 * ValidatorService, OnDataErrorChanged, HasErrors and GetErrors. HasErrors fills that cache, and
 * OnDataErrorChanged clears it before raising ErrorsChanged.
 */
namespace Evvovio.CodeGeneration.Aspects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using global::Evvovio.Core;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;

    using CSharpSyntax;
    using Validation;

    /// <summary>
    /// Acts as an IAspect: ApplyAspect transforms the tree, and References lists the assemblies
    /// holding the types that the generated members refer to.
    /// </summary>
    public class NotifyDataErrorInfoAspect : IAspect
    {
        /// <summary>
        /// Roslyn nodes are immutable, so the input tree is left as it is and a new tree is built
        /// from the rewritten root. SyntaxFactory.SyntaxTree receives only the root, so the result
        /// does not keep the input tree's file path or parse options.
        /// </summary>
        public SyntaxTree ApplyAspect(SyntaxTree syntaxTree, ModelDescription modelDescription)
        {
            // Only the tree is checked; modelDescription is handed to the rewriter as given.
            ArgumentGuard.ThrowIfNull(syntaxTree, nameof(syntaxTree));

            var root = syntaxTree.GetRoot();
            // A new rewriter is created for each call and holds nothing but the model description.
            root = new ClassRewriter(modelDescription).Visit(root);

            return SyntaxFactory.SyntaxTree(root);
        }

        /// <summary>
        /// The generated code names ValidationEvent.PropertyChanged, DataErrorsChangedEventArgs and
        /// IValidatorServiceObject, so a compilation of the output needs the assemblies that define
        /// them.
        /// </summary>
        public IEnumerable<Assembly> References { get; } = new[]
        {
            typeof(ValidationEvent).Assembly,
            typeof(System.ComponentModel.INotifyDataErrorInfo).Assembly,
            typeof(IValidatorServiceObject).Assembly,
            typeof(NotifyDataErrorInfoAspect).Assembly
        };

        /// <summary>
        /// Name of the generated nullable bool field that caches HasErrors. Null means the value
        /// has not been computed yet, and OnDataErrorChanged sets it back to null so the next read
        /// of HasErrors validates again.
        /// </summary>
        private const string HasErrorsFieldName = "_hasErrors";

        /// <summary>
        /// Rewrites one class at a time from the inside out: set accessors are changed while the
        /// class's members are visited, and only then does the class itself receive the generated
        /// members.
        /// </summary>
        private class ClassRewriter : CSharpSyntaxRewriter
        {
            /// <summary>
            /// Used only to decide whether a class is inherited, which chooses between the
            /// override-only path and the full implementation.
            /// </summary>
            private readonly ModelDescription modelDescription;

            /// <summary>
            /// Structured trivia, such as documentation comments, is not visited.
            /// </summary>
            public ClassRewriter(ModelDescription modelDescription)
                : base(visitIntoStructuredTrivia: false)
            {
                this.modelDescription = modelDescription;
            }

            public override SyntaxNode VisitClassDeclaration(ClassDeclarationSyntax classDeclaration)
            {
                // Visiting the members first rewrites the existing set accessors. The generated
                // members are added after this call, so their accessors, such as the
                // ValidatorService setter, are never rewritten and never call OnDataErrorChanged.
                classDeclaration = (ClassDeclarationSyntax)base.VisitClassDeclaration(classDeclaration);

                // if the class inherits from a base class, just implement the _InterfaceType property
                if (classDeclaration.IsInherited(this.modelDescription))
                {
                    // The override matches the virtual _InterfaceType added to the root class, so
                    // the inherited HasErrors and GetErrors validate against this class's primary
                    // interface. This class's set accessors still call OnDataErrorChanged, which
                    // resolves to the base class's protected method.
                    classDeclaration = ImplementInterfaceTypeProperty(classDeclaration, SyntaxKind.OverrideKeyword);

                    return classDeclaration;
                }

                // otherwise, implement the entire interface

                // add the IValidatorServiceObject interface
                classDeclaration = classDeclaration.AddBaseListTypes(SyntaxFactory.SimpleBaseType(typeof(IValidatorServiceObject).GetTypeSyntax()));

                // add the interface members
                classDeclaration = classDeclaration.AddMembers(
                    SyntaxFactory.EventFieldDeclaration(
                        SyntaxFactory.VariableDeclaration(typeof(EventHandler<System.ComponentModel.DataErrorsChangedEventArgs>).GetTypeSyntax())
                            .WithVariables(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.VariableDeclarator(SyntaxFactory.Identifier("ErrorsChanged")))))
                        .WithModifiers(SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.PublicKeyword))));

                // Adds private bool? _hasErrors. It starts as null, so the first read of HasErrors
                // runs a validation.
                classDeclaration = classDeclaration.AddMembers(
                    SyntaxFactory.FieldDeclaration(
                        SyntaxFactory.VariableDeclaration(SyntaxFactory.NullableType(SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.BoolKeyword))))
                        .WithVariables(SyntaxFactory.SingletonSeparatedList(
                            SyntaxFactory.VariableDeclarator(SyntaxFactory.Identifier(HasErrorsFieldName)))))
                        .WithModifiers(SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.PrivateKeyword))));
                

                // Adds the auto-property public IValidatorService ValidatorService { get; set; }.
                // While it is null, HasErrors is false and GetErrors returns null.
                classDeclaration = classDeclaration.AddMembers(
                    SyntaxFactory.PropertyDeclaration(typeof(IValidatorService).GetTypeSyntax(), SyntaxFactory.Identifier("ValidatorService"))
                        .WithModifiers(SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.PublicKeyword)))
                        .WithAccessorList(SyntaxFactory.AccessorList(SyntaxFactory.List(new[] { SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration).WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken)), SyntaxFactory.AccessorDeclaration(SyntaxKind.SetAccessorDeclaration).WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken)) }))));
                
                // Generates protected void OnDataErrorChanged(string propertyName) {
                // this._hasErrors = null; this.ErrorsChanged?.Invoke(this, new
                // System.ComponentModel.DataErrorsChangedEventArgs(propertyName)); }. The cache is
                // cleared first, so a handler that reads HasErrors gets a fresh validation and not
                // the old value. The method is protected so that set accessors in inherited
                // classes can call it.
                classDeclaration = classDeclaration.AddMembers(
                    SyntaxFactory.MethodDeclaration(
                        SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.VoidKeyword)),
                        SyntaxFactory.Identifier("OnDataErrorChanged"))
                        .WithModifiers(SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.ProtectedKeyword)))
                        .WithParameterList(SyntaxFactory.ParameterList(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Parameter(SyntaxFactory.Identifier("propertyName")).WithType(SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.StringKeyword)))))) 
                        .WithBody(SyntaxFactory.Block(
                            SyntaxFactory.ExpressionStatement(SyntaxFactory.AssignmentExpression(SyntaxKind.SimpleAssignmentExpression, SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.ThisExpression(), SyntaxFactory.IdentifierName(HasErrorsFieldName)), SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression))),
                            SyntaxFactory.ExpressionStatement(SyntaxFactory.ConditionalAccessExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.ThisExpression(), SyntaxFactory.IdentifierName("ErrorsChanged")), SyntaxFactory.InvocationExpression(SyntaxFactory.MemberBindingExpression(SyntaxFactory.IdentifierName("Invoke"))).WithArgumentList(SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList<ArgumentSyntax>(
                                new SyntaxNodeOrToken[] 
                                { 
                                    SyntaxFactory.Argument(SyntaxFactory.ThisExpression()), 
                                    SyntaxFactory.Token(SyntaxKind.CommaToken), 
                                    SyntaxFactory.Argument(SyntaxFactory.ObjectCreationExpression(SyntaxFactory.QualifiedName(SyntaxFactory.QualifiedName(SyntaxFactory.IdentifierName("System"), SyntaxFactory.IdentifierName("ComponentModel")), SyntaxFactory.IdentifierName("DataErrorsChangedEventArgs"))).WithArgumentList(SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Argument(SyntaxFactory.IdentifierName("propertyName")))))) 
                                }))))))));


                // Virtual lets classes on the inherited path override it. This call throws if the
                // class has no primary interface, before HasErrors and GetErrors are added.
                classDeclaration = ImplementInterfaceTypeProperty(classDeclaration, SyntaxKind.VirtualKeyword);

                // implement _HasErrors
                classDeclaration = ImplementHasErrors(classDeclaration);

                // implement GetErrors
                classDeclaration = ImplementGetErrors(classDeclaration);

                return classDeclaration;
            }

            /// <summary>
            /// Returning the node without calling the base skips its accessors, so setters of
            /// private properties never call OnDataErrorChanged. Only a written private keyword
            /// counts: a property with no access modifier is still visited.
            /// </summary>
            public override SyntaxNode VisitPropertyDeclaration(PropertyDeclarationSyntax propertyDeclaration)
            {
                // if this property is private, leave it be
                if (propertyDeclaration.Modifiers.Any(SyntaxKind.PrivateKeyword))
                {
                    return propertyDeclaration;
                }
                
                return base.VisitPropertyDeclaration(propertyDeclaration);
            }

            public override SyntaxNode VisitAccessorDeclaration(AccessorDeclarationSyntax accessorDeclaration)
            {
                // Only set accessors are rewritten; every other accessor goes through the base
                // visitor.
                if (!accessorDeclaration.IsKind(SyntaxKind.SetAccessorDeclaration))
                {
                    return base.VisitAccessorDeclaration(accessorDeclaration);
                }

                PropertyDeclarationSyntax propertyDeclaration;
                // Set accessors of explicit interface implementations are returned as they are.
                // When this returns false, propertyDeclaration must be the owning property,
                // because its identifier text becomes the string argument below.
                if (accessorDeclaration.IsExplicitInterface(out propertyDeclaration))
                {
                    return accessorDeclaration;
                }
    
                // Returns the accessor with an inequality check, plus the block that runs when the
                // new value differs. unequalBranch must be a node inside the returned accessor,
                // because ReplaceNode below looks it up there.
                accessorDeclaration = accessorDeclaration.GetOrInsertUnequalityCheck(out var unequalBranch);
                // For example, a property named Name produces this.OnDataErrorChanged("Name"); the
                // name is a string literal fixed when the code is generated.
                var statement = SyntaxFactory.ExpressionStatement(
                    SyntaxFactory.InvocationExpression(
                            SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.ThisExpression(), SyntaxFactory.IdentifierName("OnDataErrorChanged")))
                        .WithArgumentList(
                            SyntaxFactory.ArgumentList(
                                SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal(propertyDeclaration.Identifier.Text)))))));

                // The call is appended as the branch's last statement, after whatever the branch
                // already does. AddStatements returns a new block and does not change
                // unequalBranch.
                var newBody = unequalBranch.AddStatements(statement);
                // The original branch is swapped for the extended block inside the accessor.
                return accessorDeclaration.ReplaceNode(unequalBranch, newBody);
            }

            /// <summary>
            /// Generates public bool HasErrors =&gt; this.ValidatorService != null &amp;&amp;
            /// (this._hasErrors ??=
            /// System.Linq.Enumerable.Any(this.ValidatorService?.ValidateObject(this,
            /// this._InterfaceType, Evvovio.Validation.ValidationEvent.PropertyChanged)));. With no
            /// service, the &amp;&amp; short-circuits to false and the cache is left alone.
            /// Otherwise the first read validates the whole object and stores whether any result
            /// came back. For example, two errors store true, and later reads return true without
            /// validating until OnDataErrorChanged resets the field.
            /// </summary>
            private static ClassDeclarationSyntax ImplementHasErrors(ClassDeclarationSyntax classDeclarationSyntax)
            {
                // Linq and the validation types are written fully qualified, so they resolve
                // whatever using directives the target file has.
                return classDeclarationSyntax.AddMembers(
                    // public bool HasErrors
                    SyntaxFactory.PropertyDeclaration(SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.BoolKeyword)), SyntaxFactory.Identifier("HasErrors"))
                    .WithModifiers(SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.PublicKeyword)))
                    .WithExpressionBody(SyntaxFactory.ArrowExpressionClause(SyntaxFactory.BinaryExpression(
                        SyntaxKind.LogicalAndExpression,
                        SyntaxFactory.BinaryExpression(
                            SyntaxKind.NotEqualsExpression,
                            SyntaxFactory.MemberAccessExpression(
                                SyntaxKind.SimpleMemberAccessExpression, 
                                SyntaxFactory.ThisExpression(), 
                                SyntaxFactory.IdentifierName("ValidatorService")),
                            SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression)),
                        SyntaxFactory.ParenthesizedExpression(SyntaxFactory.AssignmentExpression(
                            SyntaxKind.CoalesceAssignmentExpression,
                            SyntaxFactory.MemberAccessExpression(
                                SyntaxKind.SimpleMemberAccessExpression,
                                SyntaxFactory.ThisExpression(),
                                SyntaxFactory.IdentifierName(HasErrorsFieldName)), 
                            SyntaxFactory.InvocationExpression(
                                SyntaxFactory.MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    SyntaxFactory.MemberAccessExpression(
                                        SyntaxKind.SimpleMemberAccessExpression,
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            SyntaxFactory.IdentifierName("System"),
                                            SyntaxFactory.IdentifierName("Linq")),
                                        SyntaxFactory.IdentifierName("Enumerable")),
                                    SyntaxFactory.IdentifierName("Any")))
                                .AddArgumentListArguments(SyntaxFactory.Argument(
                                    SyntaxFactory.ConditionalAccessExpression(
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            SyntaxFactory.ThisExpression(),
                                            SyntaxFactory.IdentifierName("ValidatorService")),
                                        SyntaxFactory.InvocationExpression(
                                            SyntaxFactory.MemberBindingExpression(SyntaxFactory.IdentifierName("ValidateObject")))
                                            .AddArgumentListArguments(
                                                SyntaxFactory.Argument(SyntaxFactory.ThisExpression()),
                                                SyntaxFactory.Argument(
                                                    SyntaxFactory.MemberAccessExpression(
                                                        SyntaxKind.SimpleMemberAccessExpression,
                                                        SyntaxFactory.ThisExpression(),
                                                        SyntaxFactory.IdentifierName("_InterfaceType"))),
                                                SyntaxFactory.Argument(
                                                    SyntaxFactory.MemberAccessExpression(
                                                        SyntaxKind.SimpleMemberAccessExpression,
                                                        SyntaxFactory.MemberAccessExpression(
                                                            SyntaxKind.SimpleMemberAccessExpression,
                                                            SyntaxFactory.MemberAccessExpression(
                                                                SyntaxKind.SimpleMemberAccessExpression,
                                                                SyntaxFactory.IdentifierName("Evvovio"),
                                                                SyntaxFactory.IdentifierName("Validation")),
                                                            SyntaxFactory.IdentifierName("ValidationEvent")),
                                                        SyntaxFactory.IdentifierName("PropertyChanged"))))))))))))
                    .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken)));
            }

            /// <summary>
            /// Generates public System.Collections.IEnumerable GetErrors(string propertyName) {
            /// return this.ValidatorService?.ValidateMember(this, this._InterfaceType,
            /// propertyName, Evvovio.Validation.ValidationEvent.PropertyChanged); }. Unlike
            /// HasErrors, nothing is cached: each call validates the named member again, and the
            /// method returns null while no ValidatorService is set.
            /// </summary>
            private static ClassDeclarationSyntax ImplementGetErrors(ClassDeclarationSyntax classDeclarationSyntax)
            {
                return classDeclarationSyntax.AddMembers(
                    // public System.Collections.IEnumerable GetErrors(string propertyName)
                    SyntaxFactory.MethodDeclaration(
                        SyntaxFactory.QualifiedName(
                            SyntaxFactory.QualifiedName(SyntaxFactory.IdentifierName("System"), SyntaxFactory.IdentifierName("Collections")),
                            SyntaxFactory.IdentifierName("IEnumerable")),
                        SyntaxFactory.Identifier("GetErrors"))
                    .WithModifiers(SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.PublicKeyword)))
                    .WithParameterList(SyntaxFactory.ParameterList(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Parameter(SyntaxFactory.Identifier("propertyName")).WithType(SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.StringKeyword))))))
                    .WithBody(SyntaxFactory.Block(
                        SyntaxFactory.ReturnStatement(SyntaxFactory.ConditionalAccessExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.ThisExpression(), SyntaxFactory.IdentifierName("ValidatorService")), SyntaxFactory.InvocationExpression(SyntaxFactory.MemberBindingExpression(SyntaxFactory.IdentifierName("ValidateMember"))).WithArgumentList(SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList<ArgumentSyntax>(new SyntaxNodeOrToken[] { SyntaxFactory.Argument(SyntaxFactory.ThisExpression()), SyntaxFactory.Token(SyntaxKind.CommaToken), SyntaxFactory.Argument(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.ThisExpression(), SyntaxFactory.IdentifierName("_InterfaceType"))), SyntaxFactory.Token(SyntaxKind.CommaToken), SyntaxFactory.Argument(SyntaxFactory.IdentifierName("propertyName")), SyntaxFactory.Token(SyntaxKind.CommaToken), SyntaxFactory.Argument(
                            SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, 
                            SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, 
                            SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName("Evvovio"), SyntaxFactory.IdentifierName("Validation")), SyntaxFactory.IdentifierName("ValidationEvent")), SyntaxFactory.IdentifierName("PropertyChanged"))) }))))))));
            }

            /// <summary>
            /// Adds _InterfaceType, which returns typeof the class's primary interface. The
            /// modifier is VirtualKeyword on the full path and OverrideKeyword for an inherited
            /// class.
            /// </summary>
            private static ClassDeclarationSyntax ImplementInterfaceTypeProperty(ClassDeclarationSyntax classDeclaration, SyntaxKind modifier)
            {
                TypeSyntax foundPrimaryInterface = classDeclaration.GetPrimaryInterface()?.Type;
                // A class without a primary interface stops the whole rewrite with an
                // InvalidOperationException naming the class, for example "Type 'Person' has no
                // primary interface."
                if (foundPrimaryInterface == null)
                {
                    throw new InvalidOperationException("Type '" + classDeclaration.Identifier.Text + "' has no primary interface.");
                }

                // The property's type is the bare identifier Type, not a qualified name, so the
                // generated file must resolve Type, for example through using System.
                classDeclaration = classDeclaration.AddMembers(
                    // protected virtual|override Type _InterfaceType => typeof(IPrimaryInterface)
                    SyntaxFactory.PropertyDeclaration(SyntaxFactory.IdentifierName("Type"), SyntaxFactory.Identifier("_InterfaceType"))
                    .WithModifiers(SyntaxFactory.TokenList(
                        SyntaxFactory.Token(SyntaxKind.ProtectedKeyword), 
                        SyntaxFactory.Token(modifier)))
                    .WithExpressionBody(SyntaxFactory.ArrowExpressionClause(SyntaxFactory.TypeOfExpression(foundPrimaryInterface)))
                    .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken)));
                return classDeclaration;
            }
        }
    }
}
