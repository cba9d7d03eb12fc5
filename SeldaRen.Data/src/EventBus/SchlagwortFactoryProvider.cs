using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evvovio.BusinessModel;
using Evvovio.Data.TypeMapping;

namespace SeldaRen.Data.EventBus;

/// <summary>
/// Finds, for an entity type with keyword properties, the mapped keyword type (an
/// <see cref="ISchlagwort"/> with a property of the entity type, e.g. IPersonSchlagwort.Person) and
/// provides its <see cref="SchlagwortFactory"/>.
/// </summary>
public class SchlagwortFactoryProvider
{
	private readonly ITypeMapping typeMapping;
	private readonly Dictionary<Type, SchlagwortFactory?> factories = new();

	public SchlagwortFactoryProvider(ITypeMapping typeMapping)
	{
		this.typeMapping = typeMapping;
	}

	/// <summary>
	/// Returns the factory of the keywords of the given entity interface, or null if it has none.
	/// </summary>
	public SchlagwortFactory? GetFactory(Type entityInterfaceType)
	{
		lock (factories)
		{
			if (!factories.TryGetValue(entityInterfaceType, out var factory))
			{
				factory = typeMapping.Types
					.Select(typeMapping.GetInterfaceType)
					.Where(type => type.IsInterface && typeof(ISchlagwort).IsAssignableFrom(type))
					.Select(type => (type, owner: type.GetProperties().FirstOrDefault(p => p.PropertyType == entityInterfaceType)))
					.Where(x => x.owner != null)
					.Select(x => new SchlagwortFactory(x.type, x.owner!))
					.FirstOrDefault();
				factories.Add(entityInterfaceType, factory);
			}

			return factory;
		}
	}
}
