/*
 * Generates the source of a context class for one context interface. The class takes the interface
 * name without its first character, derives from MultiDataContext, and gets a public constructor
 * that passes a params array of IDataContextFactory to the base constructor.
 * ImplementCustomInterface from the base generator then adds the interface implementation to the
 * declaration. The result is a compilation unit inside a namespace named after the target
 * assembly.
 */
using System;
namespace Evvovio.CodeGeneration;

using System.Collections.Generic;
using System.Reflection;
using Evvovio.Core;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using static Microsoft.CodeAnalysis.CSharp.SyntaxFactory;
using static CSharpSyntax.TypeExtensions;
using Data;

/// <summary>
/// Emits a context class over several data contexts (a <see cref="MultiDataContext" />) that implements the
/// context interface; the class is named after the interface without its leading "I".
/// </summary>
public class MultiDataContextGenerator : DataContextGeneratorBase
{
    private readonly Type contextInterface;

    /// <summary>
    /// The null check runs inside the base-constructor argument, so a null interface throws before
    /// the base generator receives it.
    /// </summary>
    public MultiDataContextGenerator(Type contextInterface)
        : base(ArgumentGuard.ThrowIfNull(contextInterface, nameof(contextInterface)))
    {
        this.contextInterface = contextInterface;
    }

    /// <summary>
    /// Compiling the generated class needs the assembly that defines MultiDataContext and the one
    /// that defines the context interface.
    /// </summary>
    public override IEnumerable<Assembly?> References => new[] { typeof(MultiDataContext).Assembly, contextInterface.Assembly };

    public override SyntaxTree CreateSyntaxTree(string assemblyName, ModelDescription modelDescription)
    {
        // E.g. IEvvovioContext gives EvvovioContext; the constructor must carry the same name as
        // the class.
        string className = contextInterface.Name[1..];

        // public EvvovioContext(params IDataContextFactory[] factories) : base(factories) { }
        var constructor = ConstructorDeclaration(className)
            .WithModifiers(TokenList(Token(SyntaxKind.PublicKeyword)))
            .AddParameterListParameters(
                Parameter(Identifier("factories"))
                    .WithModifiers(TokenList(Token(SyntaxKind.ParamsKeyword)))
                    .WithType(ArrayType(typeof(IDataContextFactory).GetTypeSyntax())
                        .AddRankSpecifiers(ArrayRankSpecifier(SingletonSeparatedList<ExpressionSyntax>(OmittedArraySizeExpression())))))
            .WithInitializer(ConstructorInitializer(SyntaxKind.BaseConstructorInitializer,
                ArgumentList(SingletonSeparatedList(Argument(IdentifierName("factories"))))))
            .WithBody(Block());

        var classDeclaration = ClassDeclaration(className)
            .WithModifiers(TokenList(Token(SyntaxKind.PublicKeyword)))
            .AddBaseListTypes(SimpleBaseType(typeof(MultiDataContext).GetTypeSyntax()))
            .AddMembers(constructor);

        classDeclaration = ImplementCustomInterface(classDeclaration);

        return CompilationUnit()
            .AddMembers(NamespaceDeclaration(ParseName(assemblyName)).AddMembers(classDeclaration))
            .SyntaxTree;
    }
}
