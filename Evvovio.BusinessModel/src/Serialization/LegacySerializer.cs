/*
 * Turns an object graph into an XML string by walking public instance properties through
 * reflection. Callers register name mappings and handlers first, and Serialize then consults these
 * instance dictionaries throughout one recursive walk. AddTypePropertiesToXml gives entity types
 * their own element, descends into owned generic collections, writes interface-typed properties
 * either as an Id attribute or as nested content, and turns remaining values into attributes
 * formatted with German culture. A shared set of already seen objects stops cycles and repeated
 * output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;

using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel.Serialization
{
  public class LegacySerializer : ILegacySerializer
  {
    private static readonly ILocalizationService Localizer = Evvovio.BusinessModel.Localization.Localizer.Instance;

    /// <summary>
    /// Renames the attribute or element written for a property; for an interface-typed property,
    /// having an entry here also switches output to an Id reference instead of nested content.
    /// </summary>
    private readonly Dictionary<PropertyInfo, string> propertyMappings = new Dictionary<PropertyInfo, string>();
    private readonly Dictionary<Type, string> typeMappings = new Dictionary<Type, string>();
    /// <summary>
    /// Keyed by the entity interface that GetXmlElementForType resolves, not by the concrete class.
    /// </summary>
    private readonly Dictionary<Type, TypeHandler> typeHandlers = new Dictionary<Type, TypeHandler>();
    private readonly Dictionary<PropertyInfo, InterfacePropertyHandler> interfacePropertyHandlers = new Dictionary<PropertyInfo, InterfacePropertyHandler>();
    private readonly Dictionary<PropertyInfo, EnumerablePropertyHandler> enumerablePropertyHandlers = new Dictionary<PropertyInfo, EnumerablePropertyHandler>();
    private readonly Dictionary<PropertyInfo, ValuePropertyHandler> valuePropertyHandlers = new Dictionary<PropertyInfo, ValuePropertyHandler>();

    public void RegisterPropertyMapping<T>(Expression<Func<T, object>> expression, string attributeName)
    {
      ArgumentGuard.ThrowIfNull(expression, "expression");
      ArgumentGuard.ThrowIfNull(attributeName, "attributeName");

      // Dictionary.Add throws if the same property is registered twice.
      this.propertyMappings.Add(LegacySerializer.GetPropertyInfoFromExpression(expression), attributeName);
    }

    public void RegisterTypeMapping<T>(string typeName)
    {
      // TryAdd lets a duplicate report the mapping already stored for the type.
      if (!this.typeMappings.TryAdd(typeof(T), typeName))
      {
        throw new ArgumentException(LegacySerializer.Localizer.Localize("A type mapping for {0} already exists: {1}", typeof(T).Name, this.typeMappings[typeof(T)]));
      }
    }

    public void RegisterEnumerablePropertyHandler<T>(Expression<Func<T, object>> expression, EnumerablePropertyHandler handler)
    {
      ArgumentGuard.ThrowIfNull(expression, "expression");
      ArgumentGuard.ThrowIfNull(handler, "handler");

      this.enumerablePropertyHandlers.Add(LegacySerializer.GetPropertyInfoFromExpression(expression), handler);
    }

    public void RegisterInterfacePropertyHandler<T>(Expression<Func<T, object>> expression, InterfacePropertyHandler handler)
    {
      ArgumentGuard.ThrowIfNull(expression, "expression");
      ArgumentGuard.ThrowIfNull(handler, "handler");

      this.interfacePropertyHandlers.Add(LegacySerializer.GetPropertyInfoFromExpression(expression), handler);
    }

    public void RegisterTypeHandler<T>(TypeHandler handler)
    {
      ArgumentGuard.ThrowIfNull(handler, "handler");
      
      this.typeHandlers.Add(typeof(T), handler);
    }

    public void RegisterValuePropertyHandler<T>(Expression<Func<T, object>> expression, ValuePropertyHandler handler)
    {
      ArgumentGuard.ThrowIfNull(expression, "expression");
      ArgumentGuard.ThrowIfNull(handler, "handler");

      this.valuePropertyHandlers.Add(LegacySerializer.GetPropertyInfoFromExpression(expression), handler);
    }

    public string Serialize<T>(T item)
    {
      ArgumentGuard.ThrowIfNull(item, "item");
      return this.Serialize(item, typeof(T));
    }

    public string Serialize(object item, Type itemType)
    {
      ArgumentGuard.ThrowIfNull(item, "item");
      ArgumentGuard.ThrowIfNull(itemType, "itemType");

      // Temporary wrapper root; only its first child is returned, so when nothing adds a child
      // element (for example a non-entity item with only value properties, which land as wrapper
      // attributes) First throws.
      XElement xml = new XElement("SerialisationResult");
      this.AddTypePropertiesToXml(itemType, item, xml, new HashSet<object>());

      return xml.Elements().First().ToString();
    }

    private static PropertyInfo GetPropertyInfoFromExpression<T>(Expression<Func<T, object>> expression)
    {
      Expression expressionBody = expression.Body;

      MemberExpression memberExpression;
      // Lambdas over value-typed properties are compiled with a boxing Convert node around the
      // member access, so that node is unwrapped first.
      if (expressionBody is UnaryExpression unaryExpression)
      {
        memberExpression = unaryExpression.Operand as MemberExpression;
      }
      else
      {
        memberExpression = expressionBody as MemberExpression;
      }

      if (memberExpression == null)
      {
        throw new ArgumentException(LegacySerializer.Localizer.Localize("The expression doesn't indicate a valid property. [ {0} ]", expression));
      }

      // The cast throws if the member is a field rather than a property.
      return (PropertyInfo)memberExpression.Member;
    }

    private XElement GetXmlElementForType(Type type, object item, XElement xml)
    {
      XElement result;
      // A type counts as an entity if it, or any interface it implements, carries EntityAttribute.
      if (type.HasAttribute<EntityAttribute>() || type.GetInterfaces().Any(x => x.HasAttribute<EntityAttribute>()))
      {
        // For a class, its first entity-marked interface becomes the key for mappings and
        // handlers.
        Type targetType = type.IsInterface ? type : type.GetInterfaces().First(x => x.HasAttribute<EntityAttribute>());
        if (!this.typeMappings.TryGetValue(targetType, out string elementMap))
        {
          string className = targetType.Name;
          // Default name drops the first character, so an interface named IOrder yields the
          // element "Order".
          elementMap = className.Substring(1, className.Length - 1);
        }

        if (this.typeHandlers.TryGetValue(targetType, out TypeHandler handler))
        {
          // The handler must attach whatever element it returns itself; nothing is added to xml
          // here.
          result = handler(type, item, xml);
        }
        else
        {
          result = new XElement(elementMap);
          xml.Add(result);
        }
      }
      else
      {
        // Non-entity types write their properties straight into the parent element.
        result = xml;
      }

      return result;
    }

    private void AddTypePropertiesToXml(Type type, object item, XElement xml, ISet<object> serializedObjects)
    {
      // HashSet.Add returns false for an object already seen, which ends recursion on cycles and
      // shared references.
      if ((item == null) || !serializedObjects.Add(item))
      {
        return;
      }

      XElement element = this.GetXmlElementForType(type, item, xml);
      // Interfaces are included because GetProperties on an interface does not return members of
      // the interfaces it extends.
      foreach (PropertyInfo property in type.GetInterfaces().Union(new[] {type}).SelectMany(i => i.GetProperties(BindingFlags.Instance | BindingFlags.Public)))
      {
        if (property.PropertyType.IsGenericEnumerable())
        {
          this.AddEnumerablePropertyToXml(property, item, element, serializedObjects);
        }
        else if (property.PropertyType.IsInterface)
        {
          // Parent-marked properties are skipped so the walk does not climb back to the owning
          // object.
          if (!property.HasAttribute<ParentAttribute>())
          {
            this.AddInterfacePropertyToXml(property, item, element, serializedObjects);
          }
        }
        else
        {
          // Value handlers take over only for properties that are neither collections nor
          // interfaces.
          if (this.valuePropertyHandlers.TryGetValue(property, out ValuePropertyHandler handler))
          {
            handler(property, item, element);
          }
          else
          {
            this.AddPropertyValueToXml(property, item, element);
          }
        }
      }
    }

    private void AddEnumerablePropertyToXml(PropertyInfo property, object item, XElement xml, ISet<object> serializedObjects)
    {
      MemberMetadataAttribute memberMetadataAttribute = property.GetCustomAttribute<MemberMetadataAttribute>();
      // Only collections whose metadata marks the property as owner are serialized; references to
      // collections owned elsewhere are left out.
      if ((memberMetadataAttribute == null) || !memberMetadataAttribute.IsOwner)
      {
        return;
      }

      if (!this.propertyMappings.TryGetValue(property, out string elementMap))
      {
        elementMap = property.Name;
      }

      IEnumerable enumerable = (IEnumerable)property.GetValue(item);
      if (enumerable == null)
      {
        return;
      }

      XElement element;
      bool doIterate = true;
      // A handler may return a different container and set doIterate to false to write the items
      // itself.
      if (this.enumerablePropertyHandlers.TryGetValue(property, out EnumerablePropertyHandler handler))
      {
        element = handler(property, item, enumerable, xml, out doIterate);
      }
      else
      {
        element = new XElement(elementMap);
        xml.Add(element);
      }

      if (doIterate)
      {
        foreach (object value in enumerable)
        {
          // Items are walked with the declared element type, e.g. IList<IOrderLine> gives
          // IOrderLine, so only properties visible through that type are written.
          Type targetType = property.PropertyType.GetGenericArguments()[0];
          this.AddTypePropertiesToXml(targetType, value, element, serializedObjects);
        }
      }
    }

    private void AddInterfacePropertyToXml(PropertyInfo property, object item, XElement xml, ISet<object> serializedObjects)
    {
      // A mapped interface property is written as a reference: one attribute holding the
      // referenced object's Id, with no nested content.
      if (this.propertyMappings.TryGetValue(property, out string elementMap))
      {
        // Matches a property named Id in any letter case.
        PropertyInfo idProperty = property.PropertyType.GetProperties().SingleOrDefault(x => x.Name.Equals("Id", StringComparison.OrdinalIgnoreCase));
        object referencedItem = property.GetValue(item);
        if(referencedItem != null)
        {
          xml.SetAttributeValue(elementMap, idProperty.GetValue(referencedItem));
        }
      }
      else
      {
        XElement element = xml;
        bool doIterate = true;
        if (this.interfacePropertyHandlers.TryGetValue(property, out InterfacePropertyHandler handler))
        {
          // The handler can redirect the nested output into another element or suppress it via
          // doIterate.
          element = handler(property, item, xml, out doIterate);
        }

        if (doIterate)
        {
          // A null property value is dropped by the null check at the start of
          // AddTypePropertiesToXml.
          this.AddTypePropertiesToXml(property.PropertyType, property.GetValue(item), element, serializedObjects);
        }
      }
    }

    private void AddPropertyValueToXml(PropertyInfo property, object item, XElement xml)
    {
      if (!this.propertyMappings.TryGetValue(property, out string attributeMap))
      {
        attributeMap = property.Name;
      }

      object value = property.GetValue(item);
      // German culture writes a comma as decimal separator, so 1234.5 becomes "1234,5".
      CultureInfo culture = new CultureInfo("de");
      object formattedValue;
      switch (value)
      {
        case DateTime dateTime:
          formattedValue = LegacyFormatter.Format(dateTime);
          break;
        case double doubleValue:
          formattedValue = doubleValue.ToString(culture);
          break;
        case decimal decimalValue:
          formattedValue = decimalValue.ToString(culture);
          break;
        case Enum _:
          // Enums are written as their underlying number, e.g. a member with value 2 becomes 2
          // rather than its name.
          formattedValue = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), culture);
          break;
        case TimeSpan timeSpan:
          formattedValue = LegacyFormatter.Format(timeSpan);
          break;
        default:
          // A null value here makes SetAttributeValue remove the attribute, so null properties
          // produce no attribute.
          formattedValue = value;
          break;
      }

      xml.SetAttributeValue(attributeMap, formattedValue);
    }
  }
}
