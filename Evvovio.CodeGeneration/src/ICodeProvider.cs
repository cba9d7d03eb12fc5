using System.Collections.Generic;
using System.Reflection;
using Microsoft.CodeAnalysis;

namespace Evvovio.CodeGeneration;

/// <summary>Adds a syntax tree of its own to the generated assembly.</summary>
public interface ICodeProvider
{
    SyntaxTree CreateSyntaxTree(string assemblyName, ModelDescription modelDescription);

    /// <summary>The assemblies the provided code refers to.</summary>
    IEnumerable<Assembly?> References { get; }
}
