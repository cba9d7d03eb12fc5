/*
 * Builds, as a Roslyn syntax tree, the source of a public JSON serializer class that derives from
 * JsonSerializerBase and covers every type in a model description. CreateSyntaxTree drives the
 * work. For each type descriptor it takes the member list from GetProperties and emits four
 * members: a typed Serialize method, a sequence Serialize overload, a Deserialize method and a
 * ReadProperties method. It then adds a constructor that registers the deserializers by type name,
 * overrides that route untyped values to the typed methods, and one pre-encoded name field per
 * property name. The writing and reading halves rely on shared conventions: the type name written
 * as the JSON type entry is the registration key, and property names are the same in the Prop_
 * fields, the writes and the read switch labels. All helpers are static; only ClassName is
 * instance state, and it is read each time a tree is built.
 */
using Evvovio.CodeGeneration.CSharpSyntax;
using Evvovio.Core;
using Evvovio.Core.ComponentModel;
using Evvovio.Core.Extensions;
using Evvovio.Data.Remote.Json;
using Evvovio.Metadata.Attributes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using static Microsoft.CodeAnalysis.CSharp.SyntaxFactory;

namespace Evvovio.CodeGeneration.Remote
{

    /// <summary>
    /// Represents a <see cref="ICodeProvider"/> that can compile a JSON serializer for a specific model description.
    /// </summary>
    public class JsonSerializerCodeGenerator : ICodeProvider
    {
        /// <inheritdoc cref="ICodeProvider.References"/>
        public IEnumerable<Assembly> References
        {
            // Builds a new array on every get, so a caller may change the result without affecting
            // later reads. It lists the assemblies whose types the generated source names: the one
            // holding JsonSerializerBase, the one holding System.Text.Json's serializer, writer,
            // reader and JsonEncodedText, the one holding JavaScriptEncoder, and the one holding
            // BasedOnAttribute.
            get
            {
                return new Assembly[]
                {
                    typeof(JsonSerializerBase).Assembly,
                    typeof(System.Text.Json.JsonSerializer).Assembly,
                    typeof(JavaScriptEncoder).Assembly,
                    typeof(BasedOnAttribute).Assembly,
                };
            }
        }

        /// <inheritdoc cref="ICodeProvider.ClassName"/>
        public string ClassName { get; set; } = "GeneratedJsonSerializer";

        /// <summary>
        /// Lazily yields the given type first and then each BaseType up the chain until one is
        /// null, so a type with two ancestors gives three items and a null argument gives none.
        /// GetProperties visits the levels in this order, so the type's own data interfaces come
        /// before those of its bases.
        /// </summary>
        internal static IEnumerable<TypeDescriptor> GetBaseTypes(TypeDescriptor type)
        {
            var item = type;
            while (item != null)
            {
                yield return item;
                item = item.BaseType;
            }
        }

        /// <summary>
        /// Orders type descriptors by inheritance depth, deepest first. The generated switch
        /// statements test type patterns in source order, so a derived class must come before its
        /// base. Otherwise the base case would catch derived instances, and the C# compiler rejects
        /// a case that an earlier case already handles.
        /// </summary>
        private class HierarchyComparer : IComparer<TypeDescriptor>
        {
            /// <summary>
            /// A single shared instance is enough because the comparer keeps no state between
            /// calls.
            /// </summary>
            public static readonly HierarchyComparer Instance = new HierarchyComparer();

            /// <summary>
            /// Depth counts BaseType links: a root type has depth 0 and its child has depth 1.
            /// Comparing y's depth with x's reverses the usual order. With x at depth 2 and y at
            /// depth 0, the result is 0.CompareTo(2) = -1, so x sorts first. Equal depths give 0,
            /// and because OrderBy is stable, such types keep their order from the model
            /// description.
            /// </summary>
            public int Compare(TypeDescriptor? x, TypeDescriptor? y)
            {
                // A null on either side counts as equal, so its place is left to the stable sort.
                if (x is null || y is null)
                {
                    return 0;
                }

                // Each chain is walked on its own and only its length counts. Two unrelated types
                // are therefore ranked purely by depth, which does no harm since neither pattern
                // can catch the other.
                var xDepth = 0;
                var yDepth = 0;

                var item = x.BaseType;
                while (item != null)
                {
                    item = item.BaseType;
                    xDepth++;
                }

                item = y.BaseType;
                while (item != null)
                {
                    item = item.BaseType;
                    yDepth++;
                }

                return yDepth.CompareTo(xDepth);
            }
        }

        /// <inheritdoc cref="ICodeProvider.CreateSyntaxTree(string, ModelDescription)"/>
        public SyntaxTree CreateSyntaxTree(string assemblyName, ModelDescription modelDescription)
        {
            // Only the model description is guarded. assemblyName goes straight into ParseName and
            // becomes the namespace of the generated class, so it has to parse as a dotted name.
            ArgumentGuard.ThrowIfNull(modelDescription, nameof(modelDescription));

            var namespaceDeclaration = NamespaceDeclaration(ParseName(assemblyName));
            // The class is public and takes its name from ClassName, with JsonSerializerBase as
            // its only base. Every override emitted below needs a matching virtual or abstract
            // member on that base, or the generated code will not compile.
            var classDeclaration =
                ClassDeclaration(ClassName)
                .WithBaseList(
                    BaseList(
                        SingletonSeparatedList<BaseTypeSyntax>(
                            SimpleBaseType(typeof(JsonSerializerBase).GetNameSyntax()!))))
                .WithModifiers(
                    TokenList(
                        Token(SyntaxKind.PublicKeyword)));

            // Collects property names across all types. The HashSet keeps one entry per name, so
            // two types sharing a property name produce a single Prop_ field. This matters because
            // two fields with the same name would not compile.
            var properties = new HashSet<string>();

            // An empty model still produces a class: the constructor body is empty, both entity
            // overrides hold only their default sections, and no ConvertForSerialization is
            // emitted.
            foreach (var type in modelDescription.TypeDescriptors)
            {
                // Uses the same GetProperties result that CreateSerialization and CreateReadMethod
                // compute again for the same type. Every Prop_ name that a generated write refers
                // to therefore has a field.
                properties.AddRange(GetProperties(type).Select(x => x.name));

                // Adds four members per type. The two Serialize methods and ReadProperties become
                // overloads that the generated code selects by the static type of its arguments.
                // Deserialize gets the type name appended, so each method name is unique.
                // CreateSerialization receives the full type list so it can find the direct
                // subclasses of the type.
                classDeclaration = classDeclaration
                    .AddMembers(CreateEnumerableSerialization(type))
                    .AddMembers(CreateSerialization(type, modelDescription.TypeDescriptors))
                    .AddMembers(CreateDeserialization(type))
                    .AddMembers(CreateReadMethod(type));
            }

            // Member order has no effect on compilation. The constructor registers each
            // Deserialize method under the same type.Name string that the typed Serialize method
            // writes as the JSON type entry.
            classDeclaration = classDeclaration.AddMembers(RegisterMethods(ClassName, modelDescription.TypeDescriptors));
            // Both entity overrides switch on the runtime type of an untyped value and forward it
            // to the typed Serialize overloads generated above.
            classDeclaration = classDeclaration.AddMembers(OverrideSerializeEntity(modelDescription.TypeDescriptors));
            classDeclaration = classDeclaration.AddMembers(OverrideSerializeEntityCollection(modelDescription.TypeDescriptors));

            // Returns null when no property type in the model carries BasedOnAttribute. In that
            // case no override is emitted and the base class member stays in effect.
            var convertForSerialization = OverrideConvertForSerialization(modelDescription.TypeDescriptors);
            if (convertForSerialization is not null)
            {
                classDeclaration = classDeclaration.AddMembers(convertForSerialization);
            }

            // The fields are appended last. As static fields with initializers, they are set
            // before any instance is created, whatever their position in the class, so every
            // Serialize call can use them.
            classDeclaration = AddJsonEncodedPropertyNames(classDeclaration, properties);
            namespaceDeclaration = namespaceDeclaration.AddMembers(classDeclaration);

            // Every identifier the generated code uses without qualification has to resolve
            // through these four imports, the enclosing namespace or the base class. Examples are
            // SerializationState, Utf8JsonReader, JsonTokenType, JsonEncodedText, JsonSerializer,
            // Select, and reader or writer helpers such as EnsureRead, GetEnum or WriteProperty.
            var cu = CompilationUnit()
                .AddUsings(
                    UsingDirective(ParseName("Evvovio.Data.Remote.Json")),
                    UsingDirective(ParseName("System.Collections.Generic")),
                    UsingDirective(ParseName("System.Text.Json")),
                    UsingDirective(ParseName("System.Linq")))
                .AddMembers(namespaceDeclaration);

            // The tree is assembled by hand from SyntaxFactory calls and never parsed. Any naming
            // or binding mistake in it shows up only when the caller compiles the tree against the
            // assemblies from References.
            return SyntaxFactory.SyntaxTree(cu);
        }

