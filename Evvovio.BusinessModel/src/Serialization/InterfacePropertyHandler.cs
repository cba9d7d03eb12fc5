using System;
using System.Collections;
using System.Reflection;
using System.Xml.Linq;

namespace Evvovio.BusinessModel.Serialization
{
  /// <summary>
  /// Liefert das Element für ein referenziertes Objekt; mit doIterate = false wird das Objekt nicht geschrieben.
  /// </summary>
  public delegate XElement InterfacePropertyHandler(PropertyInfo property, object item, XElement xml, out bool doIterate);
}
