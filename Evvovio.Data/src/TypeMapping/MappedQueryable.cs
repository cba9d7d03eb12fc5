using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Serilog;
using Evvovio.Core.Logging;

namespace Evvovio.Data.TypeMapping;

/// <summary>
/// This class is a wrapper around a queryable (an iQueryable). It will allow the use of an abstract type for the type using a ExpressionRedirector.
/// The expression passed for the LINQ calls will be converted by the expression redirector.
/// </summary>
public class MappedQueryable<T> : IQueryable<T>, IOrderedQueryable<T>
{
  private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();
  private readonly ExpressionRedirector expressionRedirector;
  private static readonly ILocalizationService Localizer = Evvovio.Data.Localizer.Instance;
  private readonly Func<Expression, string> expressionToString;
  private MappedQueryProvider? provider;

  /// <summary>
  /// The constructor for the wrapper.
  /// </summary>
  /// <param name="wrappedQueryable">the original queryable that should be wrapped with the redirector.</param>
  /// <param name="expressionRedirector">The redirector that is used to redirect the LINQ expressions.</param>
  /// <param name="getRootQuery">Function that is used to get the root query based on the type.</param>
  /// <param name="expressionToString">Function to convert an expression into a string</param>
  /// <exception cref="ArgumentNullException">Thrown when the wrappedQueryable or the expressionRedirector is null.</exception>
  public MappedQueryable(
    IQueryable wrappedQueryable,
    ExpressionRedirector expressionRedirector,
    Func<Type, IQueryable> getRootQuery,
    Func<Expression, string> expressionToString)
      : this(
        ArgumentGuard.ThrowIfNull(wrappedQueryable, nameof(wrappedQueryable)),
        wrappedQueryable.Expression,
        expressionRedirector,
        getRootQuery,
        expressionToString)
  {
  }

  /// <summary>
  /// The constructor for the wrapper.
  /// </summary>
  /// <param name="wrappedQueryable">the original queryable that should be wrapped with the redirector.</param>
  /// <param name="expression">The original expression for the querable.</param>
  /// <param name="expressionRedirector">The redirector that is used to redirect the LINQ expressions.</param>
  /// <param name="getRootQuery">Function that is used to get the root query based on the type.</param>
  /// <param name="expressionToString">Function to convert an expression into a string</param>
  /// <exception cref="ArgumentNullException">Thrown when the wrappedQueryable, expression or the expressionRedirector is null.</exception>
  public MappedQueryable(
    IQueryable wrappedQueryable,
    Expression expression,
    ExpressionRedirector expressionRedirector,
    Func<Type, IQueryable> getRootQuery,
    Func<Expression, string> expressionToString)
  {
    ArgumentGuard.ThrowIfNull(wrappedQueryable, nameof(wrappedQueryable));
    ArgumentGuard.ThrowIfNull(expression, nameof(expression));
    ArgumentGuard.ThrowIfNull(expressionRedirector, nameof(expressionRedirector));
    ArgumentGuard.ThrowIfNull(expressionToString, nameof(expressionToString));

    this.expressionRedirector = expressionRedirector;
    ElementType = typeof(T);
    Expression = expression;
    this.expressionToString = expressionToString;
    // Convert is passed in so the provider can rebuild projected results into T.
    provider = CreateQueryProvider(
      wrappedQueryable, this.expressionRedirector, getRootQuery, this.expressionToString, Convert);
  }

  #region IQueryable

  /// <inheritdoc/>
  public Type ElementType { get; }

  /// <inheritdoc/>
  public Expression Expression { get; }

  /// <inheritdoc/>
  public IQueryProvider Provider => provider!;

  #endregion IQueryable

  protected virtual Func<IQueryable, ExpressionRedirector, Func<Type, IQueryable>, Func<Expression, string>, Func<object, object>, MappedQueryProvider>
    CreateQueryProvider =>
      (wrappedQueryable, expressionRedirector, rootQuery, expressionToString, converter)
      => new MappedQueryProvider(
        wrappedQueryable, expressionRedirector, rootQuery, expressionToString, converter);

  protected ExpressionRedirector ExpressionRedirector => expressionRedirector;

  /// <inheritdoc/>
  public IEnumerator<T> GetEnumerator()
  {
    // The stored expression stays in source types; it is redirected on each enumeration, so
    // re-enumerating converts again and may run original-queryable methods again.
    var redirectedExpression = expressionRedirector.Convert(Expression, provider!.GetRootQuery);
    return new EnumeratorWrapper(GetEnumerator(redirectedExpression), () => expressionToString(redirectedExpression));
  }

  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

  [return: NotNullIfNotNull("item")]
  protected static object? Convert(object? item)
  {
    if (item == null)
    {
      return null;
    }

    // Property values are read in reflection order and passed positionally, so T needs a
    // constructor whose parameters follow that same order, as anonymous types have.
    var values = item.GetType().GetProperties().Select(x=> x.GetValue(item)).ToArray();
    var result =  Activator.CreateInstance(typeof(T), values);
    if (result == null)
    {
      throw new InvalidOperationException(Localizer.Localize("Create Instance failed."));
    }

    return result;
  }

  private IEnumerator<T> GetEnumerator(Expression redirectedExpression)
  {
    // Generic results with interface type arguments, such as projected pairs of models, cannot be
    // cast directly and are rebuilt into T; all others are cast.
    if (typeof(T).IsGenericType && typeof(T).GetGenericArguments().Any(x => x.IsInterface))
    {
      foreach (var item in provider!.Queryable.Provider.CreateQuery(redirectedExpression))
      {
        yield return (T)Convert(item);
      }
    }
    else
    {
      foreach (var item in provider!.Queryable.Provider.CreateQuery(redirectedExpression))
      {
        yield return (T) item!;
      }
    }
  }

  private sealed class EnumeratorWrapper : IEnumerator<T>
  {
    private readonly IEnumerator<T> wrapped;
    private readonly Func<string> getExpression;

    public EnumeratorWrapper(IEnumerator<T> enumerator, Func<string> getExpression)
    {
      this.getExpression = getExpression;
      this.wrapped = enumerator;
    }

    public T Current => wrapped.Current;

    object IEnumerator.Current => Current!;

    public void Dispose() => wrapped.Dispose();

    public bool MoveNext()
    {
      try
      {
        return wrapped.MoveNext();
      }
      catch (Exception ex)
      {
        // The expression text is produced only when iteration fails, avoiding string conversion on
        // normal runs.
        var errorMessage = $"Error while iterating with expression:'{getExpression()}'";
        Log.Error(ex, errorMessage);
        // The failure is logged with the redirected expression and rethrown wrapped, keeping the
        // original as inner exception.
        throw new DataQueryException(errorMessage, ex);
      }
    }

    public void Reset() => wrapped.Reset();
  }

}
