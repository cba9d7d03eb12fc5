namespace Evvovio.UI.Wpf.Extensions;

using System.Windows.Threading;

/// <summary>
/// Helpers for working with dispatcher operations.
/// </summary>
public static class DispatcherOperationExtensions
{
    #region Methoden

    /// <summary>
    /// Note: Does nothing, but should be used to clear warning CS4014 in a correct manner.
    /// </summary>
    /// <param name="dispatcherOperation"></param>
    public static void DoNotAwait(this DispatcherOperation dispatcherOperation)
    {
    }
    #endregion
}
