using System.Threading.Tasks;

namespace Evvovio.Data.Remote.AspNetCore
{
    /// <summary>
    /// Passes a data dispatcher message on (to SignalR clients, to the database, ...).
    /// </summary>
    public interface IDataDispatcherServerProcessor
    {
        Task Process(DataDispatcherMessage dataDispatcherMessage);
    }
}
