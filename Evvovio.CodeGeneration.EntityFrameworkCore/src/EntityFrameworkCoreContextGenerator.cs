/*
 * Generates C# syntax for an Entity Framework Core context and its factory from a
 * ModelDescription, then feeds conversion expressions into the compiled assembly at run time.
 * CreateSyntaxTree emits two classes in a namespace named after the assembly. The first is a
 * context class whose OnModelCreating chains modelBuilder calls for entities, owned complex types,
 * indices, relationships, conversions and keyless views. The second is a factory that builds the
 * context and registers interface-to-class mappings. Conversion lambdas cannot be written as
 * source, so they are stored under string keys in the expressions field. After compilation,
 * Initialize copies them into the assembly's GlobalDictionary.Values, which the generated code
 * reads by the same keys.
 */
using Evvovio.Core;
using Evvovio.Core.ComponentModel;
using Evvovio.CodeGeneration.CSharpSyntax;
using Evvovio.Data;
using Evvovio.Data.EntityFrameworkCore;
using Evvovio.Data.TypeMapping;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using DbContext = Evvovio.Data.EntityFrameworkCore.DbContext;
using Evvovio.Core.Localization;

namespace Evvovio.CodeGeneration.EntityFrameworkCore
{
    /// <summary>
    /// Implements IRuntimeInitialization so that, once the generated tree is compiled and loaded,
    /// Initialize can be called with the resulting assembly to supply the conversion expressions
    /// the emitted OnModelCreating expects.
    /// </summary>
    public class EntityFrameworkCoreContextGenerator : DataContextGeneratorBase, IRuntimeInitialization
    {
        #region Fields

        /// <summary>
        /// Shared localizer, used here only for the message of the NotSupportedException thrown by
        /// BuildArgument.
        /// </summary>
        private static readonly ILocalizationService Localizer = Evvovio.CodeGeneration.EntityFrameworkCore.Localizer.Instance;

        /// <summary>
        /// Name of the generated context class; the factory class is named from it with a "Factory"
        /// suffix, and CreateContextInternal instantiates a class of this name.
        /// </summary>
        private readonly string contextName;
        /// <summary>
        /// Passed to OfContext to choose which entity, view and type descriptors belong to this
        /// context; it may be null, as the constructor's default allows.
        /// </summary>
        private readonly Type contextInterface;
        /// <summary>
        /// Set by CreateSyntaxTree; Initialize reads it to decide whether the expressions field was
        /// already filled during generation or must be rebuilt from the model.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Conversion expressions keyed by strings such as "Converstion:Namespace.Type.Property$1"
        /// (to database) and "...$2" (from database). It is filled either by
        /// CreateExpressionArgument during generation or by Initialize, and uses Add, so a key
        /// added twice throws ArgumentException.
        /// </summary>
        private Dictionary<String, Object> expressions = new Dictionary<string, object>();
        #endregion Fields

