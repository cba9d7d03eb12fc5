/*
 * Turns a model description into C# entity classes with Roslyn, compiles them into one assembly,
 * keeps that assembly in a cache folder and loads it into the default load context.
 * CreateSyntaxTree builds one class per type descriptor, with members that depend on each
 * interface property's kind: plain values, entity references, complex types or collections. The
 * aspects then rewrite each of those trees, and the code providers add trees of their own.
 * GenerateAssembly compiles all trees. GenerateAndLoadAssembly writes the result under a name
 * hashed from the model and the assemblies involved, while LoadCachedAssembly reuses such a file
 * from an earlier run. After either load, InitializeRuntime hands the loaded assembly to every
 * aspect and code provider that implements IRuntimeInitialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Security.Cryptography;
using System.Text;
using Evvovio.CodeGeneration.CSharpSyntax;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Evvovio.Data.TypeMapping;
using Evvovio.Metadata.Attributes;
using Evvovio.Validation;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Emit;
using Serilog;
using Serilog.Events;

namespace Evvovio.CodeGeneration;

/// <summary>
/// Generates code for one model under one assembly name. Aspects, CodeProviders, ReferencePaths and
/// CacheDirectory are read again at every generation, load or cache-path computation, so they must
/// be filled before the first call. Changing the aspects, the code providers or the cache folder
/// between calls can point to a different cache file.
/// </summary>
public class EntityGenerator
{
    private static readonly ILocalizationService Localizer = Evvovio.CodeGeneration.Localizer.Instance;
    /// <summary>
    /// Used for the warning when caching fails, and at verbose level to dump every generated tree.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

    /// <summary>
    /// The model that every generation step reads. Type names, interfaces and property descriptors
    /// all come from it.
    /// </summary>
    private readonly ModelDescription modelDescription;

    /// <summary>
    /// Each aspect receives each entity tree as returned by the aspect before it, so list order
    /// matters. The assemblies of the aspect types and their References are part of both the cache
    /// key and the compilation references.
    /// </summary>
    public IList<IAspect> Aspects { get; } = new List<IAspect>();
    /// <summary>
    /// Each provider adds exactly one extra tree per generation. Its type's assembly and References
    /// also feed the cache key and the compilation references.
    /// </summary>
    public IList<ICodeProvider> CodeProviders { get; } = new List<ICodeProvider>();

    /// <summary>
    /// The assembly name serves as the compilation name, as the namespace of every generated entity
    /// class, and as the prefix of the cache file name.
    /// </summary>
    public EntityGenerator(string assemblyName, ModelDescription model)
    {
        AssemblyName = assemblyName;
        modelDescription = model;
    }

    public string AssemblyName { get; }

    /// <summary>The folder that keeps the compiled assembly for the next start.</summary>
    public string CacheDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "Evvovio.CodeGeneration");

    /// <summary>
    /// Extra reference files for the compilation. GetCachePath does not read them.
    /// </summary>
    public ISet<string> ReferencePaths { get; } = new HashSet<string>();

    public ModelDescription ModelDescription
    {
        get { return modelDescription; }
    }

    /// <summary>
    ///     Generates the syntax trees that make up the entity classes and extension classes.
    /// </summary>
    /// <returns>The syntax trees.</returns>
    public IList<SyntaxTree> CreateSyntaxTrees()
    {
        // The resulting list holds one tree per type descriptor in model order, followed by one
        // tree per code provider in list order.
        var syntaxTrees = new List<SyntaxTree>();
        foreach (TypeDescriptor typeDescriptor in modelDescription.TypeDescriptors)
        {
            SyntaxTree syntaxTree = CreateSyntaxTree(typeDescriptor);
            // Aspects only see the per-type entity trees; trees from code providers are added
            // afterwards and are not passed through them.
            foreach (IAspect aspect in Aspects)
            {
                syntaxTree = aspect.ApplyAspect(syntaxTree, modelDescription);
            }

            syntaxTrees.Add(syntaxTree);
        }

        foreach (ICodeProvider codeProvider in CodeProviders)
        {
            // Providers get the assembly name and the whole model, not the entity trees built
            // above.
            syntaxTrees.Add(codeProvider.CreateSyntaxTree(AssemblyName, modelDescription));
        }

        // The guard keeps whitespace normalization and string building off the normal path.
        // Normalization adds the spacing and line breaks that factory-built nodes lack, so the
        // logged code can be read.
        if (Log.IsEnabled(LogEventLevel.Verbose))
        {
            Log.Verbose("Generated code");
            foreach (SyntaxTree syntaxTree in syntaxTrees)
            {
                string code = syntaxTree.GetCompilationUnitRoot().NormalizeWhitespace().ToFullString();
                Log.Verbose(code);
            }
        }

        return syntaxTrees;
    }

    /// <summary>
    /// Code providers are initialized before aspects, each in list order. Members that do not
    /// implement IRuntimeInitialization are passed over. Every load path in this class calls this
    /// method.
    /// </summary>
    public void InitializeRuntime(Assembly assembly)
    {
        CodeProviders.OfType<IRuntimeInitialization>().ForEach(x => x.Initialize(assembly, modelDescription));
        Aspects.OfType<IRuntimeInitialization>().ForEach(x => x.Initialize(assembly, modelDescription));
    }

    /// <summary>
    /// Emits into the caller's stream and leaves the stream position wherever Emit stops. A caller
    /// that reads the bytes back through the stream must rewind it first, as the fallback in
    /// GenerateAndLoadAssembly does.
    /// </summary>
    public void GenerateAssembly(Stream stream)
    {
        IList<SyntaxTree> syntaxTrees = CreateSyntaxTrees();
        List<MetadataReference> metadataReferences = GetMetadataReferences();
        // Nullable reference types stay disabled, so the '?' suffixes that the property builders
        // add on reference types are annotations only and create no nullability checks.
        CSharpCompilation compilation =
            CSharpCompilation.Create(AssemblyName, syntaxTrees, metadataReferences,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                    optimizationLevel: OptimizationLevel.Release,
                    nullableContextOptions: NullableContextOptions.Disable));
        EmitResult result = compilation.Emit(stream);
        if (!result.Success)
        {
            // Only error-severity diagnostics go into the message, one per line; warnings never
            // make generation fail.
            string message = string.Join("\r\n",
                result.Diagnostics.Where(x => x.Severity == DiagnosticSeverity.Error)
                    .Select(x => x.GetMessage(CultureInfo.InvariantCulture)));
            // Only the leading sentence is localized. The diagnostic texts use the invariant
            // culture so they read the same on every machine.
            throw new InvalidOperationException(Localizer.Localize($"Compilation of generated code failed:\r\n") +
                                                message);
        }
    }

    /// <summary>
    ///     Loads the assembly compiled for the same model and generator assemblies at an earlier start.
    /// </summary>
    /// <returns>The initialized assembly.</returns>
    /// <exception cref="FileNotFoundException">There is no cached assembly for this model.</exception>
    public Assembly LoadCachedAssembly()
    {
        // The path is recomputed from the current model, aspects and providers. It only matches a
        // file written by GenerateAndLoadAssembly when all of them hash to the same key.
        string path = GetCachePath();
        if (!File.Exists(path))
        {
            // The exception carries the path that was looked for, which lets a caller distinguish
            // a cache miss from a load failure.
            throw new FileNotFoundException(Localizer.Localize("No cached assembly found."), path);
        }

        return LoadAndInitialize(path);
    }

    /// <summary>
    ///     Generates and compiles the assembly, keeps it in the cache and loads it.
    /// </summary>
    /// <returns>The initialized assembly.</returns>
    public Assembly GenerateAndLoadAssembly()
    {
        // Compiling into memory first means that a failed compilation throws before anything is
        // written to the cache folder.
        using var stream = new MemoryStream();
        GenerateAssembly(stream);
        string path = GetCachePath();
        try
        {
            // CreateDirectory succeeds without change when the folder already exists.
            // WriteAllBytes then replaces any file of the same name.
            Directory.CreateDirectory(CacheDirectory);
            File.WriteAllBytes(path, stream.ToArray());
        }
        catch (Exception e) when (e.IsFileSystemException())
        {
            // Only the errors that IsFileSystemException accepts end up here; any other exception
            // propagates. The assembly is then loaded from the bytes in memory, so it has no file
            // location, and the next start finds no cached file.
            Log.Warning(e, "Could not cache the generated assembly in {Path}", path);
            // Emit left the stream at its end, so LoadFromStream would see no bytes without this
            // rewind.
            stream.Position = 0;
            Assembly assembly = AssemblyLoadContext.Default.LoadFromStream(stream);
            InitializeRuntime(assembly);
            return assembly;
        }

        // Loading the written file rather than the stream gives the assembly the same on-disk
        // location that a later LoadCachedAssembly would use.
        return LoadAndInitialize(path);
    }

    /// <summary>
    /// Shared by both file-based paths so that every loaded file is also initialized. The default
    /// load context cannot be unloaded, so the assembly stays loaded for the rest of the process.
    /// </summary>
    private Assembly LoadAndInitialize(string path)
    {
        Assembly assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
        InitializeRuntime(assembly);
        return assembly;
    }

    /// <summary>
    ///     The cached file is named after what the generated code is made from: the assemblies of the model, the
    ///     aspects, the code providers and this generator, and the described types and properties. Another build of
    ///     any of them or another model configuration gives another file.
    /// </summary>
    private string GetCachePath()
    {
        // Sources of the key are: the assemblies declaring the model's interfaces, the assemblies
        // of the aspect and provider types, their References (for providers, only the entries that
        // are Assembly objects), and this generator's own assembly.
        IEnumerable<Assembly> sources = modelDescription.AllInterfaces.Select(x => x.Assembly)
            .Concat(Aspects.Select(x => x.GetType().Assembly)).Concat(Aspects.SelectMany(x => x.References))
            .Concat(CodeProviders.Select(x => x.GetType().Assembly)).Concat(CodeProviders.SelectMany(x => x.References).OfType<Assembly>())
            .Append(typeof(EntityGenerator).Assembly);
        // Each type descriptor becomes one '|'-joined string of its name, kind, database name,
        // context type, base type name, interfaces, indices and properties. Its property strings
        // are sorted, so a reordering of properties alone does not change the key. Type
        // descriptors keep model order, so a reordering of types does change it.
        IEnumerable<string> model = modelDescription.TypeDescriptors.Select(x => string.Join("|", x.Name, x.Kind, x.DatabaseName, x.ContextType, x.BaseType?.Name,
            string.Join(",", x.DataInterfaces), string.Join(",", x.Indices.Select(i => $"{i.CustomName}:{i.IsUnique}:{string.Join("+", i.Properties)}")),
            string.Join(",", x.PropertyDescriptors.Select(p => string.Join(":", string.Join(".", p.PropertyPath.Select(i => i.DeclaringType + "." + i.Name)), p.ColumnName,
                p.ColumnType, p.BackReference?.Name, p.DefaultValue, p.DefaultValueSql, p.OnDelete, p.AlternateForeignKey, p.Conversion?.ToDatabase, p.Conversion?.FromDatabase)).Order())));
        // Duplicate assemblies are removed, and each one is written as its full name plus the
        // module version id. Different compiled content gives a different id, so a rebuilt
        // assembly changes the key. The assembly strings are sorted and come before the model
        // strings, all joined with ';'.
        string key = string.Join(";", sources.Distinct().Select(x => x.FullName + "/" + x.ManifestModule.ModuleVersionId).Order().Concat(model));
        // The assembly name is hashed with the key, so two generators sharing one folder with
        // equal models still differ by name. Only the first 16 uppercase hex characters (64 bits)
        // of the SHA-256 digest are kept; with AssemblyName "Model" the file becomes "Model.<16
        // hex chars>.dll".
        string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(AssemblyName + ";" + key)))[..16];
        return Path.Combine(CacheDirectory, $"{AssemblyName}.{hash}.dll");
    }

    /// <summary>
    /// Resolves the element type of a single-argument generic collection to its namespace-qualified
    /// name, for example the full name of ISale for IList&lt;ISale&gt;. Types with zero or two type
    /// arguments, such as a dictionary, throw.
    /// </summary>
    private static string GetCollectionInterfaceName(Type collectionType)
    {
        Type[]? args = collectionType.GetGenericArguments();
        if (args.Length != 1)
        {
            throw new InvalidOperationException(Localizer
                .Localize("Collection must have exactly one generic argument."));
        }

        // Return full name, for cases of conflicting names on type and namespace.
        return args[0].FullName;
    }

    /// <summary>
    /// Adds a private field named after the ToCamelCase form of the property name, plus a public
    /// property whose getter and setter go through this.field. If a field of that name already
    /// exists, the class is returned unchanged, so a property declared by two interfaces, or an Id
    /// reached twice, yields only one pair.
    /// </summary>
    private static ClassDeclarationSyntax AddProperty(ClassDeclarationSyntax classDeclaration, string propertyName,
        string propertyType, bool setIfNull = false)
    {
        string fieldName = propertyName.ToCamelCase();
        bool fieldExists = classDeclaration.Members.OfType<FieldDeclarationSyntax>()
            .Any(x => x.Declaration.Variables.Any(y => y.Identifier.Text == fieldName));
        if (fieldExists)
        {
            return classDeclaration;
        }

        // Create a field for storing the value.
        TypeSyntax propertyTypeName = SyntaxFactory
            .ParseTypeName(propertyType);
        classDeclaration = classDeclaration.AddMembers(
            SyntaxFactory.FieldDeclaration(
                    SyntaxFactory.VariableDeclaration(propertyTypeName)
                        .WithVariables(
                            SyntaxFactory.SingletonSeparatedList(
                                SyntaxFactory.VariableDeclarator(
                                    SyntaxFactory.Identifier(fieldName)))))
                .WithModifiers(
                    SyntaxFactory.TokenList(
                        SyntaxFactory.Token(SyntaxKind.PrivateKeyword))));

        // Create a property for access.
        MemberAccessExpressionSyntax fieldAccess = SyntaxFactory.MemberAccessExpression(
            SyntaxKind.SimpleMemberAccessExpression,
            SyntaxFactory.ThisExpression(),
            SyntaxFactory.IdentifierName(fieldName));
        // With setIfNull the getter creates the value on first read; otherwise it returns the
        // field as is.
        BlockSyntax getBlock = CreateGetBlock(propertyTypeName, fieldAccess, setIfNull);

        PropertyDeclarationSyntax propertyDeclaration = SyntaxFactory.PropertyDeclaration(propertyTypeName,
                SyntaxFactory.Identifier(propertyName))
            .WithModifiers(
                SyntaxFactory.TokenList(
                    SyntaxFactory.Token(SyntaxKind.PublicKeyword)))
            .WithAccessorList(
                SyntaxFactory.AccessorList(
                    SyntaxFactory.List(
                        new[]
                        {
                            SyntaxFactory
                                .AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)
                                .WithBody(getBlock),
                            SyntaxFactory
                                .AccessorDeclaration(SyntaxKind.SetAccessorDeclaration)
                                .WithBody(
                                    SyntaxFactory.Block(
                                        SyntaxFactory.SingletonList<StatementSyntax>(
                                            SyntaxFactory.ExpressionStatement(
                                                SyntaxFactory.AssignmentExpression(
                                                    SyntaxKind.SimpleAssignmentExpression,
                                                    fieldAccess,
                                                    SyntaxFactory.IdentifierName("value"))))))
                        })));
        classDeclaration = classDeclaration.AddMembers(propertyDeclaration);

        return classDeclaration;
    }

    /// <summary>
    /// Without setIfNull the getter body is "return this.field;". With it, the body is "return
    /// this.field ?? (this.field = new T());", so a read never returns null. This only compiles if
    /// T is a reference type with an accessible parameterless constructor.
    /// </summary>
    private static BlockSyntax CreateGetBlock(TypeSyntax propertyTypeName, MemberAccessExpressionSyntax fieldAccess,
        bool setIfNull)
    {
        if (!setIfNull)
        {
            return SyntaxFactory.Block(
                SyntaxFactory.SingletonList<StatementSyntax>(
                    SyntaxFactory.ReturnStatement(
                        fieldAccess)));
        }

        return SyntaxFactory.Block(
            SyntaxFactory.SingletonList<StatementSyntax>(
                SyntaxFactory.ReturnStatement(
                    SyntaxFactory.BinaryExpression(
                        SyntaxKind.CoalesceExpression,
                        fieldAccess,
                        SyntaxFactory.ParenthesizedExpression(
                            SyntaxFactory.AssignmentExpression(
                                SyntaxKind.SimpleAssignmentExpression,
                                fieldAccess,
                                SyntaxFactory.ObjectCreationExpression(propertyTypeName)
                                    .WithArgumentList(SyntaxFactory.ArgumentList()))))))
        );
    }

    private static ClassDeclarationSyntax AddForwardProperty(ClassDeclarationSyntax classDeclaration,
        PropertyInfo property, string memberPath)
    {
        string propertyName = property.Name;
        string interfaceQualifiedName = property.DeclaringType!.FullName;
        TypeSyntax propertyTypeName = property.PropertyType.GetTypeSyntax();
        NameSyntax interfaceName = SyntaxFactory.ParseName(interfaceQualifiedName!);
        string[] memberPathParts = memberPath.Split('.');
        ExpressionSyntax forwardedExpression = SyntaxFactory.MemberAccessExpression(
            SyntaxKind.SimpleMemberAccessExpression,
            SyntaxFactory.ThisExpression(),
            SyntaxFactory.IdentifierName(memberPathParts[0])
        );
        forwardedExpression = SyntaxFactory.ParenthesizedExpression(
            SyntaxFactory.CastExpression(
                SyntaxFactory.ParseTypeName(interfaceQualifiedName!),
                forwardedExpression));
        foreach (string memberName in memberPathParts.Skip(1))
        {
            forwardedExpression = SyntaxFactory.MemberAccessExpression(
                SyntaxKind.SimpleMemberAccessExpression,
                forwardedExpression,
                SyntaxFactory.IdentifierName(memberName)
            );
        }

        PropertyDeclarationSyntax propertyDeclaration = SyntaxFactory
            .PropertyDeclaration(propertyTypeName, SyntaxFactory.Identifier(propertyName))
            .WithExplicitInterfaceSpecifier(
                SyntaxFactory.ExplicitInterfaceSpecifier(interfaceName));
        if (property.CanRead)
        {
            propertyDeclaration = propertyDeclaration.AddAccessorListAccessors(
                SyntaxFactory
                    .AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)
                    .WithBody(
                        SyntaxFactory.Block(
                            SyntaxFactory.SingletonList<StatementSyntax>(
                                SyntaxFactory.ReturnStatement(forwardedExpression)))));
        }

        if (property.CanWrite)
        {
            propertyDeclaration = propertyDeclaration.AddAccessorListAccessors(
                SyntaxFactory
                    .AccessorDeclaration(SyntaxKind.SetAccessorDeclaration)
                    .WithBody(
                        SyntaxFactory.Block(
                            SyntaxFactory.SingletonList<StatementSyntax>(
                                SyntaxFactory.ExpressionStatement(
                                    SyntaxFactory.AssignmentExpression(
                                        SyntaxKind.SimpleAssignmentExpression,
                                        forwardedExpression,
                                        SyntaxFactory.IdentifierName("value")))))));
        }

        classDeclaration = classDeclaration.AddMembers(propertyDeclaration);

        return classDeclaration;
    }

    /// <summary>
    /// Appends "this.mapped_X = null;" to the setter of the public collection property. Assigning a
    /// new collection therefore discards the adapter that wraps the old one, and the next read
    /// through the interface wraps the new one.
    /// </summary>
    private static ClassDeclarationSyntax AddResetStatementForMappedCollection(
        ClassDeclarationSyntax classDeclarationSyntax, string collectionPropertyName)
    {
        // First finds the public property that AddProperty created, because it is added before the
        // explicit mapping property of the same identifier. That mapping property has no setter,
        // so Single would throw if it were matched. AddCollectionProperties must keep this order.
        AccessorDeclarationSyntax setAccessorSyntax = classDeclarationSyntax.Members
            .OfType<PropertyDeclarationSyntax>().First(x => x.Identifier.Text == collectionPropertyName).AccessorList!
            .Accessors.Single(x => x.IsKind(SyntaxKind.SetAccessorDeclaration));

        string mappedCollectionFieldName = "mapped_" + collectionPropertyName;
        AccessorDeclarationSyntax newSetAccessorSyntax = setAccessorSyntax.AddBodyStatements(
            SyntaxFactory.ExpressionStatement(
                SyntaxFactory.AssignmentExpression(
                    SyntaxKind.SimpleAssignmentExpression,
                    SyntaxFactory.MemberAccessExpression(
                        SyntaxKind.SimpleMemberAccessExpression,
                        SyntaxFactory.ThisExpression(),
                        SyntaxFactory.IdentifierName(mappedCollectionFieldName)),
                    SyntaxFactory.LiteralExpression(
                        SyntaxKind.NullLiteralExpression))));
        // Syntax nodes are immutable, so the class is rebuilt with the old setter node swapped for
        // the extended one.
        return classDeclarationSyntax.ReplaceNode(setAccessorSyntax, newSetAccessorSyntax);
    }

    /// <summary>
    /// For an interface property such as ICollection&lt;ISale&gt; Sales, with generated class Sale,
    /// this adds the field "ICollection&lt;Ns.ISale&gt; mapped_Sales" and an explicit interface
    /// getter. That getter creates new AdapterCollection&lt;Ns.ISale, Sale&gt;(this.Sales) once,
    /// when mapped_Sales is null and this.Sales is not. It then returns mapped_Sales, which stays
    /// null while the class collection is null.
    /// </summary>
    private static ClassDeclarationSyntax AddCollectionMappingProperty(ClassDeclarationSyntax classDeclaration,
        PropertyInfo property, string classType, string interfaceType)
    {
        string mappedFieldName = "mapped_" + property.Name;
        TypeSyntax mappedCollectionTypeName =
            SyntaxFactory.ParseTypeName(property.PropertyType
                .GetGenericTypeDefinition()
                .MakeGenericName(interfaceType));
        TypeSyntax implementationTypeName =
            SyntaxFactory.ParseTypeName(typeof(AdapterCollection<,>).MakeGenericName(interfaceType, classType));

        // Declare a field to store the actual object in.
        classDeclaration = classDeclaration.AddMembers(
            SyntaxFactory.FieldDeclaration(
                    SyntaxFactory.VariableDeclaration(mappedCollectionTypeName)
                        .WithVariables(
                            SyntaxFactory.SingletonSeparatedList(
                                SyntaxFactory.VariableDeclarator(
                                    SyntaxFactory.Identifier(mappedFieldName)))))
                .WithModifiers(
                    SyntaxFactory.TokenList(
                        SyntaxFactory.Token(SyntaxKind.PrivateKeyword))));

        // Declare a mapping property.
        PropertyDeclarationSyntax mappingProperty = SyntaxFactory
            .PropertyDeclaration(mappedCollectionTypeName, SyntaxFactory.Identifier(property.Name))
            .WithExplicitInterfaceSpecifier(
                SyntaxFactory.ExplicitInterfaceSpecifier(property.DeclaringType.GetNameSyntax()))
            .WithAccessorList(
                SyntaxFactory.AccessorList(
                    SyntaxFactory.SingletonList(
                        SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)
                            .WithBody(
                                SyntaxFactory.Block(
                                    SyntaxFactory.IfStatement(
                                        SyntaxFactory.BinaryExpression(SyntaxKind.LogicalAndExpression,
                                            SyntaxFactory.BinaryExpression(SyntaxKind.EqualsExpression, SyntaxFactory
                                                .MemberAccessExpression(
                                                    SyntaxKind.SimpleMemberAccessExpression,
                                                    SyntaxFactory.ThisExpression(),
                                                    SyntaxFactory.IdentifierName(mappedFieldName)),
                                                SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression)),
                                            SyntaxFactory.BinaryExpression(SyntaxKind.NotEqualsExpression, SyntaxFactory
                                                    .MemberAccessExpression(
                                                        SyntaxKind.SimpleMemberAccessExpression,
                                                        SyntaxFactory.ThisExpression(),
                                                        SyntaxFactory.IdentifierName(property.Name)),
                                                SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression))),
                                        SyntaxFactory.Block(
                                            SyntaxFactory.SingletonList<StatementSyntax>(
                                                SyntaxFactory.ExpressionStatement(
                                                    SyntaxFactory.AssignmentExpression(
                                                        SyntaxKind.SimpleAssignmentExpression,
                                                        SyntaxFactory.MemberAccessExpression(
                                                            SyntaxKind.SimpleMemberAccessExpression,
                                                            SyntaxFactory.ThisExpression(),
                                                            SyntaxFactory.IdentifierName(mappedFieldName)),
                                                        SyntaxFactory.ObjectCreationExpression(
                                                                implementationTypeName)
                                                            .WithArgumentList(
                                                                SyntaxFactory.ArgumentList(
                                                                    SyntaxFactory.SingletonSeparatedList(
                                                                        SyntaxFactory.Argument(
                                                                            SyntaxFactory.MemberAccessExpression(
                                                                                SyntaxKind.SimpleMemberAccessExpression,
                                                                                SyntaxFactory.ThisExpression(),
                                                                                SyntaxFactory.IdentifierName(
                                                                                    property.Name))))))))))),
                                    SyntaxFactory.ReturnStatement(
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            SyntaxFactory.ThisExpression(),
                                            SyntaxFactory.IdentifierName(mappedFieldName))))))));
        classDeclaration = classDeclaration.AddMembers(mappingProperty);

        return classDeclaration;
    }

    /// <summary>
    /// Does the same as AddCollectionMappingProperty for lists, but wraps them in AdapterList&lt;I,
    /// C&gt;. Besides the class list, the adapter receives two lambdas: x =&gt; x.Index reads an
    /// element's Index, and (x, i) =&gt; x.Index = ... writes it. The element interface must have
    /// Index itself or on one of the interfaces it implements.
    /// </summary>
    private static ClassDeclarationSyntax AddListMappingProperty(ClassDeclarationSyntax classDeclaration,
        PropertyInfo property, string classType, string interfaceType)
    {
        Type elementType = property.PropertyType.GenericTypeArguments[0];

        // If the list element type does not have an Index property, check its inheritance.
        // If none of the base types have an Index property, abort.
        if (elementType.GetProperty("Index") == null &&
            elementType.GetInterfaces().All(x => x.GetProperty("Index") == null))
        {
            // The type name fills both {2} and {3} because the element type is the type that lacks
            // the property.
            throw new InvalidOperationException(
                Localizer.Localize(
                    "Property {0}.{1} cannot be of type IList<{2}>, because {3} has no property named 'Index'.",
                    property.DeclaringType?.Name,
                    property.Name,
                    elementType.Name,
                    elementType.Name)
            );
        }

        // Create field to store the mapping.
        string mappedFieldName = "mapped_" + property.Name;
        TypeSyntax mappedListTypeName =
            SyntaxFactory.ParseTypeName(property.PropertyType
                .GetGenericTypeDefinition()
                .MakeGenericName(interfaceType));
        TypeSyntax adapterTypeName =
            SyntaxFactory.ParseTypeName(typeof(AdapterList<,>).MakeGenericName(interfaceType, classType));
        classDeclaration = classDeclaration.AddMembers(
            SyntaxFactory.FieldDeclaration(
                    SyntaxFactory.VariableDeclaration(mappedListTypeName)
                        .WithVariables(
                            SyntaxFactory.SingletonSeparatedList(
                                SyntaxFactory.VariableDeclarator(
                                    SyntaxFactory.Identifier(mappedFieldName)))))
                .WithModifiers(
                    SyntaxFactory.TokenList(
                        SyntaxFactory.Token(SyntaxKind.PrivateKeyword))));

        // Without ListOffsetAttribute the write lambda stores i unchanged.
        ExpressionSyntax indexValue = SyntaxFactory.IdentifierName("i");
        var listOffsetAttribute = property.GetCustomAttribute<ListOffsetAttribute>();
        if (listOffsetAttribute != null)
        {
            SyntaxKind predefinedType = SyntaxKind.IntKeyword;
            // When Index is a short, the sum has to be narrowed explicitly, because i plus a
            // literal is an int. Every other Index type gets an int cast.
            if (property.PropertyType.TryGetEnumerableItemType(out Type? itemType) &&
                (itemType.GetProperty("Index") ??
                 itemType.GetInterfaces().Select(x => x.GetProperty("Index")).FirstOrDefault(x => x != null))!
                .PropertyType == typeof(short))
            {
                predefinedType = SyntaxKind.ShortKeyword;
            }

            // With Offset 1 the write lambda becomes (x, i) => x.Index = (int)(i + 1), so i = 0
            // stores Index 1.
            indexValue = SyntaxFactory.CastExpression(
                SyntaxFactory.PredefinedType(SyntaxFactory.Token(predefinedType)),
                SyntaxFactory.BinaryExpression(
                    SyntaxKind.AddExpression,
                    indexValue,
                    SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression,
                        SyntaxFactory.Literal(listOffsetAttribute.Offset))));
        }

        // Declare a mapping property.
        PropertyDeclarationSyntax mappingProperty = SyntaxFactory
            .PropertyDeclaration(mappedListTypeName, SyntaxFactory.Identifier(property.Name))
            .WithExplicitInterfaceSpecifier(
                SyntaxFactory.ExplicitInterfaceSpecifier(property.DeclaringType.GetNameSyntax()))
            .WithAccessorList(
                SyntaxFactory.AccessorList(
                    SyntaxFactory.SingletonList(
                        SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)
                            .WithBody(
                                SyntaxFactory.Block(
                                    SyntaxFactory.IfStatement(
                                        SyntaxFactory.BinaryExpression(SyntaxKind.LogicalAndExpression,
                                            SyntaxFactory.BinaryExpression(SyntaxKind.EqualsExpression, SyntaxFactory
                                                .MemberAccessExpression(
                                                    SyntaxKind.SimpleMemberAccessExpression,
                                                    SyntaxFactory.ThisExpression(),
                                                    SyntaxFactory.IdentifierName(mappedFieldName)),
                                                SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression)),
                                            SyntaxFactory.BinaryExpression(SyntaxKind.NotEqualsExpression, SyntaxFactory
                                                    .MemberAccessExpression(
                                                        SyntaxKind.SimpleMemberAccessExpression,
                                                        SyntaxFactory.ThisExpression(),
                                                        SyntaxFactory.IdentifierName(property.Name)),
                                                SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression))),
                                        SyntaxFactory.Block(
                                            SyntaxFactory.SingletonList<StatementSyntax>(
                                                SyntaxFactory.ExpressionStatement(
                                                    SyntaxFactory.AssignmentExpression(
                                                        SyntaxKind.SimpleAssignmentExpression,
                                                        SyntaxFactory.MemberAccessExpression(
                                                            SyntaxKind.SimpleMemberAccessExpression,
                                                            SyntaxFactory.ThisExpression(),
                                                            SyntaxFactory.IdentifierName(mappedFieldName)),
                                                        SyntaxFactory.ObjectCreationExpression(
                                                                adapterTypeName)
                                                            .WithArgumentList(SyntaxFactory.ArgumentList(
                                                                SyntaxFactory.SeparatedList<ArgumentSyntax>(
                                                                    new SyntaxNodeOrToken[]
                                                                    {
                                                                        SyntaxFactory.Argument(
                                                                            SyntaxFactory.MemberAccessExpression(
                                                                                SyntaxKind.SimpleMemberAccessExpression,
                                                                                SyntaxFactory.ThisExpression(),
                                                                                SyntaxFactory.IdentifierName(
                                                                                    property.Name))),
                                                                        SyntaxFactory.Token(SyntaxKind.CommaToken),
                                                                        SyntaxFactory.Argument(
                                                                            SyntaxFactory.SimpleLambdaExpression(
                                                                                SyntaxFactory.Parameter(
                                                                                    SyntaxFactory.Identifier("x")),
                                                                                SyntaxFactory.MemberAccessExpression(
                                                                                    SyntaxKind
                                                                                        .SimpleMemberAccessExpression,
                                                                                    SyntaxFactory.IdentifierName("x"),
                                                                                    SyntaxFactory.IdentifierName(
                                                                                        "Index")))),
                                                                        SyntaxFactory.Token(SyntaxKind.CommaToken),
                                                                        SyntaxFactory.Argument(
                                                                            SyntaxFactory.ParenthesizedLambdaExpression(
                                                                                SyntaxFactory.ParameterList(
                                                                                    SyntaxFactory.SeparatedList<ParameterSyntax>(
                                                                                        new SyntaxNodeOrToken[]
                                                                                        {
                                                                                            SyntaxFactory.Parameter(
                                                                                                SyntaxFactory
                                                                                                    .Identifier("x")),
                                                                                            SyntaxFactory.Token(
                                                                                                SyntaxKind.CommaToken),
                                                                                            SyntaxFactory.Parameter(
                                                                                                SyntaxFactory
                                                                                                    .Identifier("i"))
                                                                                        })),
                                                                                SyntaxFactory
                                                                                    .AssignmentExpression(
                                                                                        SyntaxKind
                                                                                            .SimpleAssignmentExpression,
                                                                                        SyntaxFactory
                                                                                            .MemberAccessExpression(
                                                                                                SyntaxKind
                                                                                                    .SimpleMemberAccessExpression,
                                                                                                SyntaxFactory
                                                                                                    .IdentifierName(
                                                                                                        "x"),
                                                                                                SyntaxFactory
                                                                                                    .IdentifierName(
                                                                                                        "Index")),
                                                                                        indexValue)))
                                                                    })))))))),
                                    SyntaxFactory.ReturnStatement(
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            SyntaxFactory.ThisExpression(),
                                            SyntaxFactory.IdentifierName(mappedFieldName))))))));
        classDeclaration = classDeclaration.AddMembers(mappingProperty);

        return classDeclaration;
    }

    /// <summary>
    /// Builds "using System; namespace AssemblyName { class Name : BaseType, DataInterfaces { ... }
    /// }" for one type descriptor. Only the base type's simple name is used; it resolves because
    /// all generated classes share the AssemblyName namespace. The constructor comes first, then
    /// members for each interface property, then a fallback Id if needed.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    private SyntaxTree CreateSyntaxTree(TypeDescriptor typeDescriptor)
    {
        CompilationUnitSyntax compilationUnit = SyntaxFactory.CompilationUnit()
            .WithUsings(
                SyntaxFactory.SingletonList(
                    SyntaxFactory.UsingDirective(
                        SyntaxFactory.IdentifierName(nameof(System)))));
        NamespaceDeclarationSyntax namespaceDeclaration = SyntaxFactory.NamespaceDeclaration(
            SyntaxFactory.ParseName(AssemblyName));
        var @class = SyntaxFactory.ClassDeclaration(typeDescriptor.Name);
        if (typeDescriptor.BaseType != null)
        {
            @class = @class.AddBaseListTypes(SyntaxFactory
                .SimpleBaseType(SyntaxFactory
                    .ParseTypeName(typeDescriptor.BaseType.Name)));
        }

        foreach (Type dataInterface in typeDescriptor.DataInterfaces)
        {
            @class = @class.AddBaseListTypes(SyntaxFactory
                .SimpleBaseType(dataInterface.GetTypeSyntax()));
        }

        @class = @class.AddMembers(CreateConstructor(typeDescriptor));

        bool idPropertyExists = false;
        // GetProperties on an interface returns only the properties it declares itself, so each
        // data interface contributes its own members. The full list is also handed to
        // AddReferenceProperties to look for matching foreign key properties.
        var allProperties = typeDescriptor.DataInterfaces.SelectMany(x => x.GetProperties()).ToList();
        foreach (PropertyInfo? property in allProperties)
        {
            // Skip properties with explicit get methods. (These are usually used for polymorphic references)
            if (property.GetMethod != null && !property.GetMethod.IsAbstract)
            {
                continue;
            }

            // The property kind is checked in this order: entity reference, complex type, generic
            // collection, then plain value. A property type found in both entity and complex sets
            // is treated as a reference.
            if (modelDescription.EntityInterfaces.Contains(property.PropertyType))
            {
                @class = AddReferenceProperties(@class, allProperties, property, typeDescriptor);
            }
            else if (modelDescription.ComplexTypeInterfaces.Contains(property.PropertyType))
            {
                @class = AddComplexTypeProperties(@class, property);
            }
            else if (property.PropertyType.IsGenericCollection())
            {
                // Collections are replaced only through the generated class's own setter, which
                // also resets the adapter. The interface may expose only a getter.
                if (property.CanWrite)
                {
                    throw new InvalidOperationException(Localizer
                        .Localize("A Collection property must not contain a setter"));
                }

                @class = AddCollectionProperties(@class, property);
            }
            else
            {
                string propertyTypeClassName = property.PropertyType.GetParseableName();
                // The '?' keeps nullable annotations; the compilation leaves nullable reference
                // types disabled, so a plain reference type does not become a required column.
                if (property.IsNullableReferenceType())
                {
                    propertyTypeClassName += "?";
                }

                @class = AddProperty(@class, property.Name, propertyTypeClassName);
                // Only a plain-valued property counts as an existing Id. An Id that was declared
                // as a reference or collection does not stop the fallback below.
                if (property.Name == "Id")
                {
                    idPropertyExists = true;
                }
            }
        }

        // Create Id if it does not exist.
        // The entity builders' default primary key is always 'Id';
        // But the metadata does not force the Id property onto the metadata,
        // which means the property may be missing.
        // Type complex controls this, whereas entity model does not.
        if (!idPropertyExists && typeDescriptor.Kind == TypeKind.Entity && typeDescriptor.BaseType == null)
        {
            // Derived entity types get Id through their generated base class. If a field named
            // after Id already exists, AddProperty leaves the class as it is.
            @class = AddProperty(@class, "Id", typeof(long).FullName!);
        }

        namespaceDeclaration = namespaceDeclaration.AddMembers(@class);
        compilationUnit = compilationUnit.AddMembers(namespaceDeclaration);
        // The tree has no file path, so compilation diagnostics refer to generated code without a
        // source file.
        return compilationUnit.SyntaxTree;
    }

    /// <summary>
    /// For a property typed as a complex-type interface, adds a public property of the generated
    /// class whose getter creates an instance on first read. It also adds an explicit interface
    /// property that returns it and casts assigned values to the generated class. The constructor
    /// creates the instance as well, so the lazy path only matters if the field is later set to
    /// null.
    /// </summary>
    private ClassDeclarationSyntax AddComplexTypeProperties(ClassDeclarationSyntax classDeclaration,
        PropertyInfo property)
    {
        string complexType = modelDescription.GetTypeDescriptor(property.PropertyType).Name;

        // Add complex property.
        classDeclaration = AddProperty(classDeclaration, property.Name, complexType, true);

        // Add complex create mapping.
        classDeclaration = AddCreateMappingProperty(classDeclaration, property, complexType);

        return classDeclaration;
    }

    /// <summary>
    /// For IList&lt;ISale&gt; Sales with generated class Sale, this produces a public
    /// IList&lt;Sale&gt; Sales with field and setter, an explicit IList&lt;ISale&gt; Sales getter
    /// backed by AdapterList, and a setter step that clears mapped_Sales. Any other generic
    /// collection takes the AdapterCollection path instead.
    /// </summary>
    private ClassDeclarationSyntax AddCollectionProperties(ClassDeclarationSyntax classDeclaration,
        PropertyInfo property)
    {
        // The class name is the generated name of the element interface, so the element type must
        // itself be a described type of the model.
        string collectionClassName = GetCollectionClassName(property.PropertyType);

        // The collection interface is just the entity interface, e.g. 'ISale' in IList<ISale>
        string collectionInterfaceName = GetCollectionInterfaceName(property.PropertyType);

        // The same generic definition as the interface property is kept, only over the generated
        // class: ICollection<ISale> becomes ICollection<Sale>.
        classDeclaration = AddProperty(classDeclaration, property.Name,
            property.PropertyType.GetGenericTypeDefinition().MakeGenericName(collectionClassName)
        );

        if (property.PropertyType.IsGenericList())
        {
            classDeclaration =
                AddListMappingProperty(classDeclaration, property, collectionClassName, collectionInterfaceName);
        }
        else
        {
            classDeclaration = AddCollectionMappingProperty(classDeclaration, property, collectionClassName,
                collectionInterfaceName);
        }

        // Must run after AddProperty has created the public property and its setter.
        classDeclaration = AddResetStatementForMappedCollection(classDeclaration, property.Name);

        return classDeclaration;
    }

    /// <summary>
    /// For a property referencing another entity interface, adds a public property typed as that
    /// entity's generated class, then a foreign key property when needed, then an explicit
    /// interface property that casts on set. The reference gets a '?' suffix unless the model marks
    /// it non-nullable.
    /// </summary>
    private ClassDeclarationSyntax AddReferenceProperties(ClassDeclarationSyntax classDeclaration,
        List<PropertyInfo> properties, PropertyInfo property,
        TypeDescriptor typeDescriptor)
    {
        string entityType = modelDescription
            .GetTypeDescriptor(property.PropertyType).Name;
        // Only a reference the model declares non-nullable is required; one without annotation may be null.
        bool isNullableReferenceType = !property.IsNonNullableReferenceType();
        classDeclaration = AddProperty(classDeclaration,
            property.Name,
            isNullableReferenceType
                ? entityType + "?"
                : entityType
        );

        // Note: Data might not have the Id property loaded, so make sure to explictly have the property in memory.
        bool hasPropertyForForeignKey =
            properties.Any(x => x.Name == IdAccess.GetCorrespondingIdMemberName(property.Name));
        // An alternate foreign key in the metadata replaces the Id-based key, so no Id property is
        // added for it.
        bool hasMetadataForAlternateKey = typeDescriptor.PropertyDescriptors
            .Any(x => x.Property == property && x.AlternateForeignKey.HasValue);
        if (!hasPropertyForForeignKey && !hasMetadataForAlternateKey)
        {
            // The key type is the Id property type of the referenced interface, or long if
            // IdAccess finds none. An optional reference with a long key therefore gets a
            // Nullable<long> property.
            Type idType = IdAccess.GetIdProperty(property.PropertyType)?.PropertyType ?? typeof(long);
            if (isNullableReferenceType)
            {
                idType = typeof(Nullable<>).MakeGenericType(idType);
            }

            classDeclaration = AddProperty(classDeclaration,
                IdAccess.GetCorrespondingIdMemberName(property.Name),
                idType.GetParseableName()
            );
        }

        return AddCreateMappingProperty(classDeclaration, property, entityType);
    }

    /// <summary>
    /// Builds a public parameterless constructor. It assigns a new ObservableCollection of the
    /// generated element class to each collection property, and a new instance of the generated
    /// class to each complex-type property. These assignments go through the public properties and
    /// their setters, so the collection setters also clear the adapter fields.
    /// </summary>
    private ConstructorDeclarationSyntax CreateConstructor(TypeDescriptor entityTypeDescriptor)
    {
        BlockSyntax block = SyntaxFactory.Block();

        // Initialize collections.
        foreach (PropertyInfo? property in entityTypeDescriptor.DataInterfaces
                     .SelectMany(x => x.GetProperties()).Where(x => x.PropertyType.IsGenericCollection()))
        {
            // ObservableCollection<T> implements both IList<T> and ICollection<T>, so it fits
            // either generic definition that AddCollectionProperties may have kept.
            string collectionClassName = GetCollectionClassName(property.PropertyType);
            block = block.AddStatements(
                SyntaxFactory.ExpressionStatement(
                    SyntaxFactory.AssignmentExpression(
                        SyntaxKind.SimpleAssignmentExpression,
                        SyntaxFactory.MemberAccessExpression(
                            SyntaxKind.SimpleMemberAccessExpression,
                            SyntaxFactory.ThisExpression(),
                            SyntaxFactory.IdentifierName(property.Name)),
                        SyntaxFactory.ObjectCreationExpression(
                            SyntaxFactory.ParseTypeName(typeof(ObservableCollection<>)
                                .MakeGenericName(collectionClassName))))));
        }

        // Initialize complex type properties.
        foreach (PropertyInfo? property in entityTypeDescriptor.DataInterfaces
                     .SelectMany(x => x.GetProperties())
                     .Where(x => modelDescription.ComplexTypeInterfaces.Contains(x.PropertyType)))
        {
            // The generated class name comes from the model, so every complex-type interface used
            // here must have a type descriptor.
            string className = modelDescription.GetTypeDescriptor(property.PropertyType).Name;
            block = block.AddStatements(
                SyntaxFactory.ExpressionStatement(
                    SyntaxFactory.AssignmentExpression(
                        SyntaxKind.SimpleAssignmentExpression,
                        SyntaxFactory.MemberAccessExpression(
                            SyntaxKind.SimpleMemberAccessExpression,
                            SyntaxFactory.ThisExpression(),
                            SyntaxFactory.IdentifierName(property.Name)),
                        SyntaxFactory.ObjectCreationExpression(
                            SyntaxFactory.IdentifierName(className))
                            .WithArgumentList(SyntaxFactory.ArgumentList()))));
        }

        return SyntaxFactory.ConstructorDeclaration(entityTypeDescriptor.Name)
            .WithBody(block)
            .WithModifiers(
                SyntaxFactory.TokenList(
                    SyntaxFactory.Token(SyntaxKind.PublicKeyword)));
    }

    /// <summary>
    /// Adds an explicit implementation of an interface property typed as an entity or complex-type
    /// interface. The getter returns the public property, which converts implicitly because the
    /// generated class implements that interface. The setter casts the value to the generated
    /// class, so assigning another implementation throws InvalidCastException at run time. A null
    /// value passes the cast.
    /// </summary>
    private ClassDeclarationSyntax AddCreateMappingProperty(ClassDeclarationSyntax classDeclaration,
        PropertyInfo property, string propertyTypeClassName)
    {
        // Add implicit mapping.
        NameSyntax interfaceName = property.DeclaringType.GetNameSyntax();
        TypeSyntax interfacePropertyTypeName = property.PropertyType.GetTypeSyntax();
        TypeSyntax classPropertyTypeName = SyntaxFactory.ParseTypeName(propertyTypeClassName);
        PropertyDeclarationSyntax propertyDeclaration = SyntaxFactory
            .PropertyDeclaration(interfacePropertyTypeName, SyntaxFactory.Identifier(property.Name))
            .WithExplicitInterfaceSpecifier(
                SyntaxFactory.ExplicitInterfaceSpecifier(interfaceName));

        TypeDescriptor typeDescriptor =
            modelDescription.TypeDescriptors.First(x => x.Name == propertyTypeClassName);

        // Accessors mirror the interface property, so a getter-only interface property gets no
        // setter here.
        if (property.CanRead)
        {
            propertyDeclaration = propertyDeclaration.AddAccessorListAccessors(
                SyntaxFactory
                    .AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)
                    .WithBody(
                        SyntaxFactory.Block(
                            SyntaxFactory.SingletonList<StatementSyntax>(
                                SyntaxFactory.ReturnStatement(
                                    SyntaxFactory.MemberAccessExpression(
                                        SyntaxKind.SimpleMemberAccessExpression,
                                        SyntaxFactory.ThisExpression(),
                                        SyntaxFactory.IdentifierName(property.Name)))))));
        }

        if (property.CanWrite)
        {
            propertyDeclaration = propertyDeclaration.AddAccessorListAccessors(
                SyntaxFactory
                    .AccessorDeclaration(SyntaxKind.SetAccessorDeclaration)
                    .WithBody(
                        SyntaxFactory.Block(
                            SyntaxFactory.SingletonList<StatementSyntax>(
                                SyntaxFactory.ExpressionStatement(
                                    SyntaxFactory.AssignmentExpression(
                                        SyntaxKind.SimpleAssignmentExpression,
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            SyntaxFactory.ThisExpression(),
                                            SyntaxFactory.IdentifierName(property.Name)),
                                        SyntaxFactory.CastExpression(
                                            classPropertyTypeName,
                                            SyntaxFactory.IdentifierName("value")))))))
            );
        }

        classDeclaration = classDeclaration.AddMembers(propertyDeclaration);

        return classDeclaration;
    }

    /// <summary>
    /// Paths go into a set, so an assembly named by several sources is referenced only once. Every
    /// entry must be a file on disk: CreateFromFile reads from the path, and an assembly loaded
    /// from memory has an empty Location.
    /// </summary>
    private List<MetadataReference> GetMetadataReferences()
    {
        HashSet<string> files = new HashSet<string>(ReferencePaths);

        // The runtime's own assemblies (System.Runtime and the rest), which the generated code needs as well.
        files.AddRange(((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator));

        foreach (IAspect aspect in Aspects)
        {
            files.AddRange(aspect.References.Select(x => x.Location));
        }

        foreach (ICodeProvider codeProvider in CodeProviders)
        {
            files.AddRange(codeProvider.References.Select(x => x.Location));
        }

        // Interface assemblies are needed because the generated classes implement those interfaces
        // and use their property types.
        foreach (Assembly assembly in modelDescription.AllInterfaces.Select(x => x.Assembly).Distinct())
        {
            files.Add(assembly.Location);
        }

        // The generated mapping properties construct AdapterCollection and AdapterList, which live
        // in this assembly.
        files.Add(typeof(AdapterCollection<,>).Assembly.Location);

        return files.Select(x => MetadataReference.CreateFromFile(x))
            .Cast<MetadataReference>()
            .ToList();
    }

    /// <summary>
    /// Maps a single-argument generic collection to the generated class name of its element type,
    /// for example Sale for IList&lt;ISale&gt;. The element type must have a type descriptor in the
    /// model.
    /// </summary>
    private string GetCollectionClassName(Type collectionType)
    {
        Type[]? args = collectionType.GetGenericArguments();
        if (args.Length != 1)
        {
            throw new InvalidOperationException(Localizer
                .Localize("Collection must have exactly one generic argument."));
        }

        return modelDescription.GetTypeDescriptor(args[0]).Name;
    }
}
