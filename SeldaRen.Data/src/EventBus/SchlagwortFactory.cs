using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Evvovio.BusinessModel;
using Evvovio.Data;

namespace SeldaRen.Data.EventBus;

/// <summary>
/// Creates and finds the keyword rows of one keyword type for their owner entity.
/// </summary>
public class SchlagwortFactory
{
	private static readonly MethodInfo CreateMethod = typeof(IDataContext).GetMethod(nameof(IDataContext.Create))!;

	public SchlagwortFactory(Type schlagwortType, PropertyInfo ownerProperty)
	{
		SchlagwortType = schlagwortType;
		OwnerProperty = ownerProperty;
	}

	/// <summary>
	/// Gets the keyword interface, e.g. IPersonSchlagwort.
	/// </summary>
	public Type SchlagwortType { get; }

	/// <summary>
	/// Gets the keyword's property that refers to its owner, e.g. IPersonSchlagwort.Person.
	/// </summary>
	public PropertyInfo OwnerProperty { get; }

	/// <summary>
	/// Creates a keyword row of the owner in the context.
	/// </summary>
	public ISchlagwort Create(IDataContext dataContext, object owner, string schlagwort, string feldname)
	{
		var result = (ISchlagwort)CreateMethod.MakeGenericMethod(SchlagwortType).Invoke(dataContext, null)!;
		OwnerProperty.SetValue(result, owner);
		result.Schlagwort = schlagwort;
		result.Feldname = feldname;
		return result;
	}

	/// <summary>
	/// Queries the stored keyword rows of the owner.
	/// </summary>
	public IQueryable GetSchlagwörter(IDataContext dataContext, object owner)
	{
		var parameter = Expression.Parameter(SchlagwortType, "x");
		var predicate = Expression.Lambda(
			Expression.Equal(Expression.Property(parameter, OwnerProperty), Expression.Constant(owner, OwnerProperty.PropertyType)),
			parameter);
		var query = dataContext.Query(SchlagwortType);
		return query.Provider.CreateQuery(Expression.Call(typeof(Queryable), nameof(Queryable.Where), new[] { SchlagwortType }, query.Expression, predicate));
	}
}
