using System;
using System.Collections;
using System.Reflection;
using System.Xml.Linq;

namespace Evvovio.BusinessModel.Serialization
{
  /// <summary>
  /// Erzeugt das Element einer Auflistung; mit doIterate = false schreibt der Handler die Einträge selbst.
  /// </summary>
  public delegate XElement EnumerablePropertyHandler(PropertyInfo property, object item, IEnumerable items, XElement xml, out bool doIterate);
}