        /// <summary>
        /// Emits protected override object ConvertForSerialization(object value), whose body
        /// returns a switch expression. For each property type in the model that carries
        /// BasedOnAttribute and resolves to a base type, it adds two arms: a single value of that
        /// type is cast to the base type, and a sequence of it is projected with Select into a
        /// sequence of base values. A final discard arm returns the value unchanged, so every other
        /// input passes straight through.
        /// </summary>
        private static MemberDeclarationSyntax? OverrideConvertForSerialization(IEnumerable<TypeDescriptor> typeDescriptors)
        {
            // Gathers the declared types of all properties of all types. ToHashSet keeps each type
            // once, so a type used by many properties still gets a single pair of arms. Repeated
            // patterns would otherwise make the compiler reject an arm as already handled.
            var typesBasedOnMapToTypeNotation = typeDescriptors
                .SelectMany(GetProperties)
                .Select(x => x.type)
                .Where(x => x.HasAttribute<BasedOnAttribute>())
                .ToHashSet();

            // With an empty set there is nothing to convert. Returning null, rather than an
            // override that holds only the discard arm, leaves the class without this member.
            if (typesBasedOnMapToTypeNotation.Count == 0)
            {
                return null;
            }

            // Arms and separator commas go into one list in order. Each pair of arms is followed
            // by a comma, and the discard arm added after the loop closes the list without one, as
            // SeparatedList expects.
            var list = new List<SyntaxNodeOrToken>();
            foreach (var typeBasedOnMapToTypeNotation in typesBasedOnMapToTypeNotation)
            {
                // A type that has the attribute but for which HasBaseType returns false gets no
                // arms. If that holds for every collected type, the method is still emitted and
                // consists of the discard arm alone.
                if (BasedOnAttribute.HasBaseType(typeBasedOnMapToTypeNotation, out var baseType))
                {
                    // Renders as T x => (Base)x, with T and Base spelled as GetNameSyntax produces
                    // them. The designation x is scoped to its own arm, so reusing the name in
                    // every arm and in the lambda of the sequence arm does not clash.
                    var arm = SwitchExpressionArm(
                        SyntaxFactory.DeclarationPattern(
                            typeBasedOnMapToTypeNotation.GetNameSyntax(),
                            SyntaxFactory.SingleVariableDesignation(Identifier("x"))),
                        CastExpression(baseType.GetNameSyntax(), IdentifierName("x")));

                    // Renders as IEnumerable<T> items => items.Select(x => (Base)x). Select binds
                    // through the System.Linq import. The result is a lazy sequence, so each
                    // element is cast only when the sequence is enumerated.
                    var enumerableArm =
                        SyntaxFactory.SwitchExpressionArm(
                            SyntaxFactory.DeclarationPattern(
                                SyntaxFactory.GenericName(Identifier("IEnumerable"))
                                .WithTypeArgumentList(
                                    SyntaxFactory.TypeArgumentList(
                                        SingletonSeparatedList<TypeSyntax>(typeBasedOnMapToTypeNotation.GetNameSyntax()))),
                                SyntaxFactory.SingleVariableDesignation(Identifier("items"))),
                            SyntaxFactory.InvocationExpression(
                                SyntaxFactory.MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    SyntaxFactory.IdentifierName("items"),
                                    SyntaxFactory.IdentifierName("Select")))
                                .WithArgumentList(
                                    SyntaxFactory.ArgumentList(
                                        SyntaxFactory.SingletonSeparatedList(
                                            SyntaxFactory.Argument(
                                                SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(Identifier("x")))
                                                    .WithExpressionBody(
                                                        CastExpression(baseType.GetNameSyntax(), IdentifierName("x")))))))
                        );

                    list.Add(arm);
                    list.Add(Token(SyntaxKind.CommaToken));
                    list.Add(enumerableArm);
                    list.Add(Token(SyntaxKind.CommaToken));
                }
            }

            // The discard arm is last, so it catches null and every value the arms above do not
            // match. The generated switch expression therefore never throws for lack of a matching
            // arm.
            list.Add(SyntaxFactory.SwitchExpressionArm(SyntaxFactory.DiscardPattern(), IdentifierName("value")));

