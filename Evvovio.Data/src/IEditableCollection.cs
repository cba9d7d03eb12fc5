using System.Collections;

namespace Evvovio.Data;

/// <summary>
/// A collection that can be changed without knowing its item type.
/// </summary>
public interface IEditableCollection : IEnumerable
{
    void Add(object item);

    bool Remove(object item);

    bool Contains(object item);
}
