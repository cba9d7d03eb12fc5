using System.Windows;

namespace Evvovio.UI.Wpf.Services;

public interface IMessageBoxService
{
    /// <summary>
    /// Lets the host show an exception its own way; a handler that sets Handled stops the default dialog.
    /// </summary>
    event EventHandler<MessageBoxEventArgs>? CustomExceptionMessageBox;

    MessageBoxResult ShowExceptionMessageBox(Exception exception, string message = "", string caption = "", MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.Error,
        MessageBoxResult defaultResult = MessageBoxResult.OK);

    MessageBoxResult ShowMessageBox(string message, string caption = "", MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.Information,
        MessageBoxResult defaultResult = MessageBoxResult.OK);
}
