/*
 * Builds Roslyn syntax for generated data-context classes, shaped by an optional custom context
 * interface that the constructor checks and stores. Subclasses supply the references and the full
 * syntax tree, and call the protected helpers while assembling it. The mapping helper emits
 * InterfaceClassMapper.RegisterMapping statements for attributed data interfaces of the type
 * descriptors that OfContext selects for the stored interface. ImplementCustomInterface makes a
 * context class implement that interface by forwarding each abstract IQueryable<T> property to
 * IDataContext.Query<T>. ImplementCustomInterfaceForFactory makes a factory class implement
 * IDataContextFactory over the interface. When no interface was given, both class helpers return
 * their input unchanged.
 */
using System;
namespace Evvovio.CodeGeneration;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Core.Extensions;
using Evvovio.Metadata.Attributes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using static Microsoft.CodeAnalysis.CSharp.SyntaxFactory;
using static CSharpSyntax.TypeExtensions;
using Data;

public abstract class DataContextGeneratorBase : ICodeProvider
{
    /// <summary>
    /// Null when no custom interface was given; it is then passed as null to OfContext.
    /// </summary>
    private readonly Type? contextInterface;

    private static readonly ILocalizationService Localizer = CodeGeneration.Localizer.Instance;

    public abstract IEnumerable<Assembly?> References { get; }

    public abstract SyntaxTree CreateSyntaxTree(string assemblyName, ModelDescription modelDescription);

    /// <summary>
    /// Null is accepted; a non-null type must be an interface that derives from IDataContext, or an
    /// ArgumentException is thrown.
    /// </summary>
    protected DataContextGeneratorBase(Type? contextInterface = null)
    {
        if (contextInterface != null)
        {
            if (!contextInterface.IsInterface)
            {
                throw new ArgumentException(Localizer.Localize("'contextInterface' must be an interface"), nameof(contextInterface));
            }

            // GetInterfaces includes indirectly inherited interfaces, so derivation through an
            // intermediate interface passes, but IDataContext itself fails because a type's
            // GetInterfaces does not list the type itself.
            if (!contextInterface.GetInterfaces().Contains(typeof(IDataContext)))
            {
                throw new ArgumentException(Localizer.Localize("'contextInterface' must be of Type IDataContext"), nameof(contextInterface));
            }

            this.contextInterface = contextInterface;
        }
    }

