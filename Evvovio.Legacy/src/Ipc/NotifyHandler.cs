/*
 * Signature of ITwoWayIpc.Notify handlers, which take the received message text.
 */
namespace Evvovio.Legacy.Ipc
{
    public delegate void NotifyHandler(string message);
}
