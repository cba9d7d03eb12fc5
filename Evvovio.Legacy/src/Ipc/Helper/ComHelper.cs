using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Evvovio.Legacy.Ipc.Helper
{
    public static class ComHelper
    {
        /// <summary>
        /// The interfaces an object implements. A COM object tells only on being asked (QueryInterface),
        /// so it is asked for each interface of this library.
        /// </summary>
        public static IEnumerable<Type> GetImplementedTypesOfComObject(object comObject)
        {
            return Marshal.IsComObject(comObject)
                ? typeof(ComHelper).Assembly.GetTypes().Where(t => t.IsInterface && t.IsInstanceOfType(comObject))
                : comObject.GetType().GetInterfaces();
        }
    }
}
