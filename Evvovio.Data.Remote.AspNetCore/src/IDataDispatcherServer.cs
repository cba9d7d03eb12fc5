using System;
using System.Collections.Generic;

namespace Evvovio.Data.Remote.AspNetCore
{
    /// <summary>
    /// Turns saved changes of the dispatched types into data dispatcher messages.
    /// </summary>
    public interface IDataDispatcherServer
    {
        ICollection<Type> DispatchedTypes { get; }

        void StartDispatching();

        void StopDispatching();
    }
}
