/*
 * Code-behind of the message box window. After loading, it makes the view model's default button
 * bold and focuses it, and it closes the window when the close command runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Evvovio.UI.Wpf.ViewModels;

namespace Evvovio.UI.Wpf.MessageBoxes;

/// <summary>
/// Interaktionslogik für MessageBoxView.xaml
/// </summary>
public partial class MessageBoxView
{
    #region Konstruktoren

    public MessageBoxView()
    {
        InitializeComponent();
    }

    #endregion

    #region Methoden

    /// <inheritdoc/> 
    protected override void OnLoaded()
    {
        base.OnLoaded();

        // Invoke with Background priority waits until higher-priority work such as layout has run,
        // so the generated buttons are in place before focus is set.
        Dispatcher.Invoke(() =>
                          {
                              // DefaultFocusedButton falls back to the first button, so this
                              // matches whenever any button exists.
                              if (ViewModel is MessageBoxViewModel { DefaultFocusedButton: not null } viewModel)
                              {
                                  viewModel.DefaultFocusedButton.SetValue(FontWeightProperty, FontWeights.SemiBold);
                                  viewModel.DefaultFocusedButton.Focus();
                              }
                          },
                      DispatcherPriority.Background);
    }

    private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        Close();
    }

    #endregion
}
