/*
 * Shows modal message boxes through the view service and lets subscribers replace the exception
 * message box. An exception first goes to the CustomExceptionMessageBox handlers on the UI thread.
 * If no handler marks it handled, it becomes a localized error text and is shown like any other
 * message. Each message becomes a MessageBoxViewModel whose window is shown as a dialog through
 * IViewService, and the result is read back once the dialog has closed.
 */
using System.Windows;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.UI.Wpf.MessageBoxes;
using Microsoft.Extensions.DependencyInjection;

namespace Evvovio.UI.Wpf.Services;

/// <summary>
/// Of these properties, MessageBoxService reads back only Handled after the handlers have run.
/// </summary>
public class MessageBoxEventArgs : EventArgs
{
    public MessageBoxEventArgs(Exception exception)
        => ExceptionToDisplay = exception;

    public string Caption { get; set; } = string.Empty;

    public MessageBoxImage Icon { get; set; }

    public MessageBoxResult DefaultResult { get; set; }

    public string Message { get; set; } = string.Empty;

    public MessageBoxButton Button { get; set; }

    public Exception ExceptionToDisplay { get; set; }

    public bool Handled { get; set; }
}

public class MessageBoxService : IMessageBoxService
{
    private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;
    private readonly IServiceProvider serviceProvider;
    private readonly IViewService viewService;

    public MessageBoxService(IServiceProvider serviceProvider)
    {
        serviceProvider.ThrowIfNull(nameof(serviceProvider));

        this.serviceProvider = serviceProvider;

        // The view service is resolved once here, so it must be registered with the provider
        // before this service is created.
        viewService = serviceProvider.GetRequiredService<IViewService>();
    }

    public event EventHandler<MessageBoxEventArgs>? CustomExceptionMessageBox;

    public MessageBoxResult ShowExceptionMessageBox(Exception exception, string message = "", string caption = "", MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.Error,
        MessageBoxResult defaultResult = MessageBoxResult.OK)
    {
        exception.ThrowIfNull(nameof(exception));
        // Copying the delegate to a local keeps the null check and the call on the same set of
        // handlers, even if subscribers change in between.
        EventHandler<MessageBoxEventArgs>? raiseEvent = CustomExceptionMessageBox;

        if (raiseEvent is not null)
        {
            MessageBoxEventArgs eventArgs = new(exception)
            {
                Message = message,
                Caption = caption,
                Icon = icon,
                Button = buttons,
                DefaultResult = defaultResult
            };

            // Dispatcher.Invoke runs the handlers on the UI thread and blocks until they finish,
            // so Handled is final when it is checked below.
            Application.Current.Dispatcher.Invoke(delegate
            {
                raiseEvent(this, eventArgs);
            });

            if (eventArgs.Handled)
            {
                // None tells the caller that a handler took over and no box was shown.
                return MessageBoxResult.None;
            }
        }

        // The exception's message is placed before the optional extra message in the localized
        // error format.
        return ShowMessageBox(Localizer.Localize("Error: {0}{1}", exception.Message, message), caption, buttons, icon, defaultResult);
    }

    public MessageBoxResult ShowMessageBox(string message, string caption = "", MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.Information,
        MessageBoxResult defaultResult = MessageBoxResult.OK)
    {
        MessageBoxViewModel viewModel = new(serviceProvider)
        {
            Message = message,
            Caption = caption,
            Buttons = buttons,
            Icon = icon,
            DefaultResult = defaultResult
        };

        // Showing the dialog synchronously on the UI thread lets this method be called from other
        // threads, and it means Result is read only after the window has closed.
        Application.Current.Dispatcher.Invoke(delegate
        {
            viewService.ShowWindowDialogForViewModel(viewModel);
        });

        return viewModel.Result;
    }
}
