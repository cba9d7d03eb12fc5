using System.Collections.Generic;
using System.Reflection;
using Microsoft.CodeAnalysis;

namespace Evvovio.CodeGeneration;

/// <summary>Rewrites the syntax tree of a generated entity class.</summary>
public interface IAspect
{
    SyntaxTree ApplyAspect(SyntaxTree syntaxTree, ModelDescription modelDescription);

    /// <summary>The assemblies the rewritten code refers to.</summary>
    IEnumerable<Assembly> References { get; }
}
