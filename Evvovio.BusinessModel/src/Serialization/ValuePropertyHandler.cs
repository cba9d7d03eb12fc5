using System;
using System.Collections;
using System.Reflection;
using System.Xml.Linq;

namespace Evvovio.BusinessModel.Serialization
{
  /// <summary>
  /// Schreibt den Wert einer Eigenschaft an Stelle der Standardausgabe.
  /// </summary>
  public delegate void ValuePropertyHandler(PropertyInfo property, object item, XElement element);
}
