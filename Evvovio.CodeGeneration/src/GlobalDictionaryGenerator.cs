using System.Collections.Generic;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Evvovio.CodeGeneration;

/// <summary>
/// Emits the static class GlobalDictionary with a Values dictionary, which hands objects that cannot be written as
/// code (such as conversion expressions) to the generated code.
/// </summary>
public class GlobalDictionaryGenerator : ICodeProvider
{
    public IEnumerable<Assembly?> References { get; } = new[] { typeof(Dictionary<,>).Assembly };

    public SyntaxTree CreateSyntaxTree(string assemblyName, ModelDescription modelDescription)
    {
        return CSharpSyntaxTree.ParseText(
            $"namespace {assemblyName} {{ public static class GlobalDictionary {{ public static System.Collections.Generic.Dictionary<string, object> Values {{ get; }} = new System.Collections.Generic.Dictionary<string, object>(); }} }}");
    }
}
