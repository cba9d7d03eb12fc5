using System;
using System.Globalization;
using System.Xml.Linq;

namespace Evvovio.Legacy.Extensions
{
    public static class XElementExtensions
    {
        /// <summary>
        /// The value of the attribute converted to <typeparamref name="T"/>; default if the attribute is missing.
        /// </summary>
        public static T GetAttributeValue<T>(this XElement element, string attributeName)
        {
            var attribute = element.Attribute(attributeName);
            if (attribute == null)
            {
                return default;
            }

            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return type.IsEnum
                ? (T)Enum.Parse(type, attribute.Value, true)
                : (T)Convert.ChangeType(attribute.Value, type, CultureInfo.InvariantCulture);
        }
    }
}