    /// <summary>
    /// Returns one statement per matching data interface, in descriptor order, or an empty array
    /// when none match. For a descriptor named Order with two attributed interfaces, two
    /// `this.InterfaceClassMapper.RegisterMapping(typeof(I...), typeof(Order));` statements result.
    /// </summary>
    protected StatementSyntax[] CreateInterfaceClassMappingStatements(ModelDescription modelDescription)
    {
        ArgumentGuard.ThrowIfNull(modelDescription, nameof(modelDescription));

        var result = new List<StatementSyntax>();
        foreach (var typeDescriptor in modelDescription.TypeDescriptors.OfContext(this.contextInterface))
        {
            foreach (var dataInterface in typeDescriptor.DataInterfaces)
            {
                // Data interfaces carrying none of these four attributes get no mapping.
                if (dataInterface.HasAnyAttribute(typeof(EntityAttribute), typeof(ViewAttribute), typeof(ComplexTypeAttribute), typeof(ExtendsAttribute)))
                {
                    var registerMapping = ExpressionStatement(
                        InvocationExpression(
                                MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    MemberAccessExpression(
                                        SyntaxKind.SimpleMemberAccessExpression,
                                        ThisExpression(),
                                        IdentifierName("InterfaceClassMapper")),
                                    IdentifierName("RegisterMapping")))
                            .WithArgumentList(
                                ArgumentList(
                                    SeparatedList<ArgumentSyntax>(
                                        new SyntaxNodeOrToken[]
                                        {
                                            Argument(
                                                TypeOfExpression(dataInterface.GetTypeSyntax())),
                                            Token(SyntaxKind.CommaToken),
                                            Argument(
                                                TypeOfExpression(IdentifierName(typeDescriptor.Name)))
                                        }))));

                    result.Add(registerMapping);
                }
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Adds the custom interface to the class's base list and appends one generated property per
    /// abstract interface property; the class is returned unchanged when no interface is set.
    /// </summary>
    protected ClassDeclarationSyntax ImplementCustomInterface(ClassDeclarationSyntax classDeclaration)
    {
        ArgumentGuard.ThrowIfNull(classDeclaration, nameof(classDeclaration));

        if (contextInterface == null)
        {
            return classDeclaration;
        }

        classDeclaration = classDeclaration.AddBaseListTypes(SimpleBaseType(contextInterface.GetTypeSyntax()));

        // GetProperties on an interface type returns only its own declared properties, so
        // inherited interfaces are walked explicitly; IDataContext's own properties are left out.
        var properties = contextInterface.GetProperties()
            .Concat(from x in contextInterface.GetInterfaces().Where(x => x != typeof(IDataContext)) from p in x.GetProperties() select p);

        foreach (var customProperty in properties)
        {
            // Properties whose getter has a body (default interface implementations) need no
            // generated member. A property with no getter falls through and is rejected by the
            // next check because it is writable.
            if (customProperty.GetMethod != null && !customProperty.GetMethod.IsAbstract)
            {
                continue;
            }

            // A settable IQueryable<Order> property or a read-only List<Order> property both stop
            // generation here.
            if (customProperty.CanWrite || !customProperty.PropertyType.IsGenericType || customProperty.PropertyType.GetGenericTypeDefinition() != typeof(IQueryable<>))
            {
                throw new InvalidOperationException(Localizer.Localize("Only readonly properties of type IQueryable<T> are allowed"));
            }

            // Emits `public IQueryable<T> Name => ((IDataContext)this).Query<T>();`; the cast
            // makes the call bind to the interface member whether the class implements it
            // implicitly or explicitly.
            var property = PropertyDeclaration(
                    customProperty.PropertyType.GetTypeSyntax(),
                    customProperty.Name)
                .WithModifiers(TokenList(Token(SyntaxKind.PublicKeyword)))
                .WithExpressionBody(ArrowExpressionClause(
                    InvocationExpression(
                            MemberAccessExpression(
                                SyntaxKind.SimpleMemberAccessExpression,
                                ParenthesizedExpression(
                                    CastExpression(
                                        typeof(IDataContext).GetTypeSyntax(),
                                        ThisExpression())),
                                GenericName(Identifier("Query"))
                                    .WithTypeArgumentList(
                                        TypeArgumentList(
                                            SingletonSeparatedList<TypeSyntax>(
                                                customProperty.PropertyType.GetGenericArguments()[0].GetTypeSyntax()))))))
                );

            classDeclaration = classDeclaration.AddMembers(property);
        }

        return classDeclaration;
    }

    /// <summary>
    /// Makes a factory class explicitly implement IDataContextFactory closed over the custom
    /// interface; the class is returned unchanged when no interface is set.
    /// </summary>
    protected ClassDeclarationSyntax ImplementCustomInterfaceForFactory(ClassDeclarationSyntax classDeclaration)
    {
        ArgumentGuard.ThrowIfNull(classDeclaration, nameof(classDeclaration));

        if (contextInterface == null)
        {
            return classDeclaration;
        }

        var factoryType = typeof(IDataContextFactory<>).MakeGenericType(contextInterface);
        classDeclaration = classDeclaration.AddBaseListTypes(SimpleBaseType(factoryType.GetTypeSyntax()));

        // Emits `TInterface IDataContextFactory<TInterface>.CreateContext() { return
        // (TInterface)this.CreateContext(); }`. Inside the class, this.CreateContext binds to a
        // class member rather than this explicit implementation, so the class must declare one
        // whose result can be cast to the interface.
        var method = MethodDeclaration(contextInterface.GetTypeSyntax(), Identifier("CreateContext"))
            .WithExplicitInterfaceSpecifier(ExplicitInterfaceSpecifier(factoryType.GetNameSyntax()))
            .WithBody(Block(
                ReturnStatement(
                    CastExpression(
                        contextInterface.GetNameSyntax(),
                        InvocationExpression(
                            MemberAccessExpression(
                                SyntaxKind.SimpleMemberAccessExpression,
                                ThisExpression(),
                                IdentifierName("CreateContext")))))));

        classDeclaration = classDeclaration.AddMembers(method);

        return classDeclaration;
    }
}