        #region Constructors
        /// <summary>
        /// contextInterface goes both to the base constructor and to the local field used for
        /// OfContext filtering.
        /// </summary>
        public EntityFrameworkCoreContextGenerator(string contextName, Type contextInterface = null) : base (contextInterface)
        {
            // Throws for a null or empty name, since the name becomes a class identifier and the
            // prefix of the factory's name.
            ArgumentGuard.ThrowIfNullOrEmpty(contextName, nameof(contextName));

            this.contextName = contextName;
            this.contextInterface = contextInterface;
            // The assemblies that declare the types the emitted source names: EF Core's DbContext
            // and relational extensions (ToTable, HasColumnName and similar), the project's
            // DbContext and factory base types, and BasedOnAttribute. The compilation of the
            // generated tree needs them as references.
            this.References = new[]
                {
                    typeof (Microsoft.EntityFrameworkCore.DbContext).Assembly,
                    typeof (Evvovio.Data.EntityFrameworkCore.DbContext).Assembly,
                    typeof (Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions).Assembly,
                    typeof(Evvovio.Data.IDataContextFactory<>).Assembly,
                    typeof(Evvovio.Core.ComponentModel.BasedOnAttribute).Assembly
                };
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Assigned once in the constructor and never changed afterwards.
        /// </summary>
        public override IEnumerable<Assembly> References { get; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Builds the whole compilation unit. The context class is built first, then the factory
        /// class, and both go into one namespace named assemblyName. A single using for
        /// Microsoft.EntityFrameworkCore is added so the emitted extension calls and the short name
        /// DeleteBehavior.X resolve. Calling it twice on the same instance adds the same conversion
        /// keys again to the expressions dictionary and throws.
        /// </summary>
        public override SyntaxTree CreateSyntaxTree (string assemblyName, ModelDescription modelDescription)
        {
            ArgumentGuard.ThrowIfNullOrEmpty(assemblyName, nameof(assemblyName));
            ArgumentGuard.ThrowIfNull(modelDescription, nameof(modelDescription));

            // Set before any emission. CreateExpressionArgument fills the expressions field as a
            // side effect of building OnModelCreating, so Initialize must not add the same keys a
            // second time.
            this.isInitialized = true;

            // The context class carries no modifiers, so it is internal by C# default.
            var classDeclaration = SyntaxFactory.ClassDeclaration(this.contextName);

            // Parsed from the full name so the base type resolves without relying on the single
            // using added at the end.
            var typeSyntax = SyntaxFactory.ParseTypeName(typeof(DbContext).FullName);

            classDeclaration = classDeclaration.AddBaseListTypes(
                SyntaxFactory.SimpleBaseType(typeSyntax));

            // The added constructor takes (typeMapping, expressionRedirector, options) in that
            // order; CreateContextInternal in the factory passes its arguments in the same order,
            // so the two must change together.
            classDeclaration = AddContextConstructor(classDeclaration);

            // Builds OnModelCreating from the model; this step registers conversion expressions in
            // the expressions field.
            classDeclaration = OverrideOnModelCreating(classDeclaration, modelDescription);

            // ImplementCustomInterface is inherited from DataContextGeneratorBase and returns a
            // new declaration that replaces the local one.
            classDeclaration = this.ImplementCustomInterface(classDeclaration);

            // The factory name is the context name plus "Factory", e.g. "ShopContext" gives
            // "ShopContextFactory".
            var factoryClassDeclaration = SyntaxFactory.ClassDeclaration(this.contextName + "Factory");

            var factoryTypeSyntax = SyntaxFactory.ParseTypeName(typeof(DbContextFactory).FullName);

            factoryClassDeclaration = factoryClassDeclaration.AddBaseListTypes(
                SyntaxFactory.SimpleBaseType(factoryTypeSyntax));

            // Adds the override that constructs the context class by name with the factory's
            // TypeMapping, ExpressionRedirector and ContextOptions.
            factoryClassDeclaration = OverrideCreateContextInternal(factoryClassDeclaration);

            // Adds a public parameterless constructor that registers interface-to-class mappings
            // for every type descriptor of this context.
            factoryClassDeclaration = AddConstructorWithMappingInitialization(factoryClassDeclaration, modelDescription);

            factoryClassDeclaration = this.ImplementCustomInterfaceForFactory(factoryClassDeclaration);

            // Roslyn syntax nodes are immutable, so each step above returned a new declaration;
            // only the final ones are placed in the namespace here.
            return SyntaxFactory.CompilationUnit()
                .AddMembers(
                    SyntaxFactory.NamespaceDeclaration(SyntaxFactory.ParseName(assemblyName))
                        .AddMembers(classDeclaration, factoryClassDeclaration)
                        .WithUsings(SyntaxFactory.SingletonList(SyntaxFactory.UsingDirective(SyntaxFactory.ParseName("Microsoft.EntityFrameworkCore")))))
                .SyntaxTree;
        }

        /// <summary>
        /// Must be called with the assembly compiled from CreateSyntaxTree's output before the
        /// generated context builds its model, because OnModelCreating reads conversion expressions
        /// from GlobalDictionary.Values by key and a missing key fails at that moment.
        /// </summary>
        public void Initialize(Assembly assembly, ModelDescription modelDescription)
        {
            ArgumentGuard.ThrowIfNull(assembly, nameof(assembly));
            ArgumentGuard.ThrowIfNull(modelDescription, nameof(modelDescription));

            // When this instance did not generate the tree itself, the expressions field is empty,
            // so it is rebuilt from the model with the same key format as
            // CreateHasConversionStatement. Calling Initialize twice in that state adds duplicate
            // keys and throws.
            if (!this.isInitialized)
            {
                // Every property descriptor of every entity that has a Conversion, across the
                // whole model and not only this context's entities.
                foreach (var propertyDescriptor in modelDescription.EntityDescriptors.SelectMany(x => x.PropertyDescriptors).Where(x => x.Conversion is not null))
                {
                    // Key example: property Price declared on Shop.Product gives
                    // "Converstion:Shop.Product.Price"; suffix "$1" holds ToDatabase and "$2"
                    // holds FromDatabase. The spelling must match character for character the key
                    // emitted into the generated source.
                    var key = "Converstion:" + propertyDescriptor.Property.DeclaringType.FullName + "." + propertyDescriptor.Property.Name;

                    this.expressions.Add(key + "$1", propertyDescriptor.Conversion.ToDatabase);
                    this.expressions.Add(key + "$2", propertyDescriptor.Conversion.FromDatabase);
                }
            }

            // With no conversions, the assembly is not searched at all, so an assembly without a
            // GlobalDictionary type is accepted in that case.
            if (this.expressions.Any())
            {
                // Finds the first type in the assembly named GlobalDictionary and reads its public
                // static Values property, which must be a Dictionary<string, object>. First throws
                // when no such type exists, and the cast throws for any other property type.
                var dictionary = (Dictionary<String, Object>)assembly.GetTypes()
                    .First(x=>x.Name== "GlobalDictionary")
                    .GetProperty("Values", BindingFlags.Static | BindingFlags.Public)
                    .GetValue(null);

                // Indexer assignment overwrites existing entries, so repeated calls with the same
                // keys do not throw here.
                foreach (var kvp in this.expressions)
                {
                    dictionary[kvp.Key] = kvp.Value;
                }
            }
        }

        /// <summary>
        /// For each property that has a BackReference, appends
        /// modelBuilder.Entity&lt;T&gt;().HasMany(p =&gt; p.Prop).WithOne(b =&gt; b.BackRef) to the
        /// block. This configures the collection on this type with its single counterpart on the
        /// other side. AddDeleteBehaviors skips exactly these properties, so such a relation is not
        /// configured a second time from the HasOne side.
        /// </summary>
        private static BlockSyntax AddBackReferences(BlockSyntax methodBody, TypeDescriptor typeDescriptor)
        {
            // Properties without a BackReference are left to AddDeleteBehaviors and
            // AddAlternateForeignKey.
            foreach (var propertyDescriptor in typeDescriptor.PropertyDescriptors.Where(x => x.BackReference != null))
            {
                // The chain is built from the inside out: the innermost call is
                // modelBuilder.Entity<T>(), HasMany wraps it, and WithOne wraps that. The lambda
                // parameters are named p and b and take only the property names.
                var expressionInvocation = SyntaxFactory.InvocationExpression(
                    SyntaxFactory.MemberAccessExpression(
                        SyntaxKind.SimpleMemberAccessExpression,
                        SyntaxFactory.InvocationExpression(
                                SyntaxFactory.MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    SyntaxFactory.InvocationExpression(
                                            SyntaxFactory.MemberAccessExpression(
                                                SyntaxKind.SimpleMemberAccessExpression,
                                                SyntaxFactory.IdentifierName("modelBuilder"),
                                                SyntaxFactory.GenericName(SyntaxFactory.Identifier("Entity"))
                                                    .WithTypeArgumentList(
                                                        SyntaxFactory.TypeArgumentList(SyntaxFactory.SingletonSeparatedList<TypeSyntax>(SyntaxFactory.IdentifierName(typeDescriptor.Name)))))),
                                    SyntaxFactory.IdentifierName("HasMany")))
                                .WithArgumentList(
                                    SyntaxFactory.ArgumentList(
                                        SyntaxFactory.SingletonSeparatedList(
                                            SyntaxFactory.Argument(
                                                SyntaxFactory.SimpleLambdaExpression(
                                                        SyntaxFactory.Parameter(SyntaxFactory.Identifier("p"))
                                                        , SyntaxFactory.MemberAccessExpression(
                                                            SyntaxKind.SimpleMemberAccessExpression,
                                                            SyntaxFactory.IdentifierName("p"),
                                                            SyntaxFactory.IdentifierName(propertyDescriptor.Property.Name))))))),
                            SyntaxFactory.IdentifierName("WithOne")))
                        .WithArgumentList(
                            SyntaxFactory.ArgumentList(
                                SyntaxFactory.SingletonSeparatedList(
                                    SyntaxFactory.Argument(
                                        SyntaxFactory.SimpleLambdaExpression(
                                                SyntaxFactory.Parameter(SyntaxFactory.Identifier("b"))
                                                , SyntaxFactory.MemberAccessExpression(
                                                    SyntaxKind.SimpleMemberAccessExpression,
                                                    SyntaxFactory.IdentifierName("b"),
                                                    SyntaxFactory.IdentifierName(propertyDescriptor.BackReference.Name)))))));

                // ClientNoAction is treated as "no delete rule set", so OnDelete is emitted only
                // for other values. The name of the EF Core behavior it stands for is written as
                // DeleteBehavior.X and resolves through the using added in CreateSyntaxTree.
                if (propertyDescriptor.OnDelete != DeleteBehavior.ClientNoAction)
                {
                    expressionInvocation = SyntaxFactory.InvocationExpression(
                    SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, expressionInvocation, SyntaxFactory.IdentifierName("OnDelete")))
                    .WithArgumentList(SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(
                        SyntaxFactory.Argument(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName(nameof(DeleteBehavior)), SyntaxFactory.IdentifierName(GetEntityFrameworkCoreName(propertyDescriptor.OnDelete)))))));

                }
                // One expression statement per back-referenced property, appended in descriptor
                // order.
                methodBody = methodBody.AddStatements(SyntaxFactory.ExpressionStatement(expressionInvocation));
            }

