using System;
using System.Collections;
using System.Reflection;
using System.Xml.Linq;

namespace Evvovio.BusinessModel.Serialization
{
  /// <summary>
  /// Erzeugt das Element eines Objekts an Stelle des Standardelements und hängt es selbst an.
  /// </summary>
  public delegate XElement TypeHandler(Type type, object item, XElement xml);
}
