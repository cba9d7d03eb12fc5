/*
 * Compiles C# source text with Roslyn scripting into predicates. The script must evaluate to a
 * Func<T, bool>, and it is compiled with T's assembly plus the assemblies in References and the
 * namespaces in Imports at the time of the call. The object-typed overloads wrap the typed
 * predicate, and the one taking a Type reaches the generic method through reflection.
 */
using System.Reflection;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;

namespace Evvovio.Security;

/// <summary>
/// Creates predicate Funcs by compiling predicate code.
/// </summary>
internal class PredicateBuilder : IPredicateBuilder
{
    public IList<string> Imports { get; } = new List<string>();

    public IList<Assembly> References { get; } = new List<Assembly>();

    public async Task<Func<T, bool>> CreateGenericPredicateAsync<T>(string code) {
        var opts = ScriptOptions.Default
            .WithOptimizationLevel(Microsoft.CodeAnalysis.OptimizationLevel.Release)
            .WithReferences(typeof(T).Assembly);
        foreach(var reference in this.References) {
            opts = opts.AddReferences(reference);
        }
        foreach(var import in this.Imports) {
            opts = opts.AddImports(import);
        }
        return await CSharpScript
            .EvaluateAsync<Func<T, bool>>(code, opts)
            .ConfigureAwait(false);
    }

    public async Task<Func<object, bool>> CreatePredicateAsync<T>(string code) {
        var predicate = await CreateGenericPredicateAsync<T>(code).ConfigureAwait(false);
        // The cast throws InvalidCastException when the item is not a T.
        return (x) => predicate((T)x);
    }

    /// <summary>
    /// Single finds exactly one public generic method with this name; adding another generic
    /// overload would make it throw.
    /// </summary>
    private static readonly MethodInfo CreatePredicateAsyncMethod = typeof(PredicateBuilder)
        .GetMethods()
        .Single(x => x.IsGenericMethod && x.Name == nameof(CreatePredicateAsync));

    public Task<Func<object, bool>> CreatePredicateAsync(string code, Type type) {
        var method = CreatePredicateAsyncMethod.MakeGenericMethod(type);
        return (Task<Func<object, bool>>)method.Invoke(this, new[] { code })!;
    }

}
