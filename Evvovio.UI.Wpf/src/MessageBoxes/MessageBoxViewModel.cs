/*
 * Holds the state behind a message box window. The caller sets the message, caption, icon, button
 * set and default result, and the view binds to them. Buttons are built lazily as WPF Button
 * objects from the chosen MessageBoxButton value. Each click stores its MessageBoxResult in Result
 * and asks the views to close. The default result is checked only while buttons are built, so it
 * must be set before ButtonsCollection is first read.
 */
namespace Evvovio.UI.Wpf.MessageBoxes;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Core.Localization;
using Microsoft.Extensions.DependencyInjection;
using ViewModels;

public class MessageBoxViewModel : WindowViewModelBase
{
    #region Felder

    private static readonly ILocalizationService Localizer = Evvovio.UI.Wpf.Localization.Localizer.Instance;

    private readonly MessageBoxIconService messageBoxIconService;

    private string message  = String.Empty;
    private string caption  = String.Empty;

    private MessageBoxButton                       buttons;
    /// <summary>
    /// Cached buttons; null means the next read of ButtonsCollection builds them again.
    /// </summary>
    private IEnumerable<Button>?                   buttonsCollection;
    private MessageBoxImage                        icon;
    private MessageBoxResult                       defaultResult;
    /// <summary>
    /// Set only while the button matching DefaultResult is generated; otherwise it stays null.
    /// </summary>
    private UIElement?                             defaultFocusedButton;

    #endregion

    #region Konstruktoren

    ///  <inheritdoc/>
    public MessageBoxViewModel(IServiceProvider serviceProvider)
        : base(serviceProvider)
    {
        // Resolved as its concrete type, which AddWpfServices registers as a singleton.
        messageBoxIconService = serviceProvider.GetRequiredService<MessageBoxIconService>();
    }
    #endregion


    #region Eigenschaften

    public string Message
    {
        get => message;
        set
        {
            if (value != message)
            {
                message = value;

                OnPropertyChanged(nameof(Message));
            }
        }
    }

    public string Caption
    {
        get => caption;
        set
        {
            if (value != caption)
            {
                caption = value;

                OnPropertyChanged(nameof(Caption));
            }
        }
    }

    public MessageBoxButton Buttons
    {
        get => buttons;
        set
        {
            if (value != buttons)
            {
                buttons = value;

                OnPropertyChanged(nameof(Buttons));

                // Dropping the cache makes the next read create buttons for the new set, and the
                // notification makes the view read it.
                buttonsCollection = null;

                OnPropertyChanged(nameof(ButtonsCollection));
            }
        }
    }

    public IEnumerable<Button> ButtonsCollection => buttonsCollection ??= MessageBoxButtonsToWpfButton(Buttons);

    public MessageBoxImage Icon
    {
        get => icon;
        set
        {
            if (value != icon)
            {
                icon = value;

                OnPropertyChanged(nameof(Icon));
                // IconAsImage is derived from icon, so it is notified as well.
                OnPropertyChanged(nameof(IconAsImage));
            }
        }
    }

    public MessageBoxResult DefaultResult
    {
        get => defaultResult;
        set
        {
            if (value != defaultResult)
            {
                defaultResult = value;

                OnPropertyChanged(nameof(DefaultResult));
            }
        }
    }

    /// <summary>
    /// Computed on each read, not cached.
    /// </summary>
    public ImageSource? IconAsImage => messageBoxIconService.GetImageSourceForMessageBoxImage(icon);

    public MessageBoxResult Result { get; private set; }

    public UIElement? DefaultFocusedButton
    {
        // If no button matched DefaultResult, the first generated button is used. Reading this
        // also builds the buttons if they do not exist yet.
        get => defaultFocusedButton ?? ButtonsCollection.FirstOrDefault();
        private set
        {
            if (value != defaultFocusedButton)
            {
                defaultFocusedButton = value;

                OnPropertyChanged(nameof(DefaultFocusedButton));
            }
        }
    }
    #endregion

    #region Methoden

    /// <inheritdoc/> 
    public override void OnViewClosed()
    {
        base.OnViewClosed();

        // If the message box was closed without selecting an button, return MessageBoxResult.Cancel
        if (Result == MessageBoxResult.None)
        {
            Result = MessageBoxResult.Cancel;
        }
    }

    private IEnumerable<Button> MessageBoxButtonsToWpfButton(MessageBoxButton messageBoxButtons)
    {
        var buttons = new List<Button>();

        // Buttons are added in the fixed order OK, Yes, No, Cancel. So YesNoCancel gives Yes, No,
        // Cancel, and OK gives a single button.
        if (messageBoxButtons is MessageBoxButton.OK or MessageBoxButton.OKCancel)
        {
            // The underscore marks the access key for string content, so Alt with the first letter
            // presses the button; the text is localized first.
            var button = GenerateButton(Localizer.Localize("_OK"), MessageBoxResult.OK);

            buttons.Add(button);
        }

        if (messageBoxButtons is MessageBoxButton.YesNoCancel or MessageBoxButton.YesNo)
        {
            var button = GenerateButton(Localizer.Localize("_Ja"), MessageBoxResult.Yes);

            buttons.Add(button);
        }

        if (messageBoxButtons is MessageBoxButton.YesNoCancel or MessageBoxButton.YesNo)
        {
            var button = GenerateButton(Localizer.Localize("_Nein"), MessageBoxResult.No);

            buttons.Add(button);
        }

        if (messageBoxButtons is MessageBoxButton.OKCancel or MessageBoxButton.YesNoCancel)
        {
            var button = GenerateButton(Localizer.Localize("_Abbrechen"), MessageBoxResult.Cancel);

            // IsCancel lets Escape press this button, so Escape yields Cancel through the same
            // click handler.
            button.IsCancel = true;

            buttons.Add(button);
        }

        return buttons;
    }

    private Button GenerateButton(string content, MessageBoxResult result)
    {
        var button = new Button { Content = content };

        button.Click += (_, _) =>
                        {
                            // Set before the close request, so the chosen result is in place by
                            // the time the view closes.
                            Result = result;

                            RequestClosingOfViews();
                        };

        // Only the button whose result equals DefaultResult becomes the default; with None, none
        // of them does.
        if (DefaultResult == result)
        {
            button.IsDefault = true;

            // The field is written directly, so no DefaultFocusedButton change notification is
            // raised.
            defaultFocusedButton = button;
        }

        return button;
    }
    #endregion
}
