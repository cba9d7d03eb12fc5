using System;
using System.Linq;
using Evvovio.Core;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Evvovio.CodeGeneration.CSharpSyntax;

/// <summary>
/// Provides <see cref="Type" />-related extension methods.
/// </summary>
public static class TypeExtensions
{
    /// <summary>
    /// Parses the name from GetParseableName, so generic and nested types come out as valid C# type
    /// syntax.
    /// </summary>
    public static TypeSyntax GetTypeSyntax(this Type type)
    {
        ArgumentGuard.ThrowIfNull(type);

        return SyntaxFactory.ParseTypeName(type.GetParseableName());
    }

    public static NameSyntax GetNameSyntax(this Type type)
    {
        ArgumentGuard.ThrowIfNull(type);

        return SyntaxFactory.ParseName(type.GetParseableName());
    }

    /// <summary>
    /// Gets the full name of the specified type, but all generic type parameters are expanded, allowing the result to
    /// be parsed into <see cref="TypeSyntax" />.
    /// </summary>
    /// <param name="type">The type whose name should be retrieved.</param>
    /// <returns>The expanded type name.</returns>
    public static string GetParseableName(this Type type)
    {
        ArgumentGuard.ThrowIfNull(type);

        // For nested generic types the name from the generic branch still contains '+', which the
        // nested branch below then replaces.
        string typeName = type.FullName!;

        if (type.IsGenericType)
        {
            Type definition = type.GetGenericTypeDefinition();
            // The arity suffix is cut off and the arguments are expanded recursively, e.g.
            // List<int> becomes "System.Collections.Generic.List<System.Int32>".
            typeName = definition.FullName!.Remove(definition.FullName.IndexOf('`')) + "<" +
                string.Join(",", type.GetGenericArguments().Select(x => x.GetParseableName())) + ">";
        }

        if (type.IsNested)
        {
            typeName = typeName.Replace("+", ".");
        }

        return typeName;
    }

    /// <summary>
    /// Only valid for generic type definitions, because IndexOf returns -1 without a backtick and
    /// Remove(-1) throws. The arguments are inserted as given, e.g. "System.Nullable&lt;T&gt;".
    /// </summary>
    public static string MakeGenericName(this Type type, params string[] genericArguments)
    {
        ArgumentGuard.ThrowIfNull(type);

        return type.FullName!.Remove(type.FullName.IndexOf('`')) + '<' + string.Join(", ", genericArguments) + '>';
    }
}
