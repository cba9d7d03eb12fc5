/*
 * Rebuilds a LINQ expression tree from JSON, reading one token at a time. DeserializeExpression
 * reads each object's "$Type" and hands off to a reader for that node kind; each reader takes the
 * remaining properties in any order and recurses for child expressions, types and members. Types
 * and parameters carry "$Id" numbers kept in the shared DeserializationState, so a later "$Ref"
 * resolves to the same Type or ParameterExpression instance. Types named by constants, by method
 * declaring types and by non-anonymous constructors must pass an allow list or be mapped model
 * types. Deserialize must run before any constant is read, because it stores the base callback
 * that reads plain values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Evvovio.Core;
using Evvovio.Core.ComponentModel;
using Evvovio.Data.Extensions;
using Evvovio.Data.TypeMapping;

namespace Evvovio.Data.Remote.Json
{
    public class ExpressionDeserializer : JsonDeserializationConverter
    {
        // Constants, called methods and constructors may name only these types, the mapped model
        // types, plain values and collections of them; constructors also anonymous types.
        private static readonly HashSet<Type> AllowedTypes = new()
        {
            typeof(object), typeof(string), typeof(decimal), typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid), typeof(Enum),
            typeof(Nullable<>), typeof(IEnumerable<>), typeof(ICollection<>), typeof(IList<>), typeof(List<>), typeof(HashSet<>),
            typeof(Math), typeof(Queryable), typeof(Enumerable), typeof(DataQueryableExtensions), typeof(RelationalQueryableExtensions),
        };

        private readonly ITypeMapping typeMapping;
        private readonly IDataContext dataContext;
        /// <summary>
        /// Replaced on every Deserialize call and read only in DeserializeConstant. It is null
        /// until the first Deserialize, so calling DeserializeExpression directly on a tree that
        /// contains constants has no value reader.
        /// </summary>
        private DeserializationCallback baseCallback;

        /// <summary>
        /// typeMapping decides which types are model types, and dataContext supplies root queries
        /// and loads model constants by id. Neither may be null.
        /// </summary>
        public ExpressionDeserializer(ITypeMapping typeMapping, IDataContext dataContext)
        {
            ArgumentGuard.ThrowIfNull(typeMapping, nameof(typeMapping));
            ArgumentGuard.ThrowIfNull(dataContext, nameof(dataContext));

            this.typeMapping = typeMapping;
            this.dataContext = dataContext;
        }

        public override Type HandledType => typeof(Expression);

        /// <summary>
        /// The callback is kept in a field rather than passed down, so nested constants deep in the
        /// tree can reach it through DeserializeConstant.
        /// </summary>
        public override object Deserialize(ref Utf8JsonReader reader, DeserializationState state, DeserializationCallback baseCallback)
        {
            this.baseCallback = baseCallback;
            return DeserializeExpression(ref reader, state);
        }

        public Expression DeserializeExpression(ref Utf8JsonReader reader, DeserializationState state)
        {
            ArgumentGuard.ThrowIfNull(state, nameof(state));

            // A JSON null becomes a null expression. This is how a static method call without an
            // instance arrives, through the "Object" property.
            if (reader.TokenType == JsonTokenType.Null)
                return null;

            string typename = null;
            if (reader.TokenType == JsonTokenType.StartObject)
            {
                // The reader moves from StartObject to the first property name, then to its value.
                // Only "$Ref" or "$Type" as the first property produces a node.
                reader.EnsureRead(state);
                var parameterName = reader.GetString();
                reader.EnsureRead(state);

                if (parameterName == "$Ref")
                {
                    // The id must belong to an object stored earlier in the state. The cast fails
                    // if that object is not an Expression.
                    var id = reader.GetInt32();
                    var result = (Expression)state.GetReference(id);
                    // Steps onto the EndObject, so this branch leaves the reader in the same place
                    // as the typed readers.
                    reader.EnsureRead(state);
                    return result;
                }

                if (parameterName == "$Type")
                {
                    typename = reader.GetString();
                    // Each node reader starts with the reader on the type name string and returns
                    // with it on the object's EndObject. The caller's own loop then steps past
                    // that token.
                    switch (typename)
                    {
                        case "MethodCallExpression": return DeserializeMethodCall(ref reader, state);
                        case "BinaryExpression": return DeserializeBinary(ref reader, state);
                        case "UnaryExpression": return DeserializeUnary(ref reader, state);
                        case "ConstantExpression": return DeserializeConstant(ref reader, state);
                        case "LambdaExpression": return DeserializeLambda(ref reader, state);
                        case "ParameterExpression": return DeserializeParameter(ref reader, state);
                        case "NewExpression": return DeserializeNew(ref reader, state);
                        case "NewArrayExpression": return DeserializeNewArray(ref reader, state);
                        case "MemberExpression": return DeserializeMember(ref reader, state);
                        case "RootQuery": return DeserializeRootQuery(ref reader, state);
                        default: throw new NotSupportedException($"Expression type '{typename}' is not supported.");
                    }
                }
            }

            // Reached for a token that is neither null nor StartObject, or for an object whose
            // first property is neither "$Ref" nor "$Type".
            return null;
        }

        /// <summary>
        /// Called with the reader on the type's StartObject. Properties may come in any order, and
        /// unknown names are skipped. Example:
        /// {"$Id":3,"Name":"List`1","Namespace":"System.Collections.Generic","Assembly":"System.Private.CoreLib","GenericArguments":[Int32
        /// object]} yields List&lt;int&gt;, stored under id 3.
        /// </summary>
        private static Type DeserializeType(ref Utf8JsonReader reader, DeserializationState state)
        {
            // Stays 0 when the object carries no "$Id", and the type is then stored under 0.
            var internalId = 0;
            string typeName = null;
            string @namespace = null;
            string assemblyName = null;
            Type[] genericArguments = null;

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var parameter = reader.GetString();
                reader.EnsureRead(state);

                switch (parameter)
                {
                    case "$Id":
                        internalId = reader.GetInt32();
                        break;

                    // Returns at once, so properties after "$Ref" are never read. The reader is
                    // moved onto the EndObject like every other exit.
                    case "$Ref":
                        var typeId = reader.GetInt32();
                        var result = state.GetReference<Type>(typeId);
                        reader.EnsureRead(state);
                        return result;

                    case "Name":
                        typeName = reader.GetString();
                        break;

                    case "Namespace":
                        @namespace = reader.GetString();
                        break;

                    case "Assembly":
                        assemblyName = reader.GetString();
                        break;

                    case "GenericArguments":
                        genericArguments = DeserializeTypes(ref reader, state);
                        break;
                }

                reader.EnsureRead(state);
            }

            // Only assemblies already loaded in the default load context are searched. First
            // throws InvalidOperationException when none has this simple name.
            var assembly = System.Runtime.Loader.AssemblyLoadContext.Default.Assemblies.First(x => x.GetName().Name == assemblyName);
            var type = assembly.GetType($"{@namespace}.{typeName}");

            if (genericArguments != null)
            {
                // An array takes the first generic argument as its element type, so
                // GenericArguments [Int32] turns an array type into int[]. If any argument came
                // back null, the open generic definition is kept.
                if (type.IsArray)
                    type = genericArguments[0].MakeArrayType();
                else if (genericArguments.All(x => x != null))
                    type = type.MakeGenericType(genericArguments);
            }

            // Stored only after the generic arguments have been applied, so a later "$Ref" gets
            // the constructed type rather than its definition.
            state.SetReference(internalId, type);

            return type;
        }

        /// <summary>
        /// Looks up a public static or instance method by declaring type, name and parameter count.
        /// For a generic method, each candidate with the right number of generic parameters is
        /// closed over GenericArguments before its parameter types are compared. Example:
        /// Queryable.Where with argument Int32 and parameter types IQueryable&lt;int&gt;,
        /// Expression&lt;Func&lt;int,bool&gt;&gt; selects the overload whose closed parameters
        /// equal these, not the one taking Func&lt;int,int,bool&gt;.
        /// </summary>
        private MethodInfo DeserializeMethodInfo(ref Utf8JsonReader reader, DeserializationState state)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return null;

            Type declaringType = null;
            string name = null;
            Type[] parameters = null;
            Type[] genericArguments = null;

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var parameterName = reader.GetString();
                reader.EnsureRead(state);

                switch (parameterName)
                {
                    case "Name":
                        name = reader.GetString();
                        break;

                    case "DeclaringType":
                        declaringType = DeserializeType(ref reader, state);
                        break;

                    case "ParameterTypes":
                        parameters = DeserializeTypes(ref reader, state);
                        break;

                    case "GenericArguments":
                        genericArguments = DeserializeTypes(ref reader, state);
                        break;
                }

                reader.EnsureRead(state);
            }

            // The declaring type is checked before any lookup. DeclaringType and ParameterTypes
            // must both be present for the search below.
            EnsureAllowedType(declaringType);
            var available = declaringType.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)
                .Where(x => x.Name == name && x.GetParameters().Length == parameters.Length).ToList();

            if (genericArguments != null)
                return available
                    .Where(x => x.GetGenericArguments().Length == genericArguments.Length)
                    .Select(x => x.MakeGenericMethod(genericArguments))
                    .First(x => x.GetParameters().Select(e => e.ParameterType).SequenceEqual(parameters));

            // Parameter types must match exactly and in order. First throws when no overload fits.
            return available.First(x => x.GetParameters().Select(e => e.ParameterType).SequenceEqual(parameters));
        }

        /// <summary>
        /// Called with the reader on the constructor's StartObject. Only DeclaringType and
        /// ParameterTypes are read, and other properties are skipped.
        /// </summary>
        private ConstructorInfo DeserializeConstructorInfo(ref Utf8JsonReader reader, DeserializationState state)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return null;

            Type declaringType = null;
            Type[] argumentTypes = null;

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var parameterName = reader.GetString();
                reader.EnsureRead(state);

                switch (parameterName)
                {
                    case "DeclaringType":
                        declaringType = DeserializeType(ref reader, state);
                        break;

                    case "ParameterTypes":
                        argumentTypes = DeserializeTypes(ref reader, state);
                        break;
                }

                reader.EnsureRead(state);
            }

            // Compiler-generated anonymous types bypass the allow list, so projections such as new
            // { x.Id } can be rebuilt. Every other declaring type must pass IsAllowedType.
            if (!(declaringType.IsDefined(typeof(CompilerGeneratedAttribute), false) && declaringType.Name.Contains("AnonymousType", StringComparison.Ordinal)))
                EnsureAllowedType(declaringType);

            // Picks the public constructor whose parameter types equal ParameterTypes exactly, in
            // order.
            return declaringType.GetConstructors().First(x => x.GetParameters().Select(e => e.ParameterType).SequenceEqual(argumentTypes));
        }

        /// <summary>
        /// Resolves any public member by declaring type and name. When several members share the
        /// name, the first in GetMembers order is used.
        /// </summary>
        private static MemberInfo DeserializeMemberInfo(ref Utf8JsonReader reader, DeserializationState state)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return null;

            Type declaringType = null;
            string name = null;

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var parameterName = reader.GetString();
                reader.EnsureRead(state);

                switch (parameterName)
                {
                    case "DeclaringType":
                        declaringType = DeserializeType(ref reader, state);
                        break;

                    case "Name":
                        name = reader.GetString();
                        break;
                }

                reader.EnsureRead(state);
            }

            return declaringType.GetMembers().First(x => x.Name == name);
        }

        /// <summary>
        /// Expects the reader on StartArray. Each element reader leaves it on that element's
        /// EndObject, which the following EnsureRead steps past. An empty array gives an empty
        /// result.
        /// </summary>
        private static MemberInfo[] DeserializeMemberInfos(ref Utf8JsonReader reader, DeserializationState state)
        {
            var list = new List<MemberInfo>();

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndArray)
            {
                var member = DeserializeMemberInfo(ref reader, state);
                list.Add(member);
                reader.EnsureRead(state);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Same array walk as DeserializeMemberInfos, with each element read as a type object,
        /// whether full or "$Ref".
        /// </summary>
        private static Type[] DeserializeTypes(ref Utf8JsonReader reader, DeserializationState state)
        {
            var arguments = new List<Type>();

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndArray)
            {
                var type = DeserializeType(ref reader, state);
                arguments.Add(type);
                reader.EnsureRead(state);
            }

            return arguments.ToArray();
        }

        /// <summary>
        /// The first occurrence of a parameter carries "$Id", Name and Type and is stored in the
        /// state. Later occurrences are "$Ref" objects that return that same instance. For x =&gt;
        /// x.Id, whichever of Parameters or Body comes first in the JSON creates x, and the other
        /// reuses it; Expression.Lambda needs that single instance to bind the body.
        /// </summary>
        private static ParameterExpression DeserializeParameter(ref Utf8JsonReader reader, DeserializationState state)
        {
            var internalId = 0;
            Type type = null;
            string name = null;

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var parameterName = reader.GetString();
                reader.EnsureRead(state);

                switch (parameterName)
                {
                    case "$Id":
                        internalId = reader.GetInt32();
                        break;

                    case "$Ref":
                        var result = (ParameterExpression)state.GetReference(reader.GetInt32());
                        reader.EnsureRead(state);
                        return result;

                    case "Name":
                        name = reader.GetString();
                        break;

                    case "Type":
                        type = DeserializeType(ref reader, state);
                        break;
                }

                reader.EnsureRead(state);
            }

            var parameter = Expression.Parameter(type, name);
            state.SetReference(internalId, parameter);

            return parameter;
        }

        /// <summary>
        /// Expects exactly one property after "$Type", holding the entity type. The first two reads
        /// move to that property's name and then to the type object, and the third moves to
        /// EndObject.
        /// </summary>
        private Expression DeserializeRootQuery(ref Utf8JsonReader reader, DeserializationState state)
        {
            reader.EnsureRead(state);
            reader.EnsureRead(state);
            var entityType = DeserializeType(ref reader, state);
            reader.EnsureRead(state);

            // Only mapped types can be queried. The returned expression is the data context's own
            // query, so the rebuilt tree is rooted in that context's source.
            if (!typeMapping.IsMappedType(entityType))
                throw new NotSupportedException($"Type '{entityType}' can not be queried.");

            return dataContext.Query(entityType).Expression;
        }

        private LambdaExpression DeserializeLambda(ref Utf8JsonReader reader, DeserializationState state)
        {
            Expression body = null;
            ParameterExpression[] parameters = null;

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var parameterName = reader.GetString();
                reader.EnsureRead(state);

                switch (parameterName)
                {
                    case "Body":
                        body = DeserializeExpression(ref reader, state);
                        break;

                    case "Parameters":
                        // Every element of Parameters must be a ParameterExpression, or Cast
                        // throws. Expression.Lambda then infers the delegate type from the
                        // parameter and body types.
                        parameters = DeserializeExpressions(ref reader, state).Cast<ParameterExpression>().ToArray();
                        break;
                }

                reader.EnsureRead(state);
            }

            return Expression.Lambda(body, parameters);
        }

        /// <summary>
        /// Type supplies the result type for nodes such as Convert from int to long. Method is an
        /// optional operator method and stays null when absent.
        /// </summary>
        private UnaryExpression DeserializeUnary(ref Utf8JsonReader reader, DeserializationState state)
        {
            var type = ExpressionType.Extension;
            Expression operand = null;
            Type returnType = null;
            MethodInfo method = null;

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var parameterName = reader.GetString();
                reader.EnsureRead(state);

                switch (parameterName)
                {
                    case "Type":
                        returnType = DeserializeType(ref reader, state);
                        break;

                    case "Method":
                        method = DeserializeMethodInfo(ref reader, state);
                        break;

                    case "ExpressionType":
                        // Read with GetEnum, unlike DeserializeBinary, which reads the same
                        // property as a raw integer.
                        type = reader.GetEnum<ExpressionType>();
                        break;

                    case "Operand":
                        operand = DeserializeExpression(ref reader, state);
                        break;
                }

                reader.EnsureRead(state);
            }

            return Expression.MakeUnary(type, operand, returnType, method);
        }

        /// <summary>
        /// Expects ExpressionType as the numeric enum value, for example 13 for Equal.
        /// IsLiftedToNull defaults to false when absent.
        /// </summary>
        private BinaryExpression DeserializeBinary(ref Utf8JsonReader reader, DeserializationState state)
        {
            var type = ExpressionType.Try;
            Expression left = null;
            Expression right = null;
            var isLiftedToNull = false;
            MethodInfo method = null;

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var parameterName = reader.GetString();
                reader.EnsureRead(state);

                switch (parameterName)
                {
                    case "Left":
                        left = DeserializeExpression(ref reader, state);
                        break;

                    case "Right":
                        right = DeserializeExpression(ref reader, state);
                        break;

                    case "IsLiftedToNull":
                        isLiftedToNull = reader.GetBoolean();
                        break;

                    case "Method":
                        method = DeserializeMethodInfo(ref reader, state);
                        break;

                    case "ExpressionType":
                        type = (ExpressionType)reader.GetInt32();
                        break;
                }

                reader.EnsureRead(state);
            }

            return Expression.MakeBinary(type, left, right, isLiftedToNull, method);
        }

        /// <summary>
        /// A null "Expression" value produces a static member access. Member is resolved through
        /// DeserializeMemberInfo, without the allow list check.
        /// </summary>
        private MemberExpression DeserializeMember(ref Utf8JsonReader reader, DeserializationState state)
        {
            Expression baseExpression = null;
            MemberInfo member = null;

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var parameterName = reader.GetString();
                reader.EnsureRead(state);

                switch (parameterName)
                {
                    case "Expression":
                        baseExpression = DeserializeExpression(ref reader, state);
                        break;

                    case "Member":
                        member = DeserializeMemberInfo(ref reader, state);
                        break;
                }

                reader.EnsureRead(state);
            }

            return Expression.MakeMemberAccess(baseExpression, member);
        }

        /// <summary>
        /// "Type" must come before "Value", because reading the value depends on the type already
        /// being known.
        /// </summary>
        private ConstantExpression DeserializeConstant(ref Utf8JsonReader reader, DeserializationState state)
        {
            object constValue = null;
            Type expressionType = null;

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var parameterName = reader.GetString();
                reader.EnsureRead(state);

                switch (parameterName)
                {
                    case "Type":
                        // The constant's type is checked here, so values of types outside the
                        // allow list or the model are rejected before their value is read.
                        expressionType = EnsureAllowedType(DeserializeType(ref reader, state));
                        break;

                    case "Value":
                        // A model entity is sent as its id and reloaded from the data context. For
                        // an entity whose id property is an int, a Value of 42 is read as int and
                        // becomes FindById(42, type). Values of all other types are read by the
                        // base callback as the declared type.
                        if (typeMapping.IsMappedType(expressionType))
                        {
                            var idType = IdAccess.GetIdProperty(expressionType).PropertyType;
                            var id = baseCallback(ref reader, state, idType);
                            constValue = dataContext.FindById(id, expressionType);
                        }
                        else
                            constValue = baseCallback(ref reader, state, expressionType);

                        break;
                }

                reader.EnsureRead(state);
            }

            return Expression.Constant(constValue, expressionType);
        }

        /// <summary>
        /// For static methods such as Queryable.Where, "Object" is null, and Arguments holds the
        /// full list including the source query. Arguments must match the method's parameter count,
        /// or Expression.Call throws.
        /// </summary>
        private MethodCallExpression DeserializeMethodCall(ref Utf8JsonReader reader, DeserializationState state)
        {
            MethodInfo method = null;
            Expression instance = null;
            Expression[] parameters = null;

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var parameterName = reader.GetString();
                reader.EnsureRead(state);

                switch (parameterName)
                {
                    case "Object":
                        instance = DeserializeExpression(ref reader, state);
                        break;

                    case "Method":
                        method = DeserializeMethodInfo(ref reader, state);
                        break;

                    case "Arguments":
                        parameters = DeserializeExpressions(ref reader, state);
                        break;
                }

                reader.EnsureRead(state);
            }

            return Expression.Call(instance, method, parameters);
        }

        /// <summary>
        /// Members is present when the constructor fills an anonymous type. The three-argument
        /// overload then pairs each argument with the member it initializes, in order.
        /// </summary>
        private NewExpression DeserializeNew(ref Utf8JsonReader reader, DeserializationState state)
        {
            ConstructorInfo constructor = null;
            Expression[] arguments = null;
            MemberInfo[] members = null;

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var parameterName = reader.GetString();
                reader.EnsureRead(state);

                switch (parameterName)
                {
                    case "Constructor":
                        constructor = DeserializeConstructorInfo(ref reader, state);
                        break;

                    case "Arguments":
                        arguments = DeserializeExpressions(ref reader, state);
                        break;

                    case "Members":
                        members = DeserializeMemberInfos(ref reader, state);
                        break;
                }

                reader.EnsureRead(state);
            }

            if (members == null)
                return Expression.New(constructor, arguments);

            return Expression.New(constructor, arguments, members);
        }

        /// <summary>
        /// "Type" here is the element type, as NewArrayInit expects. Int32 with three constant
        /// expressions gives new int[] { a, b, c }.
        /// </summary>
        private NewArrayExpression DeserializeNewArray(ref Utf8JsonReader reader, DeserializationState state)
        {
            Type elementType = null;
            Expression[] arguments = null;

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var parameterName = reader.GetString();
                reader.EnsureRead(state);

                switch (parameterName)
                {
                    case "Type":
                        elementType = DeserializeType(ref reader, state);
                        break;

                    case "Expressions":
                        arguments = DeserializeExpressions(ref reader, state);
                        break;
                }

                reader.EnsureRead(state);
            }

            return Expression.NewArrayInit(elementType, arguments);
        }

        /// <summary>
        /// Throws NotSupportedException for a disallowed type. Otherwise it returns the type, so it
        /// can wrap a call inline.
        /// </summary>
        private Type EnsureAllowedType(Type type)
        {
            if (!IsAllowedType(type))
                throw new NotSupportedException($"Type '{type}' is not allowed in a remote expression.");

            return type;
        }

        /// <summary>
        /// Arrays are judged by their element type, and constructed generics by their definition
        /// plus every argument. List&lt;Guid?&gt; passes because List&lt;&gt;, Nullable&lt;&gt; and
        /// Guid are all listed, while Dictionary&lt;string,int&gt; fails on Dictionary&lt;,&gt;.
        /// Enums pass through IsEnum; the listed typeof(Enum) matches only System.Enum itself.
        /// </summary>
        private bool IsAllowedType(Type type)
        {
            if (type.IsArray)
                return IsAllowedType(type.GetElementType());

            if (type.IsConstructedGenericType)
                return IsAllowedType(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowedType);

            return type.IsPrimitive || type.IsEnum || AllowedTypes.Contains(type) || typeMapping.IsMappedType(type) || BasedOnAttribute.HasBaseType(type, out _);
        }

        /// <summary>
        /// Same array walk as DeserializeTypes, with each element read by DeserializeExpression, so
        /// a null element becomes a null entry.
        /// </summary>
        private Expression[] DeserializeExpressions(ref Utf8JsonReader reader, DeserializationState state)
        {
            var list = new List<Expression>();

            reader.EnsureRead(state);
            while (reader.TokenType != JsonTokenType.EndArray)
            {
                var item = DeserializeExpression(ref reader, state);
                list.Add(item);
                reader.EnsureRead(state);
            }

            return list.ToArray();
        }
    }
}
