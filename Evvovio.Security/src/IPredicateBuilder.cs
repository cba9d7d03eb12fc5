namespace Evvovio.Security;

/// <summary>
/// Interface for a class building condition predicates out of string based predicate scripts.
/// </summary>
public interface IPredicateBuilder
{
    /// <summary>
    /// Creates a predicate instance from a scripted predicate.
    /// </summary>
    /// <param name="code">The string based predicate.</param>
    /// <param name="type">The type of an input object.</param>
    /// <returns>
    /// A task providing an instance of a predicate that consumes an object as input and
    /// returns true or false (as boolean) for the condition.
    /// </returns>
    Task<Func<object, bool>> CreatePredicateAsync(string code, Type type);
}
