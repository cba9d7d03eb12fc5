/*
 * Adds to a dispatcher server each type in an assembly whose EntityAttribute marks it as cached or
 * dispatched, together with those of its interfaces that carry EntityAttribute, so saved objects
 * match by class or by interface.
 */
using Evvovio.Core;
using Evvovio.Metadata.Attributes;
using System.Linq;
using System.Reflection;

namespace Evvovio.Data.Remote.AspNetCore
{
    public static class DataDispatcherServerExtensions
    {
        public static void AddTypes(this IDataDispatcherServer dataDispatcherServer, Assembly assembly)
        {
            dataDispatcherServer.ThrowIfNull(nameof(dataDispatcherServer));
            assembly.ThrowIfNull(nameof(assembly));

            // GetTypes throws ReflectionTypeLoadException when some type in the assembly cannot be
            // loaded.
            foreach (var definedType in assembly.GetTypes())
            {
                var entityAttrib = definedType.GetCustomAttribute<EntityAttribute>();
                // Types without the attribute, or with neither flag set, are skipped; with
                // DataDispatcherServer the target is a HashSet, so an interface shared by several
                // classes is stored only once.
                if (entityAttrib != null && (entityAttrib.IsCached || entityAttrib.IsDispatched))
                {
                    dataDispatcherServer.DispatchedTypes.Add(definedType);
                    foreach (var item in definedType.GetInterfaces().Where(x => x.IsDefined(typeof(EntityAttribute))))
                    {
                        dataDispatcherServer.DispatchedTypes.Add(item);
                    }
                }
            }
        }
    }
}
