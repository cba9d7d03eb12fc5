/*
 * Builds C# source as a Roslyn syntax tree for a remote data context and its factory. The context
 * is a public class named by `contextName` that derives from `RemoteContext`, with a constructor
 * that forwards four arguments to the base. The factory, named `contextName` plus "Factory",
 * derives from `RemoteContextFactory`. It gets an override that constructs the context from the
 * factory's own members, a custom-interface implementation, and a parameterless constructor
 * holding the interface-to-class mapping statements built from the model description. Both classes
 * are placed in a namespace named after the assembly.
 */
using Evvovio.Core;
using Evvovio.Data;
using Evvovio.Data.Remote;
using Evvovio.Data.TypeMapping;
using Evvovio.Metadata;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Reflection;
using static Microsoft.CodeAnalysis.CSharp.SyntaxFactory;
using static Microsoft.CodeAnalysis.CSharp.SyntaxKind;

namespace Evvovio.CodeGeneration.Remote
{
    public class RemoteContextGenerator
        : DataContextGeneratorBase
    {
        private readonly string contextName;

        /// <summary>
        /// `contextName` must be non-null and non-empty. It becomes the context class name, its
        /// constructor name, and the prefix of the factory class name. `contextInterface` is passed
        /// on to the base class.
        /// </summary>
        public RemoteContextGenerator(string contextName, Type contextInterface = null)
             : base(contextInterface)
        {
            contextName.ThrowIfNullOrEmpty(nameof(contextName));

            this.contextName = contextName;
            // Supplies the assembly that declares `RemoteContext` so that the generated code can
            // compile against it.
            this.References = new[] { typeof(RemoteContext).Assembly };
        }

        public override IEnumerable<Assembly> References { get; }

        public override SyntaxTree CreateSyntaxTree(string assemblyName, ModelDescription modelDescription)
        {
            // Types are written using `FullName`, so the generated code needs no using directives.
            // The parameter order is typeMapping, transportHandler, modelDescription, entityCache.
            // It must match both the base constructor and the argument order produced in
            // `CreateContextInternal`.
            var declarationSyntax = ClassDeclaration(contextName)
                .WithModifiers(TokenList(Token(PublicKeyword)))
                .WithBaseList(BaseList(SingletonSeparatedList<BaseTypeSyntax>
                (
                    SimpleBaseType(ParseTypeName(typeof(RemoteContext).FullName))
                )))
                .WithMembers(SingletonList<MemberDeclarationSyntax>
                (
                    ConstructorDeclaration(Identifier(contextName))
                    .WithModifiers(TokenList(Token(PublicKeyword)))
                    .WithParameterList(ParameterList(SeparatedList<ParameterSyntax>(new SyntaxNodeOrToken[]
                        {
                            Parameter(Identifier("typeMapping"))
                               .WithType(ParseTypeName(typeof(ITypeMapping).FullName)),
                            Token(CommaToken),
                            Parameter(Identifier("transportHandler"))
                               .WithType(ParseTypeName(typeof(IRemoteCrudHandler).FullName)),
                            Token(CommaToken),
                            Parameter(Identifier("modelDescription"))
                               .WithType(ParseTypeName(typeof(RemoteModelDescription).FullName)),
                            Token(CommaToken),
                            Parameter(Identifier("entityCache"))
                               .WithType(ParseTypeName(typeof(IEntityCache).FullName))
                        })))
                    .WithInitializer(ConstructorInitializer(
                             SyntaxKind.BaseConstructorInitializer,
                             ArgumentList(
                                 SeparatedList<ArgumentSyntax>(
                                     new SyntaxNodeOrToken[]{
                                         Argument(IdentifierName("typeMapping")),
                                         Token(SyntaxKind.CommaToken),
                                         Argument(IdentifierName("transportHandler")),
                                         Token(SyntaxKind.CommaToken),
                                         Argument(IdentifierName("modelDescription")),
                                         Token(SyntaxKind.CommaToken),
                                         Argument(IdentifierName("entityCache"))
                                      })))).
                    WithBody(Block())
                ));

            declarationSyntax = ImplementCustomInterface(declarationSyntax);

            // The factory class has no access modifier, so as a top-level C# class it is internal.
            var factoryDeclarationSyntax = ClassDeclaration(contextName + "Factory");
            var baseTypeSyntax = ParseTypeName(typeof(RemoteContextFactory).FullName);
            factoryDeclarationSyntax = factoryDeclarationSyntax.AddBaseListTypes(SimpleBaseType(baseTypeSyntax));

            // The factory members are added in sequence: the context-creating override, then the
            // mapping constructor, then the custom interface. Each step returns a new immutable
            // syntax node that is reassigned.
            factoryDeclarationSyntax = OverrideCreateContextInternal(factoryDeclarationSyntax);

            factoryDeclarationSyntax = AddComponentMapping(factoryDeclarationSyntax, modelDescription);

            factoryDeclarationSyntax = ImplementCustomInterfaceForFactory(factoryDeclarationSyntax);

            // For example, assemblyName "MyModel" with contextName "ShopContext" yields
            // `MyModel.ShopContext` and `MyModel.ShopContextFactory` in a single compilation unit.
            return CompilationUnit().
                    AddMembers(
                        NamespaceDeclaration(ParseName(assemblyName))
                        .AddMembers(new[] { declarationSyntax })
                        .AddMembers(new[] { factoryDeclarationSyntax })
                    ).SyntaxTree;
        }

        private ClassDeclarationSyntax AddComponentMapping(ClassDeclarationSyntax classDeclaration, ModelDescription modelDescription)
        {
            // This reuses the class identifier so the method is a constructor. It has no
            // parameters and no initializer, so the generated code calls the base class's
            // parameterless constructor before the mapping statements run.
            var constructorDeclarationSyntax = ConstructorDeclaration(classDeclaration.Identifier)
                .WithModifiers(TokenList(Token(PublicKeyword)));

            constructorDeclarationSyntax = constructorDeclarationSyntax.AddBodyStatements
                (CreateInterfaceClassMappingStatements(modelDescription));

            return classDeclaration.AddMembers(constructorDeclarationSyntax);
        }

        private ClassDeclarationSyntax OverrideCreateContextInternal(ClassDeclarationSyntax classDeclarationSyntax)
        {
            // The override returns a new instance of the context class. It passes the factory's
            // `InterfaceClassMapper`, the result of calling `CrudHandlerFactory` as a method, its
            // `ModelDescription`, and its `EntityCache`, positionally in the order the context
            // constructor expects.
            var methodDeclarationSyntax = MethodDeclaration(ParseTypeName(typeof(RemoteContext).FullName), Identifier("CreateContextInternal")).
                WithModifiers(TokenList(Token(ProtectedKeyword), Token(OverrideKeyword))).
                WithBody(Block(
                    ReturnStatement(
                        ObjectCreationExpression(IdentifierName(contextName))
                        .WithArgumentList(ArgumentList(
                        SeparatedList<ArgumentSyntax>
                        (
                             new SyntaxNodeOrToken[]{
                                Argument(MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            ThisExpression(),
                                            IdentifierName("InterfaceClassMapper"))),
                                Token(CommaToken),
                                Argument(InvocationExpression(
                                    MemberAccessExpression(
                                        SyntaxKind.SimpleMemberAccessExpression,
                                        ThisExpression(),
                                        IdentifierName("CrudHandlerFactory")))),
                                Token(CommaToken),
                                Argument(MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    ThisExpression(),
                                    IdentifierName(nameof(RemoteContextFactory.ModelDescription)))),
                                Token(CommaToken),
                                Argument(MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    ThisExpression(),
                                    IdentifierName(nameof(RemoteContextFactory.EntityCache))))
                        }))))
                    ));
            // The override is appended to the factory class and the new class node is returned.
            return classDeclarationSyntax.AddMembers(methodDeclarationSyntax);
        }
    }
}
