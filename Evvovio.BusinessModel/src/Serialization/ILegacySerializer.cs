/*
 * Declares a serializer that is configured per entity type before Serialize is called. The
 * configuration covers attribute names for properties, names for types, and delegates that take
 * over the output of collection, reference and value properties.
 */
using System;
using System.Linq.Expressions;

namespace Evvovio.BusinessModel.Serialization
{
  /// <summary>
  /// Serialisiert Entitäten in das ältere XML-Format (z. B. für die Historie).
  /// </summary>
  public interface ILegacySerializer
  {
    void RegisterPropertyMapping<T>(Expression<Func<T, object>> expression, string attributeName);

    void RegisterTypeMapping<T>(string typeName);

    void RegisterEnumerablePropertyHandler<T>(Expression<Func<T, object>> expression, EnumerablePropertyHandler handler);

    void RegisterInterfacePropertyHandler<T>(Expression<Func<T, object>> expression, InterfacePropertyHandler handler);

    void RegisterValuePropertyHandler<T>(Expression<Func<T, object>> expression, ValuePropertyHandler handler);

    string Serialize(object item, Type itemType);
  }
}