            return SyntaxFactory.MethodDeclaration(
                PredefinedType(Token(SyntaxKind.ObjectKeyword)),
                Identifier("ConvertForSerialization"))
                .WithModifiers(TokenList(Token(SyntaxKind.ProtectedKeyword), Token(SyntaxKind.OverrideKeyword)))
                .WithParameterList(
                    ParameterList(
                        SingletonSeparatedList(
                            SyntaxFactory.Parameter(Identifier("value"))
                                .WithType(PredefinedType(Token(SyntaxKind.ObjectKeyword))))))
                .WithBody(
                    Block(
                        SingletonList<StatementSyntax>(
                            ReturnStatement(
                                SwitchExpression(
                                    IdentifierName("value"),
                                    SeparatedList<SwitchExpressionArmSyntax>(list))))));
        }

        /// <summary>
        /// Decides whether a data interface contributes properties to GetProperties. Because
        /// inherit is false, only an ExtendsAttribute declared directly on the type counts. Its
        /// IsVisibleExternal value decides, and a type without the attribute is always visible. If
        /// several such attributes are present, the first one returned wins.
        /// </summary>
        private static bool IsExternallyVisible(Type type)
        {
            var extends = type.GetCustomAttributes(false).OfType<ExtendsAttribute>().FirstOrDefault();
            if (extends is not null)
            {
                return extends.IsVisibleExternal;
            }
            return true;
        }

        /// <summary>
        /// Emits one private static JsonEncodedText Prop_&lt;name&gt; =
        /// JsonEncodedText.Encode("&lt;name&gt;") per collected name. Encoding once at type
        /// initialization lets the generated writes hand Utf8JsonWriter a pre-escaped name instead
        /// of escaping the string on every call. The Prop_ prefix must stay identical here, in
        /// CreateWriteExpression and in the default branch of CreateSerialization, since those
        /// build the field references by the same concatenation.
        /// </summary>
        private static ClassDeclarationSyntax AddJsonEncodedPropertyNames(
            ClassDeclarationSyntax classDeclaration,
            HashSet<string> propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                classDeclaration = classDeclaration.AddMembers(
                    SyntaxFactory.FieldDeclaration(
                        SyntaxFactory.VariableDeclaration(
                                SyntaxFactory.IdentifierName("JsonEncodedText"))
                            .WithVariables(
                                SyntaxFactory.SingletonSeparatedList(
                                    SyntaxFactory.VariableDeclarator(
                                            SyntaxFactory.Identifier("Prop_" + propertyName))
                                        .WithInitializer(
                                            SyntaxFactory.EqualsValueClause(
                                                SyntaxFactory.InvocationExpression(
                                                        SyntaxFactory.MemberAccessExpression(
                                                            SyntaxKind.SimpleMemberAccessExpression,
                                                            SyntaxFactory.IdentifierName("JsonEncodedText"),
                                                            SyntaxFactory.IdentifierName("Encode")))
                                                    .WithArgumentList(
                                                        SyntaxFactory.ArgumentList(
                                                            SyntaxFactory.SingletonSeparatedList<ArgumentSyntax>(
                                                                SyntaxFactory.Argument(
                                                                    SyntaxFactory.LiteralExpression(
                                                                        SyntaxKind.StringLiteralExpression,
                                                                        SyntaxFactory.Literal(propertyName)))))))))))
                    .WithModifiers(
                        SyntaxFactory.TokenList(
                            SyntaxFactory.Token(SyntaxKind.PrivateKeyword),
                            SyntaxFactory.Token(SyntaxKind.StaticKeyword))));
            }

            return classDeclaration;
        }


        private static MethodDeclarationSyntax CreateEnumerableSerialization(TypeDescriptor typeDescriptor)
        {
            // In the foreach, the loop variable's type is an identifier carrying the var
            // contextual keyword, which is how SyntaxFactory spells an implicitly typed
            // declaration. A null element passes the cast and is then written as null by the
            // per-entity overload.
            return MethodDeclaration(
                PredefinedType(Token(SyntaxKind.VoidKeyword)),
                Identifier("Serialize"))
                .WithModifiers(
                    TokenList(
                        Token(SyntaxKind.PrivateKeyword)))
                .WithParameterList(
                    ParameterList(
                        SeparatedList<ParameterSyntax>(
                            new SyntaxNodeOrToken[]
                            {
                                Parameter(Identifier("state"))
                                    .WithType(IdentifierName("SerializationState")),
                                Token(SyntaxKind.CommaToken),
                                Parameter(Identifier("entities"))
                                    .WithType(SyntaxFactory.GenericName(Identifier("IEnumerable"))
                                        .WithTypeArgumentList(
                                            TypeArgumentList(
                                                SingletonSeparatedList<TypeSyntax>(
                                                    typeDescriptor.DataInterfaces.First().GetTypeSyntax()!)))),
                            })))
                .WithBody(
                    Block(
                        IfStatement(
                            BinaryExpression(
                                SyntaxKind.EqualsExpression,
                                IdentifierName("entities"),
                                LiteralExpression(SyntaxKind.NullLiteralExpression)),
                            Block(
                                ExpressionStatement(
                                    InvocationExpression(
                                        MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            MemberAccessExpression(
                                                SyntaxKind.SimpleMemberAccessExpression,
                                                IdentifierName("state"),
                                                IdentifierName("Writer")),
                                            IdentifierName("WriteNullValue")))),
                                ReturnStatement())),
                        ExpressionStatement(
                            InvocationExpression(
                                MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    MemberAccessExpression(
                                        SyntaxKind.SimpleMemberAccessExpression,
                                        IdentifierName("state"),
                                        IdentifierName("Writer")),
                                    IdentifierName("WriteStartArray")))),
                        ForEachStatement(
                            SyntaxFactory.IdentifierName(
                                Identifier(
                                    TriviaList(),
                                    SyntaxKind.VarKeyword,
                                    "var",
                                    "var",
                                    TriviaList())),
                            Identifier("e"),
                            IdentifierName("entities"),
                            Block(
                                SingletonList<StatementSyntax>(
                                    ExpressionStatement(
                                        InvocationExpression(
                                                MemberAccessExpression(
                                                    SyntaxKind.SimpleMemberAccessExpression,
                                                    ThisExpression(),
                                                    IdentifierName("Serialize")))
                                            .WithArgumentList(
                                                ArgumentList(
                                                    SeparatedList<ArgumentSyntax>(
                                                        new SyntaxNodeOrToken[]
                                                        {
                                                            Argument(IdentifierName("state")),
                                                            Token(SyntaxKind.CommaToken),
                                                            Argument(CastExpression(IdentifierName(typeDescriptor.Name), IdentifierName("e"))),
                                                        }))))))),
                        ExpressionStatement(
                            InvocationExpression(
                                MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    MemberAccessExpression(
                                        SyntaxKind.SimpleMemberAccessExpression,
                                        IdentifierName("state"),
                                        IdentifierName("Writer")),
                                    IdentifierName("WriteEndArray"))))));
        }

        /// <summary>
        /// Builds writer.&lt;methodName&gt;(Prop_&lt;name&gt;, entity.&lt;name&gt;); for one
        /// property. It assumes a local named writer and a parameter named entity, both declared by
        /// the method CreateSerialization emits, and a Prop_ field for the same name. For example,
        /// a string property Title becomes writer.WriteString(Prop_Title, entity.Title);.
        /// </summary>
        private static ExpressionStatementSyntax CreateWriteExpression(string methodName, string propertyName)
        {
            return ExpressionStatement(
                    InvocationExpression(
                            MemberAccessExpression(
                                SyntaxKind.SimpleMemberAccessExpression,
                                IdentifierName("writer"),
                                IdentifierName(methodName)))
                        .WithArgumentList(
                            ArgumentList(
                                SeparatedList<ArgumentSyntax>(
                                    new SyntaxNodeOrToken[]
                                    {
                                        Argument(IdentifierName("Prop_" + propertyName)),
                                        Token(SyntaxKind.CommaToken),
                                        Argument(
                                            MemberAccessExpression(
                                                SyntaxKind.SimpleMemberAccessExpression,
                                                IdentifierName("entity"),
                                                IdentifierName(propertyName))),
                                    }))));
        }

        /// <summary>
        /// Returns name and type pairs for every member the generated code writes and reads for a
        /// type, keyed by name so that each name appears once. It walks the visible data interfaces
        /// of the type and then those of each base type, taking the properties each interface
        /// declares. Besides ordinary properties, each reference to an entity interface yields a
        /// synthesized id member, named by IdAccess and typed by the id property of the referenced
        /// entity.
        /// </summary>
        private static IEnumerable<(string name, Type type)> GetProperties(TypeDescriptor type)
        {
            var properties = new Dictionary<string, (string name, Type type)>();
            // Distinct removes repeated interfaces within one level only. An interface listed at
            // two levels is visited twice: its plain entries are simply written again with the
            // same values, and its id entries are skipped the second time because the name is
            // already present.
            foreach (var dataInterface in GetBaseTypes(type).SelectMany(x => x.DataInterfaces.Where(IsExternallyVisible).Distinct()))
            {
                // Indexed by name so that the id check below can ask whether this interface itself
                // declares the id member, whether that member comes before or after the reference
                // in reflection order.
                var dataInterfaceProperties = dataInterface.GetProperties().ToDictionary(x => x.Name);

                foreach (var property in dataInterfaceProperties.Values)
                {
                    var foreignKeyPropertyName = IdAccess.GetCorrespondingIdMemberName(property.Name);
                    // Skips interface properties whose getter has a body, that is, default
                    // interface implementations. Such members are neither written nor read.
                    if (property.DeclaringType!.IsInterface && property.GetMethod is not null && !property.GetMethod.IsAbstract)
                    {
                        continue;
                    }

                    // A later interface or base level that declares the same name overwrites the
                    // entry, so the type recorded is the one from the last declaration visited.
                    properties[property.Name] = (property.Name, property.PropertyType);

                    // Only interface-typed properties can get an id entry. Collection interfaces
                    // also reach this point but are turned away by the attribute test below.
                    if (property.PropertyType.IsInterface)
                    {
                        // A reference counts as an entity when its interface, or any interface
                        // that interface inherits, carries EntityAttribute. Other interface types
                        // keep only their plain entry.
                        if (!property.PropertyType.HasAttribute<EntityAttribute>() && !property.PropertyType.GetInterfaces().Any(i => i.HasAttribute<EntityAttribute>()))
                        {
                            continue;
                        }

                        // If the interface, or another interface of the type visited before,
                        // already declares the id member, it is serialized as a normal property, so
                        // no second entry is synthesized.
                        if (dataInterfaceProperties.ContainsKey(foreignKeyPropertyName) || properties.ContainsKey(foreignKeyPropertyName))
                        {
                            continue;
                        }

                        // A reference whose property descriptor names an AlternateForeignKey gets
                        // no synthesized id. The descriptor is matched by PropertyInfo equality
                        // with the property found by reflection here.
                        if (type.PropertyDescriptors.Any(x => x.Property == property && x.AlternateForeignKey is not null))
                        {
                            continue;
                        }

                        // The id type comes from the referenced entity's id property. Because of
                        // the null-forgiving access, an entity without an id property fails here
                        // with a NullReferenceException while the tree is being built.
                        var idPropertyType = IdAccess.GetIdProperty(property.PropertyType)!.PropertyType;

                        // A reference that may be null (any not declared non-nullable, as in the
                        // generated entity class) gets a Nullable<> id. This means a missing
                        // reference can be written and read back as a JSON null and not as a
                        // default id.
                        if(!property.IsNonNullableReferenceType())
                        {
                            idPropertyType = typeof(Nullable<>).MakeGenericType(idPropertyType);
                        }
                        // Example: a nullable reference to an entity whose id is an int becomes an
                        // entry with the IdAccess-derived name and type int?. CreateSerialization
                        // writes that entry with WriteProperty, and GetPropertyReadStatements
                        // reads it with GetInt32 behind a JSON null check.
                        properties[foreignKeyPropertyName] = (foreignKeyPropertyName, idPropertyType);
                    }
                }
            }

            // Each call rebuilds the dictionary from reflection, and the callers call it
            // separately for the same type. Because the input is the same each time, the Prop_
            // fields, the writes and the read cases all see the same set of names.
            return properties.Values;
        }

        /// <summary>
        /// Emits the per-entity private void Serialize(SerializationState state, T entity) for one
        /// type. The body first sends an instance of a direct subclass to that subclass's overload
        /// and writes a null entity as a JSON null. Otherwise it opens an object and calls
        /// state.AddReference for an id. When that returns true, it writes the id, the type name
        /// and every property; when it returns false, it writes only the JsonRef number. Both paths
        /// close the object.
        /// </summary>
        private static MethodDeclarationSyntax CreateSerialization(TypeDescriptor type, IEnumerable<TypeDescriptor> allTypes)
        {
            var expressions = new List<ExpressionStatementSyntax>();
            var switchSections = new List<SwitchSectionSyntax>();

            // Only direct subclasses get a case, and each subclass's own method dispatches further
            // down. An instance two levels below this type reaches its own method in two hops and
            // is written with its own type name and full property list. Siblings cannot catch one
            // another, so the order of these cases does not matter.
            foreach (var derivate in allTypes.Where(x => x.BaseType == type))
            {
                // Renders as case Sub sub: Serialize(state, sub); return;, where the variable name
                // is the camel-cased type name. The unqualified call binds to the Sub overload
                // because the variable has that static type.
                switchSections.Add(SyntaxFactory.SwitchSection()
                    .WithLabels(
                    SyntaxFactory.SingletonList<SwitchLabelSyntax>(
                        SyntaxFactory.CasePatternSwitchLabel(
                            SyntaxFactory.DeclarationPattern(
                                SyntaxFactory.IdentifierName(derivate.Name),
                                SyntaxFactory.SingleVariableDesignation(
                                    Identifier(derivate.Name.ToCamelCase()))), Token(SyntaxKind.ColonToken)))).WithStatements(
                                        SyntaxFactory.List<StatementSyntax>(
                                            new StatementSyntax[]
                                            {
                                        SyntaxFactory.ExpressionStatement(
                                            SyntaxFactory.InvocationExpression(
                                                    SyntaxFactory.IdentifierName("Serialize"))
                                                .WithArgumentList(
                                                    SyntaxFactory.ArgumentList(
                                                        SyntaxFactory.SeparatedList<ArgumentSyntax>(
                                                            new SyntaxNodeOrToken[]
                                                            {
                                                                SyntaxFactory.Argument(SyntaxFactory.IdentifierName("state")),
                                                                SyntaxFactory.Token(SyntaxKind.CommaToken),
                                                                SyntaxFactory.Argument(SyntaxFactory.IdentifierName(derivate.Name.ToCamelCase())),
                                                            })))),
                                        SyntaxFactory.ReturnStatement(),
                                            })));
            }

            var props = GetProperties(type).ToList();

            foreach (var (name, propertyType) in props)
            {
                // These checks come before the type code because Type.GetTypeCode reports an enum
                // as its underlying integer code and reports Guid, TimeSpan and Nullable<T> as
                // Object. All four go to a WriteProperty overload, which has to exist for each of
                // them in the generated code's scope. Synthesized nullable ids from GetProperties
                // land here.
                if (propertyType.IsEnum || propertyType.IsIn(typeof(Guid), typeof(TimeSpan)) || propertyType.IsGenericTypeOf(typeof(Nullable<>)))
                {
                    expressions.Add(CreateWriteExpression("WriteProperty", name));
                    continue;
                }

                var writtenType = propertyType;

                // BasedOnAttribute changes only which writer method is chosen; a type based on
                // string would get WriteString. The argument is still entity.<name> with its
                // declared type, so the chosen call must bind for that type.
                if (BasedOnAttribute.HasBaseType(writtenType, out var baseType))
                {
                    writtenType = baseType;
                }

                // Type codes not listed, such as Char, SByte and the unsigned integers, fall to
                // the default branch. So does every Object code, including byte[], collections and
                // entity references.
                switch (Type.GetTypeCode(writtenType))
                {
                    case TypeCode.Boolean:
                        expressions.Add(CreateWriteExpression("WriteBoolean", name));
                        break;
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        expressions.Add(CreateWriteExpression("WriteNumber", name));
                        break;
                    // DateTime goes through WriteProperty rather than a Utf8JsonWriter method. The
                    // read side uses GetDateTimeFromBinary, so these two helpers must agree on the
                    // form of the value.
                    case TypeCode.DateTime:
                        expressions.Add(CreateWriteExpression("WriteProperty", name));
                        break;
                    case TypeCode.String:
                        expressions.Add(CreateWriteExpression("WriteString", name));
                        break;
                    default:
                        // Writes the name first and then hands the value to this.Serialize. The C#
                        // compiler then picks, among the Serialize overloads of the generated
                        // class and its base, the one that accepts the property's declared type.
                        expressions.Add(
                            ExpressionStatement(
                                InvocationExpression(
                                    MemberAccessExpression(
                                         SyntaxKind.SimpleMemberAccessExpression,
                                         IdentifierName("writer"),
                                         IdentifierName("WritePropertyName")))
                                    .WithArgumentList(
                                        ArgumentList(
                                                SingletonSeparatedList(
                                                        Argument(
                                                            IdentifierName("Prop_" + name)))))));
                        expressions.Add(
                            ExpressionStatement(
                                InvocationExpression(
                                    MemberAccessExpression(
                                         SyntaxKind.SimpleMemberAccessExpression,
                                         ThisExpression(),
                                         IdentifierName("Serialize")))
                                    .WithArgumentList(
                                        ArgumentList(
                                                SeparatedList<ArgumentSyntax>(
                                                    new SyntaxNodeOrToken[] {
                                                        Argument(IdentifierName("state")),
                                                        Token(SyntaxKind.CommaToken),
                                                        Argument(
                                                            MemberAccessExpression(
                                                                SyntaxKind.SimpleMemberAccessExpression,
                                                                IdentifierName("entity"),
                                                                IdentifierName(name))),
                                                    })))));
                        break;
                }
            }

            // These statements run only when AddReference returns true. They write the id it
            // handed out under JsonId and the literal type name under JsonType, which is the same
            // string the constructor uses as the DeserializationByType key.
            var block = Block(
                ExpressionStatement(
                    InvocationExpression(
                        MemberAccessExpression(
                            SyntaxKind.SimpleMemberAccessExpression,
                            IdentifierName("writer"),
                            IdentifierName("WriteNumber")))
                    .WithArgumentList(
                        ArgumentList(
                            SeparatedList<ArgumentSyntax>(new SyntaxNodeOrToken[] {
                                SyntaxFactory.Argument(IdentifierName("JsonId")),
                                Token(SyntaxKind.CommaToken),
                                SyntaxFactory.Argument(IdentifierName("id")) })))),
                ExpressionStatement(
                    InvocationExpression(
                        MemberAccessExpression(
                            SyntaxKind.SimpleMemberAccessExpression,
                            IdentifierName("writer"),
                            IdentifierName("WriteString")))
                    .WithArgumentList(
                        ArgumentList(
                            SeparatedList<ArgumentSyntax>(new SyntaxNodeOrToken[] {
                                SyntaxFactory.Argument(IdentifierName("JsonType")),
                                Token(SyntaxKind.CommaToken),
                                SyntaxFactory.Argument(LiteralExpression(SyntaxKind.StringLiteralExpression, Literal(type.Name))) })))));

            // The switch runs before WriteStartObject. A subclass instance is therefore written
            // entirely by its own method, and no outer object is opened for it.
            var switchStatement = SyntaxFactory.SwitchStatement(SyntaxFactory.IdentifierName("entity"));

            // Without direct subclasses, the switch holds only the null case.
            if (switchSections.Count > 0)
            {
                switchStatement = switchStatement.WithSections(
                    new SyntaxList<SwitchSectionSyntax>(
                        switchSections));
            }

            // The null case comes after the subclass cases. A null never matches a declaration
            // pattern, so its position does not change the outcome.
            switchStatement = switchStatement.AddSections(
                SyntaxFactory.SwitchSection()
                .WithLabels(
                    SyntaxFactory.SingletonList<SwitchLabelSyntax>(
                        SyntaxFactory.CaseSwitchLabel(
                            SyntaxFactory.LiteralExpression(
                                SyntaxKind.NullLiteralExpression))))
                .WithStatements(
                    SyntaxFactory.List(
                        new StatementSyntax[]
                        {
                            SyntaxFactory.ExpressionStatement(
                                SyntaxFactory.InvocationExpression(
                                    SyntaxFactory.MemberAccessExpression(
                                        SyntaxKind.SimpleMemberAccessExpression,
                                        SyntaxFactory.IdentifierName("writer"),
                                        SyntaxFactory.IdentifierName("WriteNullValue")))),
                            SyntaxFactory.ReturnStatement(),
                        })));

            // The property writes are placed after the id and type entries in the same block. They
            // are skipped when AddReference returns false, and only the reference number is
            // written.
            block = block.AddStatements(expressions.ToArray());

            // Body order: cache state.Writer in the local writer, dispatch subclasses and null,
            // open the object, write either the full entry or the reference, then close the
            // object. Each entity is written either as a full object or as an object holding only
            // JsonRef and the id, depending on what AddReference returns for it.
            return MethodDeclaration(
                PredefinedType(Token(SyntaxKind.VoidKeyword)),
                Identifier("Serialize"))
                .WithModifiers(
                    TokenList(
                        Token(SyntaxKind.PrivateKeyword)))
                .WithParameterList(
                    ParameterList(
                        SeparatedList<ParameterSyntax>(
                            new SyntaxNodeOrToken[]{
                                Parameter(Identifier("state"))
                                    .WithType(IdentifierName("SerializationState")),
                                Token(SyntaxKind.CommaToken),
                                Parameter(Identifier("entity"))
                                    .WithType(IdentifierName(type.Name))})))
                .WithBody(
                    Block(
                        LocalDeclarationStatement(
                            VariableDeclaration(IdentifierName(Identifier(TriviaList(), SyntaxKind.VarKeyword, "var", "var", TriviaList())))
                            .WithVariables(
                                SingletonSeparatedList<VariableDeclaratorSyntax>(
                                    VariableDeclarator(Identifier("writer"))
                                    .WithInitializer(
                                        EqualsValueClause(
                                            MemberAccessExpression(
                                                SyntaxKind.SimpleMemberAccessExpression,
                                                IdentifierName("state"),
                                                IdentifierName("Writer"))))))),
                        switchStatement,
                        ExpressionStatement(
                            InvocationExpression(
                                MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    IdentifierName("writer"),
                                    IdentifierName("WriteStartObject")))),
                        IfStatement(
                            InvocationExpression(
                                MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    IdentifierName("state"),
                                    IdentifierName("AddReference")))
                            .WithArgumentList(
                                ArgumentList(
                                    SeparatedList<ArgumentSyntax>(
                                        new SyntaxNodeOrToken[]
                                        {
                                            SyntaxFactory.Argument(IdentifierName("entity")),
                                            Token(SyntaxKind.CommaToken),
                                            SyntaxFactory.Argument(
                                                SyntaxFactory.DeclarationExpression(
                                                    SyntaxFactory.IdentifierName(
                                                        SyntaxFactory.Identifier(
                                                            SyntaxFactory.TriviaList(),
                                                            SyntaxKind.VarKeyword,
                                                            "var",
                                                            "var",
                                                            SyntaxFactory.TriviaList())),
                                                    SyntaxFactory.SingleVariableDesignation(SyntaxFactory.Identifier("id")))).WithRefKindKeyword(Token(SyntaxKind.OutKeyword)),
                                        }))),
                            block)
                        .WithElse(
                            SyntaxFactory.ElseClause(
                                SyntaxFactory.Block(
                                    SyntaxFactory.SingletonList<StatementSyntax>(
                                        SyntaxFactory.ExpressionStatement(
                                            SyntaxFactory.InvocationExpression(
                                                    SyntaxFactory.MemberAccessExpression(
                                                        SyntaxKind.SimpleMemberAccessExpression,
                                                        SyntaxFactory.IdentifierName("writer"),
                                                        SyntaxFactory.IdentifierName("WriteNumber")))
                                                .WithArgumentList(
                                                    SyntaxFactory.ArgumentList(
                                                        SyntaxFactory.SeparatedList<ArgumentSyntax>(
                                                            new SyntaxNodeOrToken[]
                                                            {
                                                                SyntaxFactory.Argument(SyntaxFactory.IdentifierName("JsonRef")),
                                                                SyntaxFactory.Token(SyntaxKind.CommaToken),
                                                                SyntaxFactory.Argument(SyntaxFactory.IdentifierName("id")),
                                                            })))))))),
                        ExpressionStatement(
                            InvocationExpression(
                                MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    IdentifierName("writer"),
                                    IdentifierName("WriteEndObject"))))));
        }

        /// <summary>
        /// Emits protected override void SerializeEntity(SerializationState state, object? value).
        /// A type-pattern switch sends a value of any model type to its typed Serialize overload.
        /// The cases are sorted deepest first by HierarchyComparer, so a subclass is matched by its
        /// own case. Everything else goes to JsonSerializer.Serialize on the state's writer, with
        /// no options argument.
        /// </summary>
        private static MethodDeclarationSyntax OverrideSerializeEntity(IEnumerable<TypeDescriptor> types)
        {
            var switchStatement = SyntaxFactory.SwitchStatement(SyntaxFactory.IdentifierName("value"));

            // Each case declares a variable named entity. Case variables are scoped to their
            // section, so the repeated name compiles. ParseTypeName receives the simple type name,
            // which resolves in the generated namespace or through its imports.
            foreach (var type in types.OrderBy(x => x, HierarchyComparer.Instance))
            {
                switchStatement = switchStatement.AddSections(
                    SyntaxFactory.SwitchSection()
                    .WithLabels(
                        SyntaxFactory.SingletonList<SwitchLabelSyntax>(
                            SyntaxFactory.CasePatternSwitchLabel(SyntaxFactory.DeclarationPattern(
                                SyntaxFactory.ParseTypeName(type.Name),
                                SyntaxFactory.SingleVariableDesignation(
                                    Identifier("entity"))), Token(SyntaxKind.ColonToken)))).WithStatements(
                                        SyntaxFactory.List(
                                            new StatementSyntax[]
                                            {
                                                SyntaxFactory.ExpressionStatement(
                                                    SyntaxFactory.InvocationExpression(
                                                            SyntaxFactory.MemberAccessExpression(
                                                                SyntaxKind.SimpleMemberAccessExpression,
                                                                SyntaxFactory.ThisExpression(),
                                                                SyntaxFactory.IdentifierName("Serialize")))
                                                        .WithArgumentList(
                                                            SyntaxFactory.ArgumentList(
                                                                SyntaxFactory.SeparatedList<ArgumentSyntax>(
                                                                    new SyntaxNodeOrToken[]
                                                                    {
                                                                        SyntaxFactory.Argument(SyntaxFactory.IdentifierName("state")),
                                                                        SyntaxFactory.Token(SyntaxKind.CommaToken),
                                                                        SyntaxFactory.Argument(SyntaxFactory.IdentifierName("entity")),
                                                                    })))),
                                                SyntaxFactory.BreakStatement()
                                            })));
            }

            // The default section also receives null, since null matches none of the type patterns
            // above.
            switchStatement = switchStatement.AddSections(
                SyntaxFactory.SwitchSection()
                .WithLabels(
                    SyntaxFactory.SingletonList<SwitchLabelSyntax>(
                        SyntaxFactory.DefaultSwitchLabel()))
                .WithStatements(
                    SyntaxFactory.List(
                        new StatementSyntax[]
                            {
                                SyntaxFactory.ExpressionStatement(
                                    SyntaxFactory.InvocationExpression(
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            SyntaxFactory.IdentifierName("JsonSerializer"),
                                            SyntaxFactory.IdentifierName("Serialize")))
                                        .WithArgumentList(
                                            SyntaxFactory.ArgumentList(
                                                SyntaxFactory.SeparatedList<ArgumentSyntax>(
                                                    new SyntaxNodeOrToken[]
                                                    {
                                                        SyntaxFactory.Argument(
                                                            SyntaxFactory.MemberAccessExpression(
                                                                SyntaxKind.SimpleMemberAccessExpression,
                                                                IdentifierName("state"),
                                                                IdentifierName("Writer"))),
                                                        Token(SyntaxKind.CommaToken),
                                                        SyntaxFactory.Argument(
                                                            SyntaxFactory.IdentifierName("value")),
                                                    })))),
                                    SyntaxFactory.BreakStatement()
                                })));

            return MethodDeclaration(
                PredefinedType(Token(SyntaxKind.VoidKeyword)),
                Identifier("SerializeEntity"))
                .WithModifiers(
                    TokenList(
                        Token(SyntaxKind.ProtectedKeyword),
                        Token(SyntaxKind.OverrideKeyword)))
                .WithParameterList(
                    ParameterList(
                        SeparatedList<ParameterSyntax>(
                            new SyntaxNodeOrToken[]{
                                Parameter(Identifier("state"))
                                    .WithType(IdentifierName("SerializationState")),
                                Token(SyntaxKind.CommaToken),
                                Parameter(Identifier("value"))
                                    .WithType(
                                        NullableType(
                                            PredefinedType(
                                                Token(SyntaxKind.ObjectKeyword))))})))
                .WithBody(
                    Block(
                        SyntaxFactory.SingletonList<StatementSyntax>(switchStatement)));
        }

        /// <summary>
        /// Same shape as SerializeEntity, but for sequences. A value that is an IEnumerable of a
        /// type's first data interface goes to that type's sequence overload, which casts each
        /// element to the type's class. Because IEnumerable&lt;T&gt; is covariant, a sequence typed
        /// with a derived interface also matches a case for an interface it inherits. The cases are
        /// tried in the same deepest-first order.
        /// </summary>
        private static MethodDeclarationSyntax OverrideSerializeEntityCollection(IEnumerable<TypeDescriptor> types)
        {
            var switchStatement = SyntaxFactory.SwitchStatement(SyntaxFactory.IdentifierName("value"));

            foreach (var type in types.OrderBy(x => x, HierarchyComparer.Instance))
            {
                switchStatement = switchStatement.AddSections(
                    SyntaxFactory.SwitchSection()
                    .WithLabels(
                        SyntaxFactory.SingletonList<SwitchLabelSyntax>(
                            SyntaxFactory.CasePatternSwitchLabel(SyntaxFactory.DeclarationPattern(
                                SyntaxFactory.GenericName(
                                Identifier("IEnumerable"))
                                .WithTypeArgumentList(
                                TypeArgumentList(
                                    SingletonSeparatedList<TypeSyntax>(
                                        type.DataInterfaces.First().GetTypeSyntax()!))),
                                SyntaxFactory.SingleVariableDesignation(
                                    Identifier("entities"))), Token(SyntaxKind.ColonToken)))).WithStatements(
                                        SyntaxFactory.List(
                                            new StatementSyntax[]
                                            {
                                                SyntaxFactory.ExpressionStatement(
                                                    SyntaxFactory.InvocationExpression(
                                                            SyntaxFactory.MemberAccessExpression(
                                                                SyntaxKind.SimpleMemberAccessExpression,
                                                                SyntaxFactory.ThisExpression(),
                                                                SyntaxFactory.IdentifierName("Serialize")))
                                                        .WithArgumentList(
                                                            SyntaxFactory.ArgumentList(
                                                                SyntaxFactory.SeparatedList<ArgumentSyntax>(
                                                                    new SyntaxNodeOrToken[]
                                                                    {
                                                                        SyntaxFactory.Argument(SyntaxFactory.IdentifierName("state")),
                                                                        SyntaxFactory.Token(SyntaxKind.CommaToken),
                                                                        SyntaxFactory.Argument(SyntaxFactory.IdentifierName("entities")),
                                                                    })))),
                                                SyntaxFactory.BreakStatement()
                                            })));
            }

            // Sequences of other element types, values that are not sequences, and null all end up
            // in JsonSerializer.Serialize.
            switchStatement = switchStatement.AddSections(
                SyntaxFactory.SwitchSection()
                .WithLabels(
                    SyntaxFactory.SingletonList<SwitchLabelSyntax>(
                        SyntaxFactory.DefaultSwitchLabel()))
                .WithStatements(
                    SyntaxFactory.List(
                        new StatementSyntax[]
                        {
                            SyntaxFactory.ExpressionStatement(
                                SyntaxFactory.InvocationExpression(
                                    SyntaxFactory.MemberAccessExpression(
                                        SyntaxKind.SimpleMemberAccessExpression,
                                        SyntaxFactory.IdentifierName("JsonSerializer"),
                                        SyntaxFactory.IdentifierName("Serialize")))
                                    .WithArgumentList(
                                        SyntaxFactory.ArgumentList(
                                            SyntaxFactory.SeparatedList<ArgumentSyntax>(
                                                new SyntaxNodeOrToken[]
                                                {
                                                    SyntaxFactory.Argument(
                                                        SyntaxFactory.MemberAccessExpression(
                                                            SyntaxKind.SimpleMemberAccessExpression,
                                                            IdentifierName("state"),
                                                            IdentifierName("Writer"))),
                                                    Token(SyntaxKind.CommaToken),
                                                    SyntaxFactory.Argument(
                                                        SyntaxFactory.IdentifierName("value")),
                                                })))),
                            SyntaxFactory.BreakStatement()
                        })));

            return MethodDeclaration(
                PredefinedType(Token(SyntaxKind.VoidKeyword)),
                Identifier("SerializeEntityCollection"))
                .WithModifiers(
                    TokenList(
                        Token(SyntaxKind.ProtectedKeyword),
                        Token(SyntaxKind.OverrideKeyword)))
                .WithParameterList(
                    ParameterList(
                        SeparatedList<ParameterSyntax>(
                            new SyntaxNodeOrToken[]{
                                Parameter(Identifier("state"))
                                    .WithType(IdentifierName("SerializationState")),
                                Token(SyntaxKind.CommaToken),
                                Parameter(Identifier("value"))
                                    .WithType(
                                        NullableType(
                                            PredefinedType(
                                                Token(SyntaxKind.ObjectKeyword))))})))
                .WithBody(
                    Block(
                        SyntaxFactory.SingletonList<StatementSyntax>(switchStatement)));
        }

        /// <summary>
        /// Emits private void ReadProperties(ref Utf8JsonReader reader, T entity,
        /// DeserializationState state), which fills an already created entity from the remaining
        /// members of a JSON object. The reader is passed by ref because Utf8JsonReader is a
        /// struct, and the caller must continue from the position this method leaves it at. The
        /// switch compares strings exactly, so JSON names must match the CLR property names letter
        /// for letter, as the Prop_ fields write them.
        /// </summary>
        private static MethodDeclarationSyntax CreateReadMethod(TypeDescriptor type)
        {
            var propertyNameSwitchSections = new List<SwitchSectionSyntax>();
            foreach (var property in GetProperties(type))
            {
                // GetPropertyReadStatements throws NotSupportedException for a type it cannot
                // read. That exception aborts building the whole tree.
                var statements = GetPropertyReadStatements(property.name, property.type);

                // The case label is the plain property name. Each statement list ends in break,
                // which C# requires because sections may not fall through.
                var propertySwitchSection = SyntaxFactory.SwitchSection(
                    SingletonList<SwitchLabelSyntax>(
                        CaseSwitchLabel(
                            LiteralExpression(
                                SyntaxKind.StringLiteralExpression,
                                Literal(property.name)))),
                    statements);

                propertyNameSwitchSections.Add(propertySwitchSection);
            }

            // Handles names that have no case. A scalar value is a single token, which the
            // EnsureRead at the end of the loop steps over. An array or object must first be
            // passed with Skip, which moves the reader to the matching end token.
            propertyNameSwitchSections.Add(
                SyntaxFactory.SwitchSection()
                .WithLabels(
                    SyntaxFactory.SingletonList<SwitchLabelSyntax>(
                        SyntaxFactory.DefaultSwitchLabel()))
                .WithStatements(
                    SyntaxFactory.List(
                        new StatementSyntax[]
                        {
                            SyntaxFactory.IfStatement(
                                SyntaxFactory.BinaryExpression(
                                    SyntaxKind.LogicalOrExpression,
                                    SyntaxFactory.BinaryExpression(
                                        SyntaxKind.EqualsExpression,
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            IdentifierName("reader"),
                                            IdentifierName("TokenType")),
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            IdentifierName("JsonTokenType"),
                                            IdentifierName("StartArray"))),
                                    SyntaxFactory.BinaryExpression(
                                        SyntaxKind.EqualsExpression,
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            IdentifierName("reader"),
                                            IdentifierName("TokenType")),
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            IdentifierName("JsonTokenType"),
                                            IdentifierName("StartObject")))),
                                    Block(
                                        SyntaxFactory.SingletonList<StatementSyntax>(
                                            SyntaxFactory.ExpressionStatement(
                                                SyntaxFactory.InvocationExpression(
                                                    SyntaxFactory.MemberAccessExpression(
                                                        SyntaxKind.SimpleMemberAccessExpression,
                                                        IdentifierName("reader"),
                                                        IdentifierName("Skip"))))))),
                            SyntaxFactory.BreakStatement()
                        })));

            // The loop treats each EnsureRead call as one step to the next token. The first step
            // moves off the token the caller left, onto a property name or EndObject. Each pass
            // then reads the name, steps onto its value, lets a case consume the value, and steps
            // to the next name. Every case must leave the reader on the last token of its value;
            // otherwise the final step lands mid-value. For {"A":1}, the passes see PropertyName
            // A, then Number 1, then EndObject, which ends the loop.
            return MethodDeclaration(
                PredefinedType(Token(SyntaxKind.VoidKeyword)),
                Identifier("ReadProperties"))
                .WithModifiers(
                    TokenList(
                        Token(SyntaxKind.PrivateKeyword)))
                .WithParameterList(
                    ParameterList(
                        SeparatedList<ParameterSyntax>(
                            new SyntaxNodeOrToken[]
                            {
                                Parameter(Identifier("reader"))
                                    .WithModifiers(
                                        TokenList(
                                            Token(SyntaxKind.RefKeyword)))
                                    .WithType(
                                        IdentifierName("Utf8JsonReader")),
                                Token(SyntaxKind.CommaToken),
                                Parameter(Identifier("entity"))
                                    .WithType(IdentifierName(type.Name)),
                                Token(SyntaxKind.CommaToken),
                                Parameter(Identifier("state"))
                                    .WithType(IdentifierName("DeserializationState"))})))
                .WithBody(
                    Block(
                        ExpressionStatement(
                            InvocationExpression(
                                MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    IdentifierName("reader"),
                                    IdentifierName("EnsureRead")))
                        .WithArgumentList(ArgumentList(SingletonSeparatedList(Argument(IdentifierName("state")))))),
                        WhileStatement(
                            BinaryExpression(
                                SyntaxKind.NotEqualsExpression,
                                MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    IdentifierName("reader"),
                                    IdentifierName("TokenType")),
                                MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    IdentifierName("JsonTokenType"),
                                    IdentifierName("EndObject"))),
                            Block(
                                SyntaxFactory.LocalDeclarationStatement(
                                    SyntaxFactory.VariableDeclaration(
                                        SyntaxFactory.IdentifierName(
                                            SyntaxFactory.Identifier(
                                                SyntaxFactory.TriviaList(),
                                                SyntaxKind.VarKeyword,
                                                "var",
                                                "var",
                                                SyntaxFactory.TriviaList())))
                                        .WithVariables(
                                            SyntaxFactory.SingletonSeparatedList(
                                                SyntaxFactory.VariableDeclarator(
                                                    SyntaxFactory.Identifier("propertyName"))
                                                .WithInitializer(
                                                    SyntaxFactory.EqualsValueClause(
                                                        SyntaxFactory.InvocationExpression(
                                                            SyntaxFactory.MemberAccessExpression(
                                                                SyntaxKind.SimpleMemberAccessExpression,
                                                                SyntaxFactory.IdentifierName("reader"),
                                                                SyntaxFactory.IdentifierName("GetString")))))))),
                                ExpressionStatement(InvocationExpression(MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, IdentifierName("reader"), IdentifierName("EnsureRead"))).WithArgumentList(ArgumentList(SingletonSeparatedList(Argument(IdentifierName("state")))))),
                                SyntaxFactory.SwitchStatement(
                                    SyntaxFactory.IdentifierName("propertyName")).AddSections(
                                        propertyNameSwitchSections.ToArray()),
                                ExpressionStatement(InvocationExpression(MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, IdentifierName("reader"), IdentifierName("EnsureRead"))).WithArgumentList(ArgumentList(SingletonSeparatedList(Argument(IdentifierName("state"))))))))));
        }

        /// <summary>
        /// Chooses the generated read for one property by its type. Nullable&lt;T&gt; is unwrapped
        /// first, and the flag is kept so the read gets a JSON null check. Enums use
        /// GetEnum&lt;T&gt;, and primitive type codes map to the matching getter. The default
        /// branch covers Guid, TimeSpan, byte[], collections, entity interfaces and BasedOn types;
        /// any other type throws. For int?, the output sets the property to null on a Null token
        /// and otherwise assigns reader.GetInt32().
        /// </summary>
        private static SyntaxList<StatementSyntax> GetPropertyReadStatements(string propertyName, Type propertyType)
        {
            var nullable = propertyType.IsGenericTypeOf(typeof(Nullable<>));

            if(nullable)
            {
                propertyType = propertyType.GetGenericArguments()[0];
            }

            if (propertyType.IsEnum)
            {
                return CreateReadPropertyStatements(propertyName, "GetEnum", nullable, propertyType);
            }

            switch (Type.GetTypeCode(propertyType))
            {
                case TypeCode.String:
                    // Strings pass false for nullable. Utf8JsonReader.GetString returns null for a
                    // Null token, so no separate check is emitted.
                    return CreateReadPropertyStatements(propertyName, "GetString", false);
                case TypeCode.Boolean:
                    return CreateReadPropertyStatements(propertyName, "GetBoolean", nullable);
                case TypeCode.Int16:
                    return CreateReadPropertyStatements(propertyName, "GetInt16", nullable);
                case TypeCode.Int32:
                    return CreateReadPropertyStatements(propertyName, "GetInt32", nullable);
                case TypeCode.Int64:
                    return CreateReadPropertyStatements(propertyName, "GetInt64", nullable);
                case TypeCode.UInt16:
                    return CreateReadPropertyStatements(propertyName, "GetUInt16", nullable);
                case TypeCode.UInt32:
                    return CreateReadPropertyStatements(propertyName, "GetUInt32", nullable);
                case TypeCode.UInt64:
                    return CreateReadPropertyStatements(propertyName, "GetUInt64", nullable);
                case TypeCode.Decimal:
                    return CreateReadPropertyStatements(propertyName, "GetDecimal", nullable);
                case TypeCode.Single:
                    return CreateReadPropertyStatements(propertyName, "GetSingle", nullable);
                case TypeCode.Double:
                    return CreateReadPropertyStatements(propertyName, "GetDouble", nullable);
                case TypeCode.DateTime:
                    // Neither GetDateTimeFromBinary nor the WriteProperty used for DateTime on the
                    // writing side is a System.Text.Json method. Both must come from helpers in
                    // the generated code's scope and must agree on the value's form.
                    return CreateReadPropertyStatements(propertyName, "GetDateTimeFromBinary", nullable);
                case TypeCode.Byte:
                    return CreateReadPropertyStatements(propertyName, "GetByte", nullable);
                default:
                    // Guid and TimeSpan report TypeCode.Object, so they are recognized here by
                    // exact type.
                    if (propertyType == typeof(Guid))
                    {
                        return CreateReadPropertyStatements(propertyName, "GetGuid", nullable);
                    }

                    if (propertyType == typeof(TimeSpan))
                    {
                        return CreateReadPropertyStatements(propertyName, "GetTimeSpan", nullable);
                    }

                    // A byte[] is always read with a null check, because an array reference may be
                    // null. It is matched before the collection test.
                    if (propertyType == typeof(byte[]))
                    {
                        return CreateReadPropertyStatements(propertyName, "GetBytesFromBase64", true);
                    }

                    // Collections are tested before interfaces. A property whose type passes
                    // IsGenericCollection is read as a collection even when that type is an
                    // interface.
                    if (propertyType.IsGenericCollection())
                    {
                        return CreateReadCollectionStatement(propertyName, propertyType);
                    }

                    if (propertyType.IsInterface)
                    {
                        return CreateReadEntityStatements(propertyName, propertyType);
                    }

                    // A BasedOn type is read as its base type through recursion, in line with the
                    // writing side, which also picks its method from the base type. The recursion
                    // computes the nullable flag again from the base type.
                    if (BasedOnAttribute.HasBaseType(propertyType, out var baseType))
                    {
                        return GetPropertyReadStatements(propertyName, baseType);
                    }
                    // Thrown while the tree is built, so an unsupported property type is reported
                    // before any code is compiled.
                    throw new NotSupportedException($"Unsupported type'{propertyType}'");
            }
        }

        /// <summary>
        /// Emits entity.&lt;name&gt; = DeserializeEntityCollection&lt;E&gt;(ref reader, state);
        /// break;. E is the simple name of the first generic argument with its first character
        /// dropped, so an element type named IOrder gives DeserializeEntityCollection&lt;Order&gt;.
        /// The result is assigned directly, so its type must convert to the property's type.
        /// </summary>
        private static SyntaxList<StatementSyntax> CreateReadCollectionStatement(string propertyName, Type propertyType)
        {
            var elementType = propertyType.GetGenericArguments()[0];


            var assignment = SyntaxFactory.AssignmentExpression(
                SyntaxKind.SimpleAssignmentExpression,
                SyntaxFactory.MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression,
                    IdentifierName("entity"),
                    IdentifierName(propertyName)),
                SyntaxFactory.InvocationExpression(
                    SyntaxFactory.GenericName(
                        Identifier("DeserializeEntityCollection"))
                    .WithTypeArgumentList(SyntaxFactory.TypeArgumentList(
                        SyntaxFactory.SingletonSeparatedList<TypeSyntax>(
                            IdentifierName(elementType.Name[1..])))))
                    .WithArgumentList(
                        ArgumentList(
                            SeparatedList<ArgumentSyntax>(new SyntaxNodeOrToken[]
                            {
                                Argument(
                                    IdentifierName("reader"))
                                    .WithRefOrOutKeyword(Token(SyntaxKind.RefKeyword)),
                                Token(SyntaxKind.CommaToken),
                                Argument(IdentifierName("state")),
                            }))));

            return SyntaxFactory.List<StatementSyntax>(
                new StatementSyntax[]
                {
                    ExpressionStatement(
                        assignment),
                    BreakStatement(),
                });
        }

        /// <summary>
        /// Emits entity.&lt;name&gt; = (C)DeserializeEntity(ref reader, state); break;, where C is
        /// the interface name without its first character, as for collection elements. An interface
        /// carrying ExtendsAttribute is first replaced by the first entry of its GetInterfaces
        /// result, which must exist. The class C must convert back to the property's declared type
        /// for the assignment to compile.
        /// </summary>
        private static SyntaxList<StatementSyntax> CreateReadEntityStatements(string propertyName, Type propertyType)
        {
            if(propertyType.IsInterface && propertyType.HasAttribute<ExtendsAttribute>())
            {
                propertyType = propertyType.GetInterfaces()[0];
            }

            var cast = CastExpression(
                    ParseTypeName(propertyType.Name[1..]),
                    InvocationExpression(
                            IdentifierName("DeserializeEntity"))
                        .WithArgumentList(
                            ArgumentList(
                                SeparatedList<ArgumentSyntax>(new SyntaxNodeOrToken[]
                                {
                                    Argument(
                                        IdentifierName("reader"))
                                        .WithRefOrOutKeyword(Token(SyntaxKind.RefKeyword)),
                                    Token(SyntaxKind.CommaToken),
                                    Argument(
                                        IdentifierName("state"))
                                })))
                    );

            var assignment = SyntaxFactory.AssignmentExpression(
                SyntaxKind.SimpleAssignmentExpression,
                SyntaxFactory.MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression,
                    IdentifierName("entity"),
                    IdentifierName(propertyName)),
                cast);

            return SyntaxFactory.List<StatementSyntax>(
                new StatementSyntax[]
                {
                    ExpressionStatement(
                        assignment),
                    BreakStatement(),
                });
        }

        /// <summary>
        /// Emits private T DeserializeT(ref Utf8JsonReader reader, int id, DeserializationState
        /// state). It creates the entity with its parameterless constructor, records it under id
        /// with state.SetReference, fills it through ReadProperties and returns it. Recording comes
        /// before reading, so the instance is already registered while its nested properties are
        /// read. Any lookup of that id made during those reads can find it before the outer object
        /// is complete. The method name is the one the constructor registers.
        /// </summary>
        private static MethodDeclarationSyntax CreateDeserialization(TypeDescriptor type)
        {
            return MethodDeclaration(
                IdentifierName(type.Name),
                Identifier("Deserialize" + type.Name))
                .WithModifiers(
                    TokenList(
                        Token(SyntaxKind.PrivateKeyword)))
                .WithParameterList(
                    ParameterList(
                        SeparatedList<ParameterSyntax>(
                            new SyntaxNodeOrToken[]
                            {
                                Parameter(Identifier("reader"))
                                    .WithModifiers(
                                        TokenList(
                                            Token(SyntaxKind.RefKeyword)))
                                    .WithType(
                                        IdentifierName("Utf8JsonReader")),
                                Token(SyntaxKind.CommaToken),
                                Parameter(
                                    Identifier("id"))
                                     .WithType(
                                        PredefinedType(
                                            Token(SyntaxKind.IntKeyword))),
                                Token(SyntaxKind.CommaToken),
                                Parameter(Identifier("state"))
                                    .WithType(IdentifierName("DeserializationState")),
                            })))
                    .WithBody(
                        Block(
                            LocalDeclarationStatement(
                                VariableDeclaration(IdentifierName(Identifier(TriviaList(), SyntaxKind.VarKeyword, "var", "var", TriviaList())))
                                    .WithVariables(
                                        SingletonSeparatedList<VariableDeclaratorSyntax>(
                                            VariableDeclarator(Identifier("result"))
                                                .WithInitializer(
                                                    EqualsValueClause(
                                                        ObjectCreationExpression(
                                                            IdentifierName(type.Name))
                                                        .WithArgumentList(ArgumentList())))))),
                            ExpressionStatement(
                                InvocationExpression(
                                    MemberAccessExpression(
                                        SyntaxKind.SimpleMemberAccessExpression,
                                        IdentifierName("state"),
                                        IdentifierName("SetReference")))
                                .WithArgumentList(
                                    ArgumentList(
                                        SeparatedList<ArgumentSyntax>(
                                            new SyntaxNodeOrToken[]
                                            {
                                                Argument(
                                                    IdentifierName("id")),
                                                Token(SyntaxKind.CommaToken),
                                                Argument(
                                                    IdentifierName("result")),
                                            })))),
                            ExpressionStatement(
                                InvocationExpression(
                                    IdentifierName("ReadProperties"))
                                .WithArgumentList(
                                    ArgumentList(
                                        SeparatedList<ArgumentSyntax>(
                                            new SyntaxNodeOrToken[]
                                            {
                                                Argument(
                                                    IdentifierName("reader"))
                                                    .WithRefOrOutKeyword(Token(SyntaxKind.RefKeyword)),
                                                Token(SyntaxKind.CommaToken),
                                                Argument(
                                                    IdentifierName("result")),
                                                Token(SyntaxKind.CommaToken),
                                                Argument(
                                                    IdentifierName("state"))
                                            })))),
                            SyntaxFactory.ReturnStatement(
                                SyntaxFactory.IdentifierName("result"))));
        }

        /// <summary>
        /// Builds the statements of one switch section: reader.&lt;method&gt;(), or
        /// reader.&lt;method&gt;&lt;T&gt;() when a generic argument is given, assigned to
        /// entity.&lt;name&gt; and followed by break. When nullable is false, the getter is called
        /// on whatever token is current. The standard Utf8JsonReader getters for value types throw
        /// InvalidOperationException on a Null token.
        /// </summary>
        private static SyntaxList<StatementSyntax> CreateReadPropertyStatements(string propertyName, string methodName, bool nullable, Type? genericArgument = null)
        {
            ExpressionSyntax invocation = InvocationExpression(
                MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression,
                    IdentifierName("reader"),
                    IdentifierName(methodName)));

            // Only enums pass a generic argument. It is written with GetNameSyntax, so the enum
            // type is spelled as that helper produces it.
            if (genericArgument is not null)
            {
                invocation = InvocationExpression(
                    MemberAccessExpression(
                        SyntaxKind.SimpleMemberAccessExpression,
                        IdentifierName("reader"),
                        GenericName(Identifier(methodName))
                            .WithTypeArgumentList(
                                TypeArgumentList(
                                    SingletonSeparatedList<TypeSyntax>(
                                        genericArgument.GetNameSyntax()!)))));
            }

            var assignment = AssignmentExpression(
                SyntaxKind.SimpleAssignmentExpression,
                MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression,
                    IdentifierName("entity"),
                    IdentifierName(propertyName)),
                invocation);

            if (!nullable)
            {
                return SyntaxFactory.List<StatementSyntax>(
                    new StatementSyntax[]
                    {
                        ExpressionStatement(assignment),
                        BreakStatement(),
                    });
            }

            // For a nullable property this renders as if (reader.TokenType == JsonTokenType.Null)
            // { entity.P = null; } else { entity.P = reader.Getter(); } break;.
            return SyntaxFactory.List<StatementSyntax>(
                new StatementSyntax[]
                {
                    IfStatement(
                        BinaryExpression(
                            SyntaxKind.EqualsExpression,
                            MemberAccessExpression(
                                SyntaxKind.SimpleMemberAccessExpression,
                                IdentifierName("reader"),
                                IdentifierName("TokenType")),
                            MemberAccessExpression(
                                SyntaxKind.SimpleMemberAccessExpression,
                                IdentifierName("JsonTokenType"),
                                IdentifierName("Null"))),
                        Block(
                            SingletonList<StatementSyntax>(
                                ExpressionStatement(
                                    AssignmentExpression(
                                        SyntaxKind.SimpleAssignmentExpression,
                                        MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            IdentifierName("entity"),
                                            IdentifierName(propertyName)),
                                        LiteralExpression(SyntaxKind.NullLiteralExpression))))))
                    .WithElse(
                        ElseClause(
                            Block(
                                SingletonList<StatementSyntax>(
                                    ExpressionStatement(assignment))))),
                    BreakStatement(),
                });
        }

        /// <summary>
        /// Emits the public constructor, named from className so it matches the class declaration.
        /// It adds one DeserializationByType entry per type, keyed by type.Name and holding the
        /// Deserialize&lt;Name&gt; method group, which C# converts to the delegate type the member
        /// expects. The keys are the same strings the Serialize methods write under JsonType.
        /// </summary>
        private static ConstructorDeclarationSyntax RegisterMethods(string className, IEnumerable<TypeDescriptor> typeDescriptors)
        {
            // Starts from an empty list, so a model with no types yields a constructor with an
            // empty body.
            var statements = default(SyntaxList<ExpressionStatementSyntax>);

            foreach (var type in typeDescriptors)
            {
                statements = statements.Add(
                    ExpressionStatement(
                        InvocationExpression(
                            MemberAccessExpression(
                                SyntaxKind.SimpleMemberAccessExpression,
                                IdentifierName("DeserializationByType"),
                                IdentifierName("Add")))
                        .WithArgumentList(
                            ArgumentList(
                                SeparatedList<ArgumentSyntax>(
                                    new SyntaxNodeOrToken[]
                                    {
                                        Argument(
                                            LiteralExpression(
                                                SyntaxKind.StringLiteralExpression,
                                                Literal(type.Name))),
                                        SyntaxFactory.Token(SyntaxKind.CommaToken),
                                        Argument(IdentifierName("Deserialize" + type.Name))
                                    })))));
            }

            // the ctor
            return ConstructorDeclaration(Identifier(className))
                .WithModifiers(TokenList(Token(SyntaxKind.PublicKeyword)))
                .WithBody(
                    Block(statements));
        }
    }
}
