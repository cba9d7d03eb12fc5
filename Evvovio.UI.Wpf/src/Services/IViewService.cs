/*
 * Register pairs a view model type with a window type. The other calls create a window for a view
 * model instance or show it, either modeless or as a dialog. WindowCreated reports each created
 * window, and its value may be null.
 */
using System.Windows;
using Evvovio.Core;
using Evvovio.UI.Wpf.ViewModels;

namespace Evvovio.UI.Wpf.Services;

/// <summary>
/// Opens the window that belongs to a view model.
/// </summary>
public interface IViewService
{
    event EventHandler<ValueEventArgs<Window?>>? WindowCreated;

    Window GetWindowForViewModel(WindowViewModelBase viewModel);

    void ShowWindowForViewModel(WindowViewModelBase viewModel);

    void ShowWindowDialogForViewModel(WindowViewModelBase viewModel);

    void Register<TViewModel, TWindow>()
        where TViewModel : WindowViewModelBase
        where TWindow : Window;
}