            return methodBody;
        }

        /// <summary>
        /// The name of the EF Core delete behavior that stands for the model's delete behavior.
        /// </summary>
        private static string GetEntityFrameworkCoreName(DeleteBehavior deleteBehavior)
        {
            // DeleteRelatedObject maps to EF Core's Cascade. Any other value keeps its own member
            // name, so that name must also exist on EF Core's DeleteBehavior for the emitted
            // DeleteBehavior.X to compile.
            return deleteBehavior == DeleteBehavior.DeleteRelatedObject ? nameof(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade) : deleteBehavior.ToString();
        }

        /// <summary>
        /// For properties with a delete rule other than ClientNoAction and no BackReference, emits
        /// modelBuilder.Entity&lt;T&gt;().HasOne(x =&gt;
        /// x.Prop).WithMany().OnDelete(DeleteBehavior.X). WithMany is called without arguments, so
        /// the other side gets no navigation. Properties with ClientNoAction and no BackReference
        /// get no statement here.
        /// </summary>
        private static BlockSyntax AddDeleteBehaviors(BlockSyntax blockSyntax, TypeDescriptor entityTypeDescriptor)
        {
            // Excluding back-referenced properties keeps one relationship statement per
            // navigation, since AddBackReferences already configures those.
            foreach (var propertyDescriptor in entityTypeDescriptor.PropertyDescriptors.Where(x => (x.OnDelete != DeleteBehavior.ClientNoAction) && x.BackReference == null))
            {
                // Written as one nested expression: Entity<T>() → HasOne(x => x.Prop) → WithMany()
                // → OnDelete(...), each call wrapping the previous one.
                var expressionInvocation = SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, 
                    SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.InvocationExpression(
                        SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName("modelBuilder"), SyntaxFactory.GenericName(SyntaxFactory.Identifier("Entity")).WithTypeArgumentList(SyntaxFactory.TypeArgumentList(SyntaxFactory.SingletonSeparatedList<TypeSyntax>(SyntaxFactory.IdentifierName(entityTypeDescriptor.Name))))))
                    , SyntaxFactory.IdentifierName("HasOne")))
                    .WithArgumentList(SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(
                        SyntaxFactory.Argument(SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(SyntaxFactory.Identifier("x"))).WithExpressionBody(
                            SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName("x"), SyntaxFactory.IdentifierName(propertyDescriptor.Property.Name))))))), SyntaxFactory.IdentifierName("WithMany"))), SyntaxFactory.IdentifierName("OnDelete")))
                    .WithArgumentList(SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(
                        SyntaxFactory.Argument(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName(nameof(DeleteBehavior)), SyntaxFactory.IdentifierName(GetEntityFrameworkCoreName(propertyDescriptor.OnDelete)))))));

                blockSyntax = blockSyntax.AddStatements(SyntaxFactory.ExpressionStatement(expressionInvocation));
            }

            return blockSyntax;
        }

        /// <summary>
        /// For each property with an AlternateForeignKey, emits Entity&lt;T&gt;().HasOne(x =&gt;
        /// x.Prop).WithMany(...).HasForeignKey(x =&gt; x.Fk).HasPrincipalKey(x =&gt; x.Pk), so the
        /// relation joins on the given pair of columns rather than on the primary key.
        /// </summary>
        private static BlockSyntax AddAlternateForeignKey(BlockSyntax blockSyntax, TypeDescriptor entityTypeDescriptor, ModelDescription modelDescription)
        {
            foreach (var propertyDescriptor in entityTypeDescriptor.PropertyDescriptors.Where(x => x.AlternateForeignKey is not null))
            {
                // An empty argument list, so WithMany() is emitted without a navigation unless a
                // matching back reference is found below.
                var backReferenceArguments = SyntaxFactory.ArgumentList();

                // The related entity is the first entity descriptor whose DataInterfaces contain
                // the property's type. Only a property typed as an entity's data interface finds
                // one; otherwise the result is null.
                var otherTypeDescriptor = modelDescription.EntityDescriptors.FirstOrDefault(x=>x.DataInterfaces.Contains(propertyDescriptor.Property.PropertyType));

                // Looks on the related entity for a property whose BackReference is this very
                // property; the null-conditional keeps this null when no related entity was found.
                var backReferenceProperty = otherTypeDescriptor?.PropertyDescriptors.FirstOrDefault(x => x.BackReference == propertyDescriptor.Property);

                // With a back reference the emitted call becomes WithMany(x => x.BackRefProp),
                // linking the collection on the principal side to this navigation.
                if (backReferenceProperty is not null)
                {
                    backReferenceArguments = SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(
                            SyntaxFactory.Argument(SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(SyntaxFactory.Identifier("x"))).WithExpressionBody(
                                SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName("x"), SyntaxFactory.IdentifierName(backReferenceProperty.Property.Name))))));
                }

                // The tuple holds the foreign key first and the principal key second. Swapping
                // them would point HasForeignKey at the principal column.
                var (fk, pk) = propertyDescriptor.AlternateForeignKey.Value;

                // Nested from the inside out: Entity<T>(), HasOne, WithMany with the arguments
                // chosen above, HasForeignKey with fk.Name, then HasPrincipalKey with pk.Name.
                // Each lambda uses parameter x.
                var expressionStatement = SyntaxFactory.ExpressionStatement(SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, 
                    SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, 
                    SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, 
                    SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, 
                    SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, 
                    SyntaxFactory.IdentifierName("modelBuilder"), SyntaxFactory.GenericName(SyntaxFactory.Identifier("Entity")).
                    WithTypeArgumentList(SyntaxFactory.TypeArgumentList(SyntaxFactory.SingletonSeparatedList<TypeSyntax>(SyntaxFactory.IdentifierName(entityTypeDescriptor.Name)))))), 
                    SyntaxFactory.IdentifierName("HasOne")))
                    .WithArgumentList(SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(
                    SyntaxFactory.Argument(SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(SyntaxFactory.Identifier("x"))).WithExpressionBody(
                    SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName("x"), SyntaxFactory.IdentifierName(propertyDescriptor.Property.Name)))))))
                    , SyntaxFactory.IdentifierName("WithMany")))
                    .WithArgumentList(
                        backReferenceArguments), SyntaxFactory.IdentifierName("HasForeignKey")))
                    .WithArgumentList(SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(
                    SyntaxFactory.Argument(SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(SyntaxFactory.Identifier("x"))).WithExpressionBody(
                    SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName("x"), SyntaxFactory.IdentifierName(fk.Name))))))), SyntaxFactory.IdentifierName("HasPrincipalKey")))
                    .WithArgumentList(SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(
                    SyntaxFactory.Argument(SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(SyntaxFactory.Identifier("x"))).WithExpressionBody(
                    SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName("x"), SyntaxFactory.IdentifierName(pk.Name))))))));

                blockSyntax = blockSyntax.AddStatements(expressionStatement);
            }

            return blockSyntax;
        }

        /// <summary>
        /// Builds typeExpression.HasOne(x =&gt;
        /// x.Prop).WithMany().OnDelete(DeleteBehavior.Restrict). AddEntitiesAndComplexTypes applies
        /// it to an OwnsOne call for complex-type properties whose type is an entity interface.
        /// </summary>
        private static InvocationExpressionSyntax CreateOneToManyInvocation(ExpressionSyntax typeExpression, PropertyInfo property)
        {
            // CreateLambdaMethod produces the HasOne(x => x.Prop) call on typeExpression, and
            // WithMany() is appended with no navigation argument.
            InvocationExpressionSyntax invocation = SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
                                    CreateLambdaMethod(typeExpression, "HasOne", property.Name), SyntaxFactory.IdentifierName("WithMany")));
            // Restrict is written with the full type name from typeof, so the emitted code does
            // not depend on the using added in CreateSyntaxTree.
            invocation = SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, invocation, SyntaxFactory.IdentifierName("OnDelete")),
                SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(
                        SyntaxFactory.Argument(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.ParseName(typeof(Microsoft.EntityFrameworkCore.DeleteBehavior).FullName), SyntaxFactory.IdentifierName("Restrict"))))));

            return invocation;
        }

        /// <summary>
        /// Produces modelBuilder.memberToInvoke&lt;type&gt;(), e.g. ("Order", "Entity") gives
        /// modelBuilder.Entity&lt;Order&gt;(). The type name is emitted as a bare identifier and
        /// must resolve in the generated namespace.
        /// </summary>
        private static InvocationExpressionSyntax CreateGenericInvocation(string type, string memberToInvoke)
        {
            return SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName("modelBuilder"),
                SyntaxFactory.GenericName(SyntaxFactory.Identifier(memberToInvoke))
                    .WithTypeArgumentList(SyntaxFactory.TypeArgumentList(SyntaxFactory.SingletonSeparatedList<TypeSyntax>(SyntaxFactory.IdentifierName(type))))));
        }

        /// <summary>
        /// Produces expression.methodName(x =&gt; x.propertyName), or
        /// expression.methodName&lt;genericMethodClass&gt;(x =&gt; x.propertyName) when a generic
        /// class name is given. A null or empty genericMethodClass selects the non-generic form.
        /// </summary>
        private static InvocationExpressionSyntax CreateLambdaMethod(ExpressionSyntax expression, string methodName, string propertyName, string? genericMethodClass = null)
        {
            // The cast to SimpleNameSyntax gives both branches of the conditional one common type.
            var methodIdentifier = string.IsNullOrEmpty(genericMethodClass)
                ? (SimpleNameSyntax)SyntaxFactory.IdentifierName(methodName)
                : (SimpleNameSyntax)SyntaxFactory
                    .GenericName(methodName)
                        .WithTypeArgumentList(SyntaxFactory.TypeArgumentList(SyntaxFactory.SingletonSeparatedList<TypeSyntax>(SyntaxFactory.IdentifierName(genericMethodClass))));

            return SyntaxFactory.InvocationExpression(
                    SyntaxFactory.MemberAccessExpression(
                            SyntaxKind.SimpleMemberAccessExpression,
                            expression,
                            methodIdentifier)
                        ).WithArgumentList(
                            SyntaxFactory.ArgumentList(
                                SyntaxFactory.SingletonSeparatedList(
                                    SyntaxFactory.Argument(
                                        SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(SyntaxFactory.Identifier("x")),
                                            SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName("x"), SyntaxFactory.IdentifierName(propertyName)))))));
        }

        /// <summary>
        /// Adds public Name(ITypeMapping typeMapping, ExpressionRedirector expressionRedirector,
        /// DbContextOptions options) : base(typeMapping, expressionRedirector, options) {} to the
        /// context class.
        /// </summary>
        private static ClassDeclarationSyntax AddContextConstructor(ClassDeclarationSyntax classDeclaration)
        {
            // AddParameter is an extension that appends a typed parameter. The separated list
            // interleaves arguments and comma tokens explicitly, as SeparatedList over
            // SyntaxNodeOrToken requires.
            var constructor =
                SyntaxFactory.ConstructorDeclaration((classDeclaration).Identifier)
                    .WithModifiers(SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.PublicKeyword)))
                    .AddParameter("typeMapping", typeof(ITypeMapping))
                    .AddParameter("expressionRedirector", typeof(ExpressionRedirector))
                    .AddParameter("options", typeof(DbContextOptions))
                    .WithInitializer(SyntaxFactory.ConstructorInitializer(SyntaxKind.BaseConstructorInitializer,
                        SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList<ArgumentSyntax>(new SyntaxNodeOrToken[]
                        {
                            SyntaxFactory.Argument(SyntaxFactory.IdentifierName("typeMapping")),
                            SyntaxFactory.Token(SyntaxKind.CommaToken),
                            SyntaxFactory.Argument(SyntaxFactory.IdentifierName("expressionRedirector")),
                            SyntaxFactory.Token(SyntaxKind.CommaToken),
                            SyntaxFactory.Argument(SyntaxFactory.IdentifierName("options"))
                        })))).WithBody(SyntaxFactory.Block());

            classDeclaration = classDeclaration.AddMembers(constructor);
            return classDeclaration;
        }

        /// <summary>
        /// Yields dotted paths from descriptor down to every leaf reached through selector. For
        /// example, if selector gives A the children B and D, B has child C, and C and D have none,
        /// the output is "B.C" then "D". Intermediate names appear only as prefixes, never on their
        /// own.
        /// </summary>
        private static IEnumerable<string> GetIncludePaths(TypeDescriptor descriptor,
            Func<TypeDescriptor, IEnumerable<TypeDescriptor>> selector)
        {
            // The recursion follows selector without tracking visited descriptors, so it ends only
            // when the chain of children does.
            foreach (var component in selector(descriptor))
            {
                // Tracks whether the child produced any deeper path; a child without children is
                // yielded on its own as a leaf.
                var hasSubComponents = false;
                foreach (var path in GetIncludePaths(component, selector))
                {
                    hasSubComponents = true;
                    yield return component.Name + '.' + path;
                }
                if (!hasSubComponents)
                {
                    yield return component.Name;
                }
            }
        }

        /// <summary>
        /// Appends one statement per index of typeDescriptor, each of the form
        /// typeInvocation.HasIndex(...), optionally followed by .HasName("...") and .IsUnique().
        /// typeInvocation is either modelBuilder.Entity&lt;T&gt;() or an OwnsOne(x =&gt; x.Prop)
        /// call for a complex type.
        /// </summary>
        private static BlockSyntax AddIndices(BlockSyntax methodBody, InvocationExpressionSyntax typeInvocation, TypeDescriptor typeDescriptor)
        {
            // With no indices the block is returned unchanged.
            if (!typeDescriptor.Indices.Any())
                return methodBody;

            foreach (var index in typeDescriptor.Indices)
            {
                InvocationExpressionSyntax hasIndexInvocation;

                // One column gives HasIndex(x => x.Col). Any other count uses an anonymous object,
                // so two columns A and B give HasIndex(x => new { x.A, x.B }), with columns in
                // list order.
                if (index.Properties.Count == 1)
                {
                    hasIndexInvocation = SyntaxFactory.InvocationExpression(
                        SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, typeInvocation, SyntaxFactory.IdentifierName("HasIndex"))
                        ).WithArgumentList(
                        SyntaxFactory.ArgumentList(
                            SyntaxFactory.SingletonSeparatedList(
                                SyntaxFactory.Argument(
                                        SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(SyntaxFactory.Identifier("x"))
                                            , SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName(
                                                "x"), SyntaxFactory.IdentifierName(index.Properties[0])))))));
                }
                else
                {
                    // Each entry becomes an implicit anonymous member x.Prop; member order follows
                    // index.Properties and sets the column order of the composite index.
                    var argumentsDeclaration = SyntaxFactory.SeparatedList<AnonymousObjectMemberDeclaratorSyntax>();

                    foreach (var property in index.Properties)
                    {
                        argumentsDeclaration = argumentsDeclaration.Add(
                            SyntaxFactory.AnonymousObjectMemberDeclarator(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName("x"), SyntaxFactory.IdentifierName(property))));
                    }

                    hasIndexInvocation = SyntaxFactory.InvocationExpression(
                        SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, typeInvocation, SyntaxFactory.IdentifierName("HasIndex"))
                        ).WithArgumentList(
                        SyntaxFactory.ArgumentList(
                            SyntaxFactory.SingletonSeparatedList(
                                SyntaxFactory.Argument(SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(SyntaxFactory.Identifier("x")), SyntaxFactory.AnonymousObjectCreationExpression(argumentsDeclaration))))));
                }

                // A null or empty CustomName leaves the name to EF Core; otherwise HasName("...")
                // is chained onto the HasIndex call.
                if(!string.IsNullOrEmpty(index.CustomName))
                {
                    hasIndexInvocation = SyntaxFactory.InvocationExpression(
                        SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, hasIndexInvocation, SyntaxFactory.IdentifierName("HasName"))
                        ).WithArgumentList(
                        SyntaxFactory.ArgumentList(
                            SyntaxFactory.SingletonSeparatedList(
                                SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal(index.CustomName))))));
                }

                // IsUnique() is chained last, after any HasName call.
                if(index.IsUnique)
                {
                    hasIndexInvocation = SyntaxFactory.InvocationExpression(
                        SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, hasIndexInvocation, SyntaxFactory.IdentifierName("IsUnique"))
                        );
                }

                methodBody = methodBody.AddStatements(SyntaxFactory.ExpressionStatement(hasIndexInvocation));
            }

            return methodBody;
        }

        /// <summary>
        /// Builds the builder lambda o =&gt; { ... } passed as the second argument of OwnsOne. Its
        /// body holds, in this order, HasColumnName, HasColumnType, HasDefaultValue and
        /// HasDefaultValueSql statements for the complex type's properties.
        /// overriddenComplexTypeProperties are the entity's descriptors for this complex property
        /// and replace the complex type's own settings for the same PropertyInfo.
        /// </summary>
        private static ArgumentSyntax CreateComplexTypeInitialization(TypeDescriptor complexTypeDescriptor, List<PropertyDescriptor> overriddenComplexTypeProperties)
        {
            BlockSyntax body = SyntaxFactory.Block();

            // Each Set method returns a new block, so the reassignments keep all statements in the
            // fixed order above.
            body = SetColumnNames(complexTypeDescriptor, overriddenComplexTypeProperties, body);

            body = SetColumnTypes(complexTypeDescriptor, overriddenComplexTypeProperties, body);

            body = SetDefaultValue(complexTypeDescriptor, overriddenComplexTypeProperties, body);

            body = SetDefaultValueSql(complexTypeDescriptor, overriddenComplexTypeProperties, body);

            // The lambda parameter o is the owned navigation builder that the Set methods target
            // via IdentifierName("o").
            return SyntaxFactory.Argument(SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(SyntaxFactory.Identifier("o")),body));
        }

        /// <summary>
        /// Collects default values first from the complex type and then from the entity's
        /// overrides, keyed by PropertyInfo. An override replaces the type's value for the same
        /// property: type default 0 and override 5 give one HasDefaultValue(5) statement. Two
        /// descriptors of the complex type for one property make Add throw.
        /// </summary>
        private static BlockSyntax SetDefaultValue(TypeDescriptor complexTypeDescriptor, List<PropertyDescriptor> overriddenComplexTypeProperties, BlockSyntax block)
        {
            var defaultValueProperties = new Dictionary<PropertyInfo, object>();

            foreach (var propertyDescriptor in complexTypeDescriptor.PropertyDescriptors.Where(x => x?.DefaultValue != null))
            {
                defaultValueProperties.Add(propertyDescriptor.Property, propertyDescriptor.DefaultValue);
            }

            // The indexer, unlike Add, overwrites, which is what lets an override win.
            foreach (var overriddenPropertyDescriptor in overriddenComplexTypeProperties.Where(x => x?.DefaultValue != null))
            {
                defaultValueProperties[overriddenPropertyDescriptor.Property] = overriddenPropertyDescriptor.DefaultValue;
            }

            // One o.Property(x => x.Name).HasDefaultValue(value) per remaining key; values go
            // through BuildArgument and must be of a supported type.
            foreach (var kvp in defaultValueProperties)
            {
                var statement = CreateHasDefaultValueStatement(kvp.Key, kvp.Value, SyntaxFactory.IdentifierName("o"));

                block = block.AddStatements(statement);
            }
            return block;
        }

        /// <summary>
        /// Same merge as SetDefaultValue, for raw SQL defaults: type values first, then entity
        /// overrides replacing them by PropertyInfo, one HasDefaultValueSql("...") statement each.
        /// </summary>
        private static BlockSyntax SetDefaultValueSql(TypeDescriptor complexTypeDescriptor, List<PropertyDescriptor> overriddenComplexTypeProperties, BlockSyntax block)
        {
            var defaultValueSqlProperties = new Dictionary<PropertyInfo, string>();

            foreach (var propertyDescriptor in complexTypeDescriptor.PropertyDescriptors.Where(x => x?.DefaultValueSql != null))
            {
                defaultValueSqlProperties.Add(propertyDescriptor.Property, propertyDescriptor.DefaultValueSql);
            }

            foreach (var overriddenPropertyDescriptor in overriddenComplexTypeProperties.Where(x => x?.DefaultValueSql != null))
            {
                defaultValueSqlProperties[overriddenPropertyDescriptor.Property] = overriddenPropertyDescriptor.DefaultValueSql;
            }

            foreach (var kvp in defaultValueSqlProperties)
            {
                var statement = CreateHasDefaultValueSqlStatement(kvp.Key, kvp.Value, SyntaxFactory.IdentifierName("o"));

                block = block.AddStatements(statement);
            }
            return block;
        }

        /// <summary>
        /// Same merge for column names. Entries with null or empty ColumnName are ignored on both
        /// sides, so an empty override keeps the type's name instead of clearing it.
        /// </summary>
        private static BlockSyntax SetColumnNames(TypeDescriptor complexTypeDescriptor, List<PropertyDescriptor> overriddenComplexTypeProperties, BlockSyntax block)
        {
            var columnNameProperties = new Dictionary<PropertyInfo, string>();

            foreach (var propertyDescriptor in complexTypeDescriptor.PropertyDescriptors
                         .Where(x => !string.IsNullOrEmpty(x.ColumnName)))
            {
                columnNameProperties.Add(propertyDescriptor.Property, propertyDescriptor.ColumnName);
            }

            foreach (var overriddenPropertyDescriptor in overriddenComplexTypeProperties.Where(x =>
                     !string.IsNullOrEmpty(x.ColumnName)))
            {
                columnNameProperties[overriddenPropertyDescriptor.Property] = overriddenPropertyDescriptor.ColumnName;
            }

            foreach (var kvp in columnNameProperties)
            {
                var statement = CreateHasColumnNameStatement(kvp.Key, kvp.Value, SyntaxFactory.IdentifierName("o"));

                block = block.AddStatements(statement);
            }
            return block;
        }

        /// <summary>
        /// Same merge for column types: the type's values first, then non-empty entity overrides
        /// for the same PropertyInfo, then one HasColumnType("...") statement per property.
        /// </summary>
        private static BlockSyntax SetColumnTypes(TypeDescriptor complexTypeDescriptor, List<PropertyDescriptor> overriddenComplexTypeProperties, BlockSyntax block)
        {
            var columnTypeProperties = new Dictionary<PropertyInfo, string>();

            foreach (var propertyDescriptor in complexTypeDescriptor.PropertyDescriptors
                         .Where(x => !string.IsNullOrEmpty(x.ColumnType)))
            {
                columnTypeProperties.Add(propertyDescriptor.Property, propertyDescriptor.ColumnType);
            }

            foreach (var overriddenPropertyDescriptor in overriddenComplexTypeProperties.Where(x =>
                     !string.IsNullOrEmpty(x.ColumnType)))
            {
                columnTypeProperties[overriddenPropertyDescriptor.Property] = overriddenPropertyDescriptor.ColumnType;
            }

            foreach (var kvp in columnTypeProperties)
            {
                var statement = CreateHasColumnTypeStatement(kvp.Key, kvp.Value, SyntaxFactory.IdentifierName("o"));

                block = block.AddStatements(statement);
            }
            return block;
        }

        /// <summary>
        /// Thin wrapper so the column-name statement shares the Id-suffix rule and argument
        /// building of CreateSingleArgumentStatement.
        /// </summary>
        private static StatementSyntax CreateHasColumnNameStatement(PropertyInfo property, string columnName, ExpressionSyntax expression)
        {
            return CreateSingleArgumentStatement(property, "HasColumnName", columnName, expression);
        }

        private static StatementSyntax CreateHasDefaultValueStatement(PropertyInfo property, object defaultValue, ExpressionSyntax expression)
        {
            return CreateSingleArgumentStatement(property, "HasDefaultValue", defaultValue, expression);
        }

        private static StatementSyntax CreateHasDefaultValueSqlStatement(PropertyInfo property, string defaultValueSql, ExpressionSyntax expression)
        {
            return CreateSingleArgumentStatement(property, "HasDefaultValueSql", defaultValueSql, expression);
        }

        /// <summary>
        /// Emits expression.Property(x =&gt; x.Name).methodName(arg). For interface-typed
        /// properties the name is suffixed with "Id", so a property Owner of interface type IPerson
        /// targets Property(x =&gt; x.OwnerId).
        /// </summary>
        private static StatementSyntax CreateSingleArgumentStatement(PropertyInfo property, string methodName, object arg, ExpressionSyntax expression)
        {
            string propertyName = property.Name;

            // An interface-typed property is a navigation, and the statement then targets the
            // scalar property whose name is the navigation name plus "Id".
            if (property.PropertyType.IsInterface)
            {
                //Is Complex
                propertyName = propertyName + "Id";
            }

            // arg goes through BuildArgument, so an unsupported type throws NotSupportedException
            // while the source is built rather than when it is compiled.
            var argument = SyntaxFactory.Argument(BuildArgument(arg));
            var invocationSyntax = CreateLambdaMethod(expression, "Property", propertyName);

            var methodInvocation = SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, invocationSyntax, SyntaxFactory.IdentifierName(methodName)),
                argument.AsArgumentList());

            return SyntaxFactory.ExpressionStatement(methodInvocation);
        }

        /// <summary>
        /// Turns a CLR value into a C# expression that evaluates to the same value with the same
        /// runtime type. This matters because HasDefaultValue receives it as object, so a byte
        /// default must stay a byte rather than become an int.
        /// </summary>
        private static ExpressionSyntax BuildArgument(object obj)
        {
            switch (obj)
            {
                // byte and short literals are written with an explicit cast, e.g. (byte)5 and
                // (short)5, because a bare numeric literal would be typed int.
                case byte b:
                    return SyntaxFactory.CastExpression(
                        SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.ByteKeyword)),
                        SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression,
                            SyntaxFactory.Literal(b)));
                case short i:
                    return SyntaxFactory.CastExpression(
                        SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.ShortKeyword)),
                        SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression,
                            SyntaxFactory.Literal(i)));
                case int i:
                    return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression,
                        SyntaxFactory.Literal(i));
                // The long overload of Literal writes an L suffix, keeping the emitted value a
                // long.
                case long i:
                    return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression,
                        SyntaxFactory.Literal(i));
                case string s:
                    return SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression,
                        SyntaxFactory.Literal(s));
                case DateTime dateTime:
                    return ConvertDateTime(dateTime);
                // Booleans become the true or false keyword, through ConvertBool.
                case bool b:
                    return ConvertBool(b);
                case decimal d:
                    return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(d));
                case double d:
                    return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(d));
                // Every enum type lands here and becomes a qualified member access such as
                // MyEnum.Value.
                case Enum eValue:
                    return ConvertEnum(eValue);
                // float, char, Guid, TimeSpan and any other type not matched above end here with a
                // localized NotSupportedException naming the type. A null value never reaches the
                // switch, because every caller checks it first.
                default:
                    throw new NotSupportedException(Localizer.Localize("{0} is not a supported datatype for this method.",
                        obj.GetType().FullName));
            }
        }

        /// <summary>
        /// Emits EnumType.MemberName, with the type name built by the GetNameSyntax extension. The
        /// value must equal a declared member for Enum.GetName to return a name.
        /// </summary>
        private static ExpressionSyntax ConvertEnum(Enum enumValue)
        {
            // GetName looks up the member name of the value in the value's own enum type.
            var enumName = Enum.GetName(enumValue.GetType(), enumValue);

            return SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, enumValue.GetType().GetNameSyntax(), SyntaxFactory.IdentifierName(enumName));
        }

        private static ExpressionSyntax ConvertBool(bool defaultValue)
        {
            if (defaultValue)
            {
                return SyntaxFactory.LiteralExpression(SyntaxKind.TrueLiteralExpression);
            }
            return SyntaxFactory.LiteralExpression(SyntaxKind.FalseLiteralExpression);
        }

        /// <summary>
        /// Emits System.DateTime.FromBinary(n), where n is the value's ToBinary result. This
        /// round-trips both the ticks and the DateTimeKind, which a plain tick count would lose.
        /// </summary>
        private static ExpressionSyntax ConvertDateTime(DateTime defaultValue)
        {
            // ToBinary packs the Kind together with the ticks into a single long, so one literal
            // is enough.
            var binary = defaultValue.ToBinary();
            return SyntaxFactory.InvocationExpression(
                    SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
                        SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
                            SyntaxFactory.IdentifierName("System"), SyntaxFactory.IdentifierName(nameof(DateTime))),
                        SyntaxFactory.IdentifierName(nameof(DateTime.FromBinary))))
                .WithArgumentList(SyntaxFactory.ArgumentList(
                    SyntaxFactory.SingletonSeparatedList(
                        SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression,
                            SyntaxFactory.Literal(binary))))));
        }

        /// <summary>
        /// Emits expression.Property(x =&gt; x.Name).HasColumnType("type"), applying the same "Id"
        /// suffix as CreateSingleArgumentStatement to interface-typed properties, so column types
        /// and column names address the same property.
        /// </summary>
        private static StatementSyntax CreateHasColumnTypeStatement(PropertyInfo property, string columnType, ExpressionSyntax expression)
        {
            string propertyName = property.Name;

            if (property.PropertyType.IsInterface)
            {
                //Is Complex
                propertyName = propertyName + "Id";
            }

            var builderSubclassInvocationSyntax = CreateLambdaMethod(expression, "Property", propertyName);

            return SyntaxFactory.ExpressionStatement(SyntaxFactory.InvocationExpression(
                SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, builderSubclassInvocationSyntax, SyntaxFactory.IdentifierName("HasColumnType")),
                SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal(columnType))).AsArgumentList()));
        }

        /// <summary>
        /// Adds the factory's public parameterless constructor. For each type descriptor of this
        /// context it emits ExpressionRedirector.RegisterTypeMapping&lt;IData, Class&gt;(), then
        /// appends the statements the base class supplies. Only the first data interface of each
        /// descriptor is registered.
        /// </summary>
        private ClassDeclarationSyntax AddConstructorWithMappingInitialization(ClassDeclarationSyntax classDeclaration, ModelDescription modelDescription)
        {
            var constructor =
                SyntaxFactory.ConstructorDeclaration((classDeclaration).Identifier)
                    .WithModifiers(SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.PublicKeyword)));

            BlockSyntax body = SyntaxFactory.Block();

            // OfContext narrows all type descriptors to those of contextInterface, so a model
            // shared by several contexts produces mappings only for this one.
            foreach (var typeDescriptor in modelDescription.TypeDescriptors.OfContext(this.contextInterface))
            {
                // First throws when a descriptor has no data interfaces. The interface is written
                // with its full name so it resolves without extra usings.
                var expression = SyntaxFactory.ParseTypeName(typeDescriptor.DataInterfaces.First().FullName);

                var registerMappingInvocation = SyntaxFactory.ExpressionStatement(
                    SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName("ExpressionRedirector"),
                        SyntaxFactory.GenericName(SyntaxFactory.Identifier("RegisterTypeMapping"))
                        .WithTypeArgumentList(SyntaxFactory.TypeArgumentList(SyntaxFactory.SeparatedList<TypeSyntax>(new SyntaxNodeOrToken[]{
                            expression,
                            SyntaxFactory.Token(SyntaxKind.CommaToken),
                            SyntaxFactory.IdentifierName(typeDescriptor.Name)}
                        ))))));

                body = body.AddStatements(registerMappingInvocation);
            }

            // base.CreateInterfaceClassMappingStatements is defined on DataContextGeneratorBase;
            // its statements go after the RegisterTypeMapping calls.
            body = body.AddStatements(base.CreateInterfaceClassMappingStatements(modelDescription));

            constructor = constructor.WithBody(body);

            return classDeclaration.AddMembers(constructor);
        }

        /// <summary>
        /// Adds protected override DbContext CreateContextInternal() { return new
        /// ContextName(this.TypeMapping, this.ExpressionRedirector, this.ContextOptions); }. The
        /// argument order must stay the same as the parameter order in AddContextConstructor.
        /// </summary>
        private ClassDeclarationSyntax OverrideCreateContextInternal(ClassDeclarationSyntax classDeclarationSyntax)
        {
            var methodDeclaration = SyntaxFactory.MethodDeclaration(SyntaxFactory.ParseTypeName(typeof(DbContext).FullName), SyntaxFactory.Identifier("CreateContextInternal"))
                .WithModifiers(
                    SyntaxFactory.TokenList(
                        SyntaxFactory.Token(SyntaxKind.ProtectedKeyword),
                        SyntaxFactory.Token(SyntaxKind.OverrideKeyword)))
                .WithBody(
                    SyntaxFactory.Block(
                        SyntaxFactory.SingletonList<StatementSyntax>(
                            SyntaxFactory.ReturnStatement(SyntaxFactory.ObjectCreationExpression(SyntaxFactory.IdentifierName(contextName)).WithArgumentList(
                                    SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList<ArgumentSyntax>(new SyntaxNodeOrToken[]{
                                        SyntaxFactory.Argument(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.ThisExpression(), SyntaxFactory.IdentifierName("TypeMapping"))),
                                        SyntaxFactory.Token(SyntaxKind.CommaToken),
                                        SyntaxFactory.Argument(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.ThisExpression(), SyntaxFactory.IdentifierName("ExpressionRedirector"))),
                                        SyntaxFactory.Token(SyntaxKind.CommaToken),
                                        SyntaxFactory.Argument(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.ThisExpression(), SyntaxFactory.IdentifierName("ContextOptions"))),
                                })))))));

            return classDeclarationSyntax.AddMembers(methodDeclaration);
        }
        /// <summary>
        /// Builds protected override void OnModelCreating(ModelBuilder modelBuilder). Entity and
        /// complex-type configuration comes first, then keyless views, and
        /// base.OnModelCreating(modelBuilder) is called last.
        /// </summary>
        private ClassDeclarationSyntax OverrideOnModelCreating(ClassDeclarationSyntax classDeclaration, ModelDescription modelDescription)
        {
            var modelBuilderType = SyntaxFactory.ParseTypeName(typeof(ModelBuilder).FullName);
            var methodDeclaration = SyntaxFactory.MethodDeclaration(SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.VoidKeyword)), SyntaxFactory.Identifier("OnModelCreating"))
                .WithModifiers(
                    SyntaxFactory.TokenList(
                        SyntaxFactory.Token(SyntaxKind.ProtectedKeyword),
                    SyntaxFactory.Token(SyntaxKind.OverrideKeyword)))
                .WithParameterList(SyntaxFactory.ParameterList(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Parameter(SyntaxFactory.Identifier("modelBuilder")).WithType(modelBuilderType))));
            var methodBody = SyntaxFactory.Block();

            // This step also registers conversion expressions in the expressions field through
            // CreateHasConversionStatement.
            methodBody = this.AddEntitiesAndComplexTypes(methodBody, modelDescription);

            // Views are configured after all entities, with HasNoKey and ToView.
            methodBody = this.AddViewTypes(methodBody, modelDescription);

            // The call to the base OnModelCreating is the last statement of the body, after every
            // configuration emitted above.
            methodBody = methodBody.AddStatements(
                SyntaxFactory.ExpressionStatement(SyntaxFactory.InvocationExpression(
                        SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
                        SyntaxFactory.BaseExpression(),
                        SyntaxFactory.IdentifierName("OnModelCreating"))
                        ).WithArgumentList(
                        SyntaxFactory.ArgumentList(
                            SyntaxFactory.SingletonSeparatedList(
                                SyntaxFactory.Argument(
                                    SyntaxFactory.IdentifierName("modelBuilder")))))));

            methodDeclaration = methodDeclaration.WithBody(methodBody);

            classDeclaration = classDeclaration.AddMembers(methodDeclaration);
            return classDeclaration;
        }

        /// <summary>
        /// For each entity of this context, appends modelBuilder.Entity&lt;T&gt;() and an optional
        /// ToTable. Then, for each property of its data interfaces, it appends owned-type
        /// configuration and column settings. Indices, back references, delete behaviors and
        /// alternate foreign keys follow, so all statements of one entity appear together, in that
        /// order.
        /// </summary>
        private BlockSyntax AddEntitiesAndComplexTypes(BlockSyntax blockSyntax, ModelDescription modelDescription)
        {
            foreach (var entityType in modelDescription.EntityDescriptors.OfContext(this.contextInterface))
            {
                //Entities initialization
                var expression = CreateGenericInvocation(entityType.Name, "Entity");

                // The bare Entity<T>() statement registers the entity even when nothing else is
                // configured for it. The same expression is reused as the receiver of every later
                // statement for this entity.
                blockSyntax = blockSyntax.AddStatements(SyntaxFactory.ExpressionStatement(expression));

                // ToTable is emitted only when the database name differs from the class name; when
                // they are equal, EF Core's naming applies.
                if (entityType.DatabaseName != entityType.Name)
                {
                    var tableInvocation = SyntaxFactory.InvocationExpression(
                        SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, expression, SyntaxFactory.IdentifierName(nameof(RelationalEntityTypeBuilderExtensions.ToTable))))
                        .WithArgumentList(SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal(entityType.DatabaseName))).AsArgumentList());

                    blockSyntax = blockSyntax.AddStatements(SyntaxFactory.ExpressionStatement(tableInvocation));
                }

                //Complex types intialization
                foreach (var complexTypePropertyInfo in entityType.DataInterfaces.SelectMany(x => x.GetProperties()))
                {
                    // A complex type is matched by naming convention: its name with an "I" prefix
                    // must equal the property's type name, so a complex type Address matches a
                    // property of type IAddress. Only the first match is used.
                    var complexTypeDescriptor = modelDescription.ComplexTypeDescriptors.FirstOrDefault(x => "I" + x.Name == complexTypePropertyInfo.PropertyType.Name);

                    if (complexTypeDescriptor is not null)
                    {
                        // The entity's own descriptors whose path starts at this property act as
                        // per-entity overrides of the complex type's column settings. PropertyPath
                        // must have at least one element.
                        var complexTypesSpecificColumns = entityType.PropertyDescriptors.Where(x => x.PropertyPath[0] == complexTypePropertyInfo).ToList();

                        var initializationExpression = CreateComplexTypeInitialization(complexTypeDescriptor, complexTypesSpecificColumns);

                        // OwnsOne(x => x.Prop) without the builder lambda; it serves as the
                        // receiver for complex-type indices and relationships, while the copy
                        // below gets the builder.
                        var invocationInitialization = CreateLambdaMethod(expression, "OwnsOne", complexTypePropertyInfo.Name);

                        // AddArgumentListArguments returns a new node, so invocationInitialization
                        // stays the one-argument form used by AddIndices and
                        // CreateOneToManyInvocation.
                        var ownsInvocationWithArgument = invocationInitialization.AddArgumentListArguments(initializationExpression);

                        //Add indices
                        blockSyntax = AddIndices(blockSyntax, invocationInitialization, complexTypeDescriptor);

                        // The full OwnsOne(x => x.Prop, o => { ... }) statement is emitted after
                        // the complex type's index statements.
                        blockSyntax = blockSyntax.AddStatements(SyntaxFactory.ExpressionStatement(ownsInvocationWithArgument));

                        // A property of the complex type whose type is an entity interface (again
                        // by the "I" + name rule) becomes
                        // HasOne(...).WithMany().OnDelete(Restrict) on the owned type.
                        foreach (var complexTypeProperty in complexTypeDescriptor.DataInterfaces.SelectMany(x => x.GetProperties()))
                        {
                            if (modelDescription.EntityDescriptors.Any(x => "I" + x.Name == complexTypeProperty.PropertyType.Name))
                            {
                                blockSyntax = blockSyntax.AddStatements(SyntaxFactory.ExpressionStatement(CreateOneToManyInvocation(invocationInitialization, complexTypeProperty)));
                            }
                        }
                    }

                    //Make column with some name
                    var propertyDescriptor = entityType.PropertyDescriptors.FirstOrDefault(x => x.Property == complexTypePropertyInfo);

                    // This and the following checks apply to every data-interface property,
                    // whether or not it matched a complex type. The null-conditional operators
                    // leave properties without a descriptor unconfigured.
                    if (!string.IsNullOrEmpty(propertyDescriptor?.ColumnName))
                    {
                        var statement = CreateHasColumnNameStatement(complexTypePropertyInfo, propertyDescriptor.ColumnName, expression);

                        blockSyntax = blockSyntax.AddStatements(statement);
                    }

                    if (!string.IsNullOrEmpty(propertyDescriptor?.ColumnType))
                    {
                        var statement = CreateHasColumnTypeStatement(complexTypePropertyInfo, propertyDescriptor.ColumnType, expression);

                        blockSyntax = blockSyntax.AddStatements(statement);
                    }

                    if (propertyDescriptor?.DefaultValue != null)
                    {
                        var statement = CreateHasDefaultValueStatement(complexTypePropertyInfo, propertyDescriptor.DefaultValue, expression);

                        blockSyntax = blockSyntax.AddStatements(statement);
                    }

                    if (propertyDescriptor?.DefaultValueSql != null)
                    {
                        var statement = CreateHasDefaultValueSqlStatement(complexTypePropertyInfo, propertyDescriptor.DefaultValueSql, expression);

                        blockSyntax = blockSyntax.AddStatements(statement);
                    }

                    // An explicit Conversion in the descriptor is used first; only without one is
                    // a BasedOnAttribute on the property's type consulted.
                    if (propertyDescriptor?.Conversion != null)
                    {
                        var statement = CreateHasConversionStatement(complexTypePropertyInfo, propertyDescriptor.Conversion, expression);

                        blockSyntax = blockSyntax.AddStatements(statement);
                    }
                    else
                    {
                        // A type marked with BasedOnAttribute is stored as its BaseType: the
                        // emitted conversion casts to BaseType on the way in and back to the
                        // property type on the way out.
                        var attribute = complexTypePropertyInfo.PropertyType?.GetCustomAttribute<BasedOnAttribute>();

                        if (attribute is not null)
                        {
                            var statement = CreateHasConversionStatement(complexTypePropertyInfo, attribute.BaseType, expression);
                            
                            blockSyntax = blockSyntax.AddStatements(statement);
                        }
                    }
                }

                //Add indices
                blockSyntax = AddIndices(blockSyntax, expression, entityType);

                //Addd back references
                blockSyntax = AddBackReferences(blockSyntax, entityType);

                // Delete behaviors run after back references and cover only the properties that
                // AddBackReferences skipped.
                blockSyntax = AddDeleteBehaviors(blockSyntax, entityType);

                // Alternate foreign keys are configured last; they need the whole model to find
                // the related entity and its back reference.
                blockSyntax = AddAlternateForeignKey(blockSyntax, entityType, modelDescription);
            }
            return blockSyntax;
        }

        /// <summary>
        /// Emits Property(x =&gt; x.Name).HasConversion&lt;DbType&gt;(toDb, fromDb), where both
        /// arguments are read at run time from GlobalDictionary.Values and cast to the matching
        /// Expression&lt;Func&lt;,&gt;&gt; type. Unlike the column statements, the property name
        /// gets no "Id" suffix. Converting the same property twice makes the Add in
        /// CreateExpressionArgument throw.
        /// </summary>
        private StatementSyntax CreateHasConversionStatement(PropertyInfo property,
            ConversionDescription conversion, InvocationExpressionSyntax entityInvocationStatement)
        {
            string propertyName = property.Name;

            // The key format must stay the same as in Initialize, which rebuilds these entries
            // under the same keys when generation happened elsewhere.
            var key = "Converstion:" + property.DeclaringType.FullName + "."+ property.Name;
            var toDatabaseArgument = this.CreateExpressionArgument(conversion.ToDatabase, key + "$1", conversion.PropertyType, conversion.DatabaseType);
            var fromDatabaseArgument = this.CreateExpressionArgument(conversion.FromDatabase, key + "$2", conversion.DatabaseType, conversion.PropertyType);

            // GetParseableName gives a type name that ParseTypeName accepts; it becomes the single
            // type argument of HasConversion.
            var typeName = conversion.DatabaseType.GetParseableName();

            var argListSyntax = SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList<ArgumentSyntax>(new[] { toDatabaseArgument, fromDatabaseArgument }));

            // Built on the entity's Entity<T>() invocation, so the statement reads
            // modelBuilder.Entity<T>().Property(x => x.Name).HasConversion<...>(...).
            var invocationSyntax = CreateLambdaMethod(entityInvocationStatement, "Property", propertyName);

            var method = SyntaxFactory.InvocationExpression(
                SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, invocationSyntax,
                    SyntaxFactory.GenericName(SyntaxFactory.Identifier("HasConversion"),
                        SyntaxFactory.TypeArgumentList(SyntaxFactory.SingletonSeparatedList<TypeSyntax>(SyntaxFactory.ParseTypeName(typeName)))))).WithArgumentList(argListSyntax);
                    
            return SyntaxFactory.ExpressionStatement(method);
        }

        /// <summary>
        /// Emits Property(x =&gt; x.Name).HasConversion(x =&gt; (BaseType)x, x =&gt;
        /// (PropertyType)x). The conversion is plain casts written directly in the source, so
        /// nothing is stored in the expressions field for it.
        /// </summary>
        private StatementSyntax CreateHasConversionStatement(PropertyInfo property, Type baseType,
            InvocationExpressionSyntax entityInvocationStatement)
        {
            var propertyName = property.Name;

            var invocationSyntax = CreateLambdaMethod(entityInvocationStatement, "Property", propertyName);

            // The first lambda converts to the stored base type and the second back to the
            // property type; HasConversion takes them in that order.
            var method = SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, invocationSyntax, SyntaxFactory.IdentifierName("HasConversion"))).WithArgumentList(
                        SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList<ArgumentSyntax>(new SyntaxNodeOrToken[]
                        {
                            SyntaxFactory.Argument(SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(SyntaxFactory.Identifier("x")))
                                .WithExpressionBody(SyntaxFactory.CastExpression(baseType.GetNameSyntax(), SyntaxFactory.IdentifierName("x")))),
                            SyntaxFactory.Token(SyntaxKind.CommaToken),
                            SyntaxFactory.Argument(SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(SyntaxFactory.Identifier("x")))
                                .WithExpressionBody(SyntaxFactory.CastExpression(property.PropertyType.GetNameSyntax(), SyntaxFactory.IdentifierName("x")))),
                        })));

            return SyntaxFactory.ExpressionStatement(method);
        }

        /// <summary>
        /// Stores expression under key and returns the argument (Expression&lt;Func&lt;inputType,
        /// resultType&gt;&gt;)GlobalDictionary.Values["key"]. The lambda itself never appears in
        /// the source and is resolved from the dictionary when the generated OnModelCreating runs.
        /// </summary>
        private ArgumentSyntax CreateExpressionArgument(Expression expression, string key, Type inputType, Type resultType)
        {
            // Add throws for a key already present, e.g. when CreateSyntaxTree runs twice on one
            // instance.
            this.expressions.Add(key, expression);

            // For inputType decimal and resultType string this builds the closed type
            // Expression<Func<decimal, string>> and renders it as a parseable name for the cast.
            var expressionType = typeof(Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(inputType, resultType)).GetParseableName();

            // GlobalDictionary is named as a bare identifier, so a type of that name must be
            // reachable from the generated namespace when the tree is compiled.
            return SyntaxFactory.Argument(SyntaxFactory.CastExpression(
                SyntaxFactory.ParseName(expressionType),
                SyntaxFactory.ElementAccessExpression(
                    SyntaxFactory.MemberAccessExpression(
                        SyntaxKind.SimpleMemberAccessExpression,
                        SyntaxFactory.IdentifierName("GlobalDictionary"),
                        SyntaxFactory.IdentifierName("Values"))
                )
                    .WithArgumentList(
                        SyntaxFactory.BracketedArgumentList(SyntaxFactory.SingletonSeparatedList(
                            SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal(key)))))
                    )));
        }

        /// <summary>
        /// For each view of this context emits modelBuilder.Entity&lt;V&gt;().HasNoKey(), then the
        /// same chain followed by .ToView("name"). Unlike ToTable for entities, ToView is emitted
        /// even when the database name equals the class name.
        /// </summary>
        private BlockSyntax AddViewTypes(BlockSyntax blockSyntax, ModelDescription modelDescription)
        {
            foreach (var viewDescriptor in modelDescription.ViewDescriptors.OfContext(contextInterface))
            {
                var expression = CreateGenericInvocation(viewDescriptor.Name, "Entity");

                // HasNoKey marks the view type as keyless.
                expression = SyntaxFactory.InvocationExpression(
                    SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, expression, SyntaxFactory.IdentifierName("HasNoKey")));

                blockSyntax = blockSyntax.AddStatements(SyntaxFactory.ExpressionStatement(expression));

                // Built on the expression that already ends in HasNoKey, so the second statement
                // repeats that call before ToView.
                var toViewInvocation = SyntaxFactory.InvocationExpression(
                        SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, expression, SyntaxFactory.IdentifierName("ToView")))
                    .WithArgumentList(SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal(viewDescriptor.DatabaseName))).AsArgumentList());

                blockSyntax = blockSyntax.AddStatements(SyntaxFactory.ExpressionStatement(toViewInvocation));
            }

            return blockSyntax;
        }

        #endregion Methods
    }
}
