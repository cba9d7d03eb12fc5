/*
 * Writes a LINQ expression tree as nested JSON objects so a query can be rebuilt from text. The
 * public entry stores the base callback, then a type switch routes each node to an overload that
 * writes a "$Type" tag and recurses into child nodes, methods, constructors, members and types.
 * Types and parameters go through the SerializationState reference table: when AddReference
 * returns true a full object with "$Id" is written, otherwise only "$Ref". Constants of mapped
 * types are reduced to their ids, and a RemoteQueryable constant becomes either a root marker or
 * its own expression tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using Evvovio.Data.TypeMapping;
using Evvovio.Core;
using Evvovio.Core.Extensions;

namespace Evvovio.Data.Remote.Json;

public class ExpressionSerializer : JsonSerializationConverter<Expression>
{
    /// <summary>
    /// Decides which constant types are written as ids instead of full values.
    /// </summary>
    private readonly ITypeMapping         typeMapping;
    /// <summary>
    /// Set by the public Serialize on every call and read by the constant writer to emit raw
    /// values; it is instance state, so it has to be assigned before any recursion starts.
    /// </summary>
    private          Action<SerializationState, object>? baseCallback;
    
    public ExpressionSerializer(ITypeMapping typeMapping)
    {
        this.typeMapping = typeMapping;
    }
    
    /// <summary>
    /// The "$" names are metadata: $Type tags the node kind, $Id numbers a type or parameter on its
    /// full write, and $Ref points back to that number; the Prop names below are the data
    /// properties.
    /// </summary>
    static readonly JsonEncodedText MetaType                 = JsonEncodedText.Encode("$Type");
    static readonly JsonEncodedText MetaId                   = JsonEncodedText.Encode("$Id");
    static readonly JsonEncodedText MetaRef                  = JsonEncodedText.Encode("$Ref");
    static readonly JsonEncodedText PropType                 = JsonEncodedText.Encode("Type");
    static readonly JsonEncodedText PropValue                = JsonEncodedText.Encode("Value");
    static readonly JsonEncodedText PropExpression           = JsonEncodedText.Encode("Expression");
    static readonly JsonEncodedText PropExpressions          = JsonEncodedText.Encode("Expressions");
    static readonly JsonEncodedText PropArguments            = JsonEncodedText.Encode("Arguments");
    static readonly JsonEncodedText PropConstructor          = JsonEncodedText.Encode("Constructor");
    static readonly JsonEncodedText PropMember               = JsonEncodedText.Encode("Member");
    static readonly JsonEncodedText PropParameters           = JsonEncodedText.Encode("Parameters");
    static readonly JsonEncodedText PropBody                 = JsonEncodedText.Encode("Body");
    static readonly JsonEncodedText PropObject               = JsonEncodedText.Encode("Object");
    static readonly JsonEncodedText PropMethod               = JsonEncodedText.Encode("Method");
    static readonly JsonEncodedText PropGenericArguments     = JsonEncodedText.Encode("GenericArguments");
    static readonly JsonEncodedText PropName                 = JsonEncodedText.Encode("Name");
    static readonly JsonEncodedText PropMembers              = JsonEncodedText.Encode("Members");
    static readonly JsonEncodedText PropLeft                 = JsonEncodedText.Encode("Left");
    static readonly JsonEncodedText PropRight                = JsonEncodedText.Encode("Right");
    static readonly JsonEncodedText PropOperand              = JsonEncodedText.Encode("Operand");
    static readonly JsonEncodedText PropExpressionType       = JsonEncodedText.Encode("ExpressionType");
    static readonly JsonEncodedText PropIsLiftedToNull       = JsonEncodedText.Encode("IsLiftedToNull");
    static readonly JsonEncodedText PropDeclaringType        = JsonEncodedText.Encode("DeclaringType");
    static readonly JsonEncodedText PropParameterTypes       = JsonEncodedText.Encode("ParameterTypes");
    static readonly JsonEncodedText PropNamespace            = JsonEncodedText.Encode("Namespace");
    static readonly JsonEncodedText PropAssembly             = JsonEncodedText.Encode("Assembly");
    /// <summary>
    /// Entry point from the converter base: stores the callback so nested constant writes can reach
    /// it, then starts the dispatch at the root node.
    /// </summary>
    public override void Serialize(Action<SerializationState, object> baseCallback, [NotNull] SerializationState state, Expression value)
    {
        this.baseCallback = baseCallback;

        Serialize(state, value);
    }
    
    /// <summary>
    /// Dispatches on the runtime node class; none of the listed classes derives from another, so
    /// case order does not change the result. A null node becomes JSON null, and any other kind,
    /// such as a conditional or invocation node, throws NotSupportedException.
    /// </summary>
    void Serialize(SerializationState state, Expression expression)
    {
        switch (expression)
        {
            case UnaryExpression    unaryExpression:    Serialize(state, unaryExpression);    break;
            case ConstantExpression constantExpression: Serialize(state, constantExpression); break;
            case BinaryExpression   binaryExpression:   Serialize(state, binaryExpression);   break;
            case MethodCallExpression methodCallExpression: Serialize(state, methodCallExpression); break;
            case ParameterExpression  parameterExpression:  Serialize(state, parameterExpression);  break;
            case LambdaExpression     lambdaExpression:     Serialize(state, lambdaExpression);     break;
            case MemberExpression     memberExpression:     Serialize(state, memberExpression);     break;
            case NewExpression        newExpression:        Serialize(state, newExpression);        break;
            case NewArrayExpression   newArrayExpression:   Serialize(state, newArrayExpression);   break;
            case null:
                state.Writer.WriteNullValue();
                break;
            default:
                throw new NotSupportedException();
        }
    }

    void Serialize(SerializationState state, ConstantExpression expression)
    {
        var value = expression.Value;
        var writer = state.Writer;

        // A RemoteQueryable whose own expression is a constant node is a query root and is written
        // as RootQuery with only its element type; any other queryable is replaced by its
        // expression tree, so operators built on it are inlined. Data contexts are refused.
        switch (value)
        {
            case RemoteQueryable queryable:
                if (queryable.Expression.NodeType == ExpressionType.Constant)
                {
                    writer.WriteStartObject();
                    writer.WriteString(MetaType, "RootQuery");
                    writer.WritePropertyName(PropType);
                    Serialize(state, queryable.ElementType);
                    writer.WriteEndObject();
                }
                else
                {
                    Serialize(state, queryable.Expression);
                }
                break;
            case IDataContext:
                throw new InvalidOperationException("A datacontext must not be serialized");
            default:
                writer.WriteStartObject();
                writer.WriteString(MetaType, "ConstantExpression");
                writer.WritePropertyName(PropType);
                Serialize(state, expression.Type);
                writer.WritePropertyName(PropValue);
                // Mapped values are reduced to GetId() so only the key is written; a null value
                // skips this and goes to the callback as is.
                if (typeMapping.IsMappedType(expression.Type) && value != null)
                    value = value.GetId();
                baseCallback!.Invoke(state, value!);
                writer.WriteEndObject();
                break;
        }
    }
    
    void Serialize(SerializationState state, NewArrayExpression expression)
    {
        var writer = state.Writer;
        writer.WriteStartObject();
        writer.WriteString(MetaType, "NewArrayExpression");
        writer.WritePropertyName(PropType);
        // Only the element type is written, e.g. int for an int[] node.
        Serialize(state, expression.Type.GetElementType()!);
        writer.WritePropertyName(PropExpressions);
        Serialize(state, expression.Expressions);
        writer.WriteEndObject();
    }

    void Serialize(SerializationState state, NewExpression expression)
    {
        var writer = state.Writer;
        writer.WriteStartObject();
        writer.WriteString(MetaType, "NewExpression");
        writer.WritePropertyName(PropArguments);
        Serialize(state, expression.Arguments);
        writer.WritePropertyName(PropConstructor);
        Serialize(state, expression.Constructor);
        // Members is non-null only for constructions that also bind members, such as anonymous
        // types; otherwise the property is left out. Each entry goes through the MemberInfo
        // writer, so only its name and declaring type appear.
        if (expression.Members != null)
        {
            writer.WritePropertyName(PropMembers);
            Serialize(state, expression.Members);
        }
        writer.WriteEndObject();
    }

    void Serialize(SerializationState state, MemberExpression expression)
    {
        // When TryEvaluate yields a value, the access is written as a ConstantExpression of the
        // member's type instead, so the value travels as data and mapped results still get the id
        // reduction.
        if (expression.TryEvaluate(out object? value))
        {
            Serialize(state, Expression.Constant(value, expression.Type));
            return;
        }

        var writer = state.Writer;

        writer.WriteStartObject();
        writer.WriteString(MetaType, "MemberExpression");
        writer.WritePropertyName(PropExpression);
        // A static member access has a null Expression, which the dispatcher writes as JSON null.
        Serialize(state, expression.Expression!);
        writer.WritePropertyName(PropMember);
        Serialize(state, expression.Member);
        writer.WriteEndObject();
    }

    void Serialize(SerializationState state, LambdaExpression expression)
    {
        var writer = state.Writer;
        writer.WriteStartObject();
        writer.WriteString(MetaType, "LambdaExpression");
        // Body is written before Parameters, so a parameter used in the body gets its full $Id
        // object inside Body; for x => x > 5 the Parameters array then holds {"$Ref": n}, where n
        // is the id written at x in Body, and a reader must meet ids in that order.
        writer.WritePropertyName(PropBody);
        Serialize(state, expression.Body);
        writer.WritePropertyName(PropParameters);
        Serialize(state, expression.Parameters);
        writer.WriteEndObject();
    }

    void Serialize(SerializationState state, ParameterExpression expression)
    {
        var writer = state.Writer;
        // The true branch writes name and type with a new $Id; the false branch writes a bare
        // {"$Ref": id} object, so repeated uses point back to one description.
        if (state.AddReference(expression, out int refId))
        {
            writer.WriteStartObject();
            writer.WriteString(MetaType, "ParameterExpression");
            writer.WriteNumber(MetaId, refId);
            writer.WriteString(PropName, expression.Name!);
            writer.WritePropertyName(PropType);
            Serialize(state, expression.Type);
            writer.WriteEndObject();
        }
        else
        {
            writer.WriteStartObject();
            writer.WriteNumber(MetaRef, refId);
            writer.WriteEndObject();
        }
    }
    
    void Serialize(SerializationState state, MethodCallExpression expression)
    {
        // Calls that TryGetQueryExpression maps to another expression are written as that
        // expression, with no MethodCallExpression wrapper.
        if (ConvertToExpressionAttribute.TryGetQueryExpression(expression, out var queryExpression)) 
        {
            Serialize(state, queryExpression);
            return;
        }

        var writer = state.Writer;

        writer.WriteStartObject();
        writer.WriteString(MetaType, "MethodCallExpression");
        writer.WritePropertyName(PropObject);
        // Static calls have a null Object, which is written as JSON null.
        Serialize(state, expression.Object!);
        writer.WritePropertyName(PropMethod);
        Serialize(state, expression.Method);
        writer.WritePropertyName(PropArguments);
        Serialize(state, expression.Arguments);
        writer.WriteEndObject();
    }
   
    void Serialize(SerializationState state, BinaryExpression expression)
    {
        var writer = state.Writer;
        writer.WriteStartObject();
        writer.WriteString(MetaType, "BinaryExpression");
        writer.WritePropertyName(PropLeft);
        Serialize(state, expression.Left);
        writer.WritePropertyName(PropRight);
        Serialize(state, expression.Right);
        writer.WritePropertyName(PropMethod);
        // Method is null for built-in operators and is then written as JSON null; it is set when
        // an operator overload is used.
        Serialize(state, expression.Method);
        writer.WriteBoolean(PropIsLiftedToNull, expression.IsLiftedToNull);
        // NodeType is written as its enum number, e.g. Equal becomes 13 and GreaterThan 15.
        writer.WriteNumber(PropExpressionType, (int)expression.NodeType);
        writer.WriteEndObject();
    }

    void Serialize(SerializationState state, UnaryExpression expression)
    {
        var writer = state.Writer;

        writer.WriteStartObject();
        writer.WriteString(MetaType, "UnaryExpression");
        writer.WritePropertyName(PropOperand);
        Serialize(state, expression.Operand);
        writer.WritePropertyName(PropMethod);
        Serialize(state, expression.Method);
        writer.WriteNumber(PropExpressionType, (int)expression.NodeType);
        // Type is needed because for a conversion such as Convert (10) the result type differs
        // from the operand's and cannot be read from it.
        writer.WritePropertyName(PropType);
        Serialize(state, expression.Type);
        writer.WriteEndObject();
    }
    
    /// <summary>
    /// This writer, the ConstructorInfo writer and the Type writer are chosen by static type
    /// through overload resolution, since all derive from MemberInfo; a value typed only as
    /// MemberInfo goes to the plain member writer.
    /// </summary>
    void Serialize(SerializationState state, MethodInfo? methodInfo)
    {
        var writer = state.Writer;
        if (methodInfo == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WriteString(PropName, methodInfo.Name);
        writer.WritePropertyName(PropDeclaringType);
        Serialize(state, methodInfo.DeclaringType);
        writer.WritePropertyName(PropParameterTypes);
        // Parameter types tell apart same-named overloads; on a constructed generic method they
        // are already substituted, so Queryable.Where<Person> writes IQueryable`1 with Person as
        // its argument, plus GenericArguments [Person].
        Serialize(state, methodInfo.GetParameters().Select(x => x.ParameterType));
        if (methodInfo.IsGenericMethod)
        {
            writer.WritePropertyName(PropGenericArguments);
            Serialize(state, methodInfo.GetGenericArguments());
        }
        writer.WriteEndObject();
    }

    /// <summary>
    /// Writes only name and declaring type, enough to look a field or property up by name.
    /// </summary>
    void Serialize(SerializationState state, MemberInfo? member)
    {
        var writer = state.Writer;
        if (member == null)
        {
            writer.WriteNullValue();
            return;
        }
        
        writer.WriteStartObject();
        writer.WriteString(PropName, member.Name);
        writer.WritePropertyName(PropDeclaringType);
        Serialize(state, member.DeclaringType);
        writer.WriteEndObject();
    }
    
    void Serialize(SerializationState state, ConstructorInfo? constructor)
    {
        var writer = state.Writer;
        if (constructor == null)
        {
            writer.WriteNullValue();
            return;
        }
        
        // No name is written, since instance constructors all share one; declaring type plus
        // parameter types select the constructor.
        writer.WriteStartObject();
        writer.WritePropertyName(PropDeclaringType);
        Serialize(state, constructor.DeclaringType);
        writer.WritePropertyName(PropParameterTypes);
        Serialize(state, constructor.GetParameters().Select(x => x.ParameterType));
        writer.WriteEndObject();
    }

    void Serialize(SerializationState state, Type? type)
    {
        var writer = state.Writer;
        
        if (type == null)
        {
            writer.WriteNullValue();
            return;
        }
        
        writer.WriteStartObject();
        // The object is opened before the lookup, so both branches share it and the closing
        // WriteEndObject; the full branch adds name, namespace and the assembly's simple name.
        if (state.AddReference(type, out int refId))
        {
            writer.WriteNumber(MetaId, refId);
            writer.WriteString(PropName, type.Name);
            writer.WriteString(PropNamespace, type.Namespace!);
            writer.WriteString(PropAssembly, type.Assembly.GetName().Name!);
            // Generic arguments are written recursively, e.g. List<int> as Name List`1 with
            // GenericArguments [Int32]; for an array the element type uses the same property, e.g.
            // Int32[] with [Int32].
            if (type.IsGenericType)
            {
                writer.WritePropertyName(PropGenericArguments);
                Serialize(state, type.GetGenericArguments());
            }
            else if (type.IsArray)
            {
                writer.WritePropertyName(PropGenericArguments);
                Serialize(state, new[] { type.GetElementType()! });
            }
        }
        else
            writer.WriteNumber(MetaRef, refId);
        writer.WriteEndObject();
    }
    
    /// <summary>
    /// These collection writers emit JSON arrays in enumeration order, and an empty sequence gives
    /// [].
    /// </summary>
    void Serialize(SerializationState state, IEnumerable<Expression> expressions)
    {
        var writer = state.Writer;
        writer.WriteStartArray();
        foreach (var expr in expressions)
            Serialize(state, expr);
        writer.WriteEndArray();
    }

    void Serialize(SerializationState state, IEnumerable<Type> types)
    {
        var writer = state.Writer;
        writer.WriteStartArray();
        foreach (var type in types)
            Serialize(state, type);
        writer.WriteEndArray();
    }

    void Serialize(SerializationState state, IEnumerable<MemberInfo?> members)
    {
        var writer = state.Writer;
        writer.WriteStartArray();
        foreach (var member in members)
            Serialize(state, member);
        writer.WriteEndArray();
    }
}
