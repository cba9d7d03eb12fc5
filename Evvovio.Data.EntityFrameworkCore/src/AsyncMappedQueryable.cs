/*
 * Lets LINQ queries written against mapped types be enumerated and executed asynchronously through
 * an Entity Framework Core queryable. AsyncMappedQueryProvider.CreateQuery returns new
 * AsyncMappedQueryable instances, which all share one wrapped queryable, redirector, root-query
 * lookup and string formatter. Only at enumeration or async execution is the expression rewritten
 * by ExpressionRedirector.Convert with GetRootQuery and handed to the wrapped provider. Results
 * whose type does not match are cast or passed through a converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Evvovio.Core.Localization;
using Evvovio.Data.TypeMapping;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Query;

namespace Evvovio.Data.EntityFrameworkCore;

/// <summary>
/// An asynchronously mapped queryable.
/// </summary>
public sealed class AsyncMappedQueryable<T> : MappedQueryable<T>, IAsyncEnumerable<T>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="AsyncMappedQueryable{T}"/> class.
	/// </summary>
	public AsyncMappedQueryable(IQueryable wrappedQueryable, ExpressionRedirector expressionRedirector, Func<Type, IQueryable> getRootQuery, Func<Expression, string> expressionToString)
		: base(wrappedQueryable, expressionRedirector, getRootQuery, expressionToString)
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="AsyncMappedQueryable{T}"/> class.
	/// </summary>
	public AsyncMappedQueryable(IQueryable wrappedQueryable, Expression expression, ExpressionRedirector expressionRedirector, Func<Type, IQueryable> getRootQuery, Func<Expression, string> expressionToString)
		: base(wrappedQueryable, expression, expressionRedirector, getRootQuery, expressionToString)
	{
	}

	/// <summary>
	/// Gets the query provider creator.
	/// </summary>
	protected override
	Func<IQueryable, ExpressionRedirector, Func<Type, IQueryable>, Func<Expression, string>, Func<object?, object?>, MappedQueryProvider> CreateQueryProvider
		=> (wrappedQueryable, expressionRedirector, rootQuery, expressionToString, converter) => new AsyncMappedQueryProvider(wrappedQueryable, expressionRedirector, rootQuery, expressionToString, converter);

	public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default)
	{
		// The cast expects Provider to be an AsyncMappedQueryProvider, the type
		// CreateQueryProvider builds. Redirection runs eagerly here, so a Convert failure is
		// thrown by this call rather than by the first MoveNextAsync.
		var redirectedExpression = ExpressionRedirector.Convert(Expression, ((AsyncMappedQueryProvider) Provider).GetRootQuery);
		return GetAsyncEnumerator(redirectedExpression).GetAsyncEnumerator(cancellationToken);
	}

	private async IAsyncEnumerable<T> GetAsyncEnumerator(Expression redirectedExpression)
	{
		// A generic T with an interface type argument means the wrapped query's elements are not
		// T. Each element is therefore read as object and mapped through Convert.
		if (typeof(T).IsGenericType && typeof(T).GetGenericArguments().Any(x => x.IsInterface))
		{
			// The cast to IAsyncEnumerable<object> relies on the covariance of IAsyncEnumerable,
			// so it holds only for reference-type elements.
			var enumerator = ((IAsyncEnumerable<object>) ((AsyncMappedQueryProvider) Provider).Queryable.Provider.CreateQuery(redirectedExpression)).GetAsyncEnumerator();
			// await using disposes the underlying enumerator when iteration ends, also when the
			// consumer stops early or an exception escapes.
			await using ConfiguredAsyncDisposable _ = enumerator.ConfigureAwait(false);
			while (await enumerator.MoveNextAsync().ConfigureAwait(false))
				yield return (T) Convert(enumerator.Current)!;

			// This stops the direct pass-through path below from also running.
			yield break;
		}

		// Here the wrapped provider already yields T, so elements are returned unchanged.
		var asyncEnumerable = (IAsyncEnumerable<T>) ((AsyncMappedQueryProvider) Provider).Queryable.Provider.CreateQuery(redirectedExpression);
		var enumerator2 = asyncEnumerable.GetAsyncEnumerator();
		await using ConfiguredAsyncDisposable _2 = enumerator2.ConfigureAwait(false);
		while (await enumerator2.MoveNextAsync().ConfigureAwait(false))
			yield return enumerator2.Current;
	}
}

/// <summary>
/// An async mapped query provider.
/// </summary>
internal sealed class AsyncMappedQueryProvider : MappedQueryProvider, IAsyncQueryProvider
{
	private static readonly ILocalizationService Localizer = Data.EntityFrameworkCore.Localizer.Instance;

	/// <summary>
	/// Resolved once and closed over a concrete type per call in ExecuteAsync, because the result
	/// type is only known after redirection.
	/// </summary>
	private static readonly MethodInfo ExecuteAsyncFromEntityFramework = typeof(Microsoft.EntityFrameworkCore.Query.IAsyncQueryProvider).GetMethod(nameof(ExecuteAsync), BindingFlags.Instance | BindingFlags.Public)!;

	/// <summary>
	/// Initializes a new instance of the <see cref="AsyncMappedQueryProvider"/> class.
	/// </summary>
	public AsyncMappedQueryProvider(IQueryable queryable, ExpressionRedirector expressionRedirector, Func<Type, IQueryable> getRootQuery, Func<Expression, string> expressionToString, Func<object?, object?> converter)
		: base(queryable, expressionRedirector, getRootQuery, expressionToString, converter)
	{
	}

	public override IQueryable CreateQuery(Expression expression)
	{
		// Uses the first generic argument of the expression type, so IQueryable<X> yields
		// AsyncMappedQueryable<X>. A non-generic expression type makes the index throw.
		var instance = Activator.CreateInstance(typeof(AsyncMappedQueryable<>).MakeGenericType(expression.Type.GetGenericArguments()[0]), this.Queryable, expression, this.ExpressionRedirector, this.GetRootQuery, this.ExpressionToString);
		if (instance is null)
			throw new InvalidOperationException(Localizer.Localize("Instance is null."));

		return (IQueryable) instance;
	}

	public override IQueryable<TElement> CreateQuery<TElement>(Expression expression)
		=> new AsyncMappedQueryable<TElement>(this.Queryable, expression, this.ExpressionRedirector, this.GetRootQuery, this.ExpressionToString);

	public async Task<TResult> ExecuteAsync<TResult>(Expression expression, CancellationToken cancellationToken = default)
	{
		var result = await ExecuteAsync(expression, cancellationToken).ConfigureAwait(false);
		// Results are resolved in order. An exact type match is returned as is, null becomes
		// default, and a generic TResult goes through Converter. Anything else raises
		// InvalidCastException.
		if (result is TResult resultAsTResult)
			return resultAsTResult;

		if (result is null)
			return default!;

		if (typeof(TResult).IsGenericType)
			return (TResult) this.Converter(result)!;

		throw new InvalidCastException(Localizer.Localize("Type {0} cannot be casted to {1}", result.GetType().Name, typeof(TResult).FullName!));
	}

	public async Task<object?> ExecuteAsync(Expression expression, CancellationToken cancellationToken = default)
	{
		var redirectedExpression = this.ExpressionRedirector.Convert(expression, this.GetRootQuery);
		var resultType = redirectedExpression.Type;
		// EF Core's ExecuteAsync takes the task type as its type argument. An int-typed expression
		// is therefore executed as ExecuteAsync<Task<int>>.
		var taskType = typeof(Task<>).MakeGenericType(resultType);
		var efCoreExecuteAsync = ExecuteAsyncFromEntityFramework.MakeGenericMethod(taskType);
		var result = efCoreExecuteAsync.Invoke(this.Queryable.Provider, new object[] {redirectedExpression, cancellationToken});
		if (result is not Task task)
			throw new InvalidOperationException("EfCore must return a task");

		await task.ConfigureAwait(false);

		// Result is read by reflection because the task's type argument exists only at runtime.
		result = task.GetType().GetProperty("Result")!.GetValue(result);

		return result;
	}
}
