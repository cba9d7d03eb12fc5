using System.Runtime.CompilerServices;

namespace Evvovio.Data;

/// <summary>
/// Loads a navigation of an entity the first time it is read.
/// </summary>
public interface ILazyLoader
{
    void Load(object entity, [CallerMemberName] string navigationName = "");
}
