/*
 * Maps view model types to window types, creates the window for a view model, and shows it either
 * modeless or as a dialog. Mappings come from Register or, on first use of a view model type, from
 * a naming convention that finds the window class in the view model's assembly; either way they
 * are cached. The window is built with the most specific constructor that takes the view model, or
 * else a parameterless one. It is then announced through WindowCreated and given the view model as
 * DataContext.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Windows;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Evvovio.UI.Wpf.MessageBoxes;
using Evvovio.UI.Wpf.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace Evvovio.UI.Wpf.Services;

/// <summary>
/// Provides services to open <see cref="Window" />s for <see cref="ViewModel" />s.
/// </summary>
public class ViewService : IViewService
{
    private readonly IServiceProvider serviceProvider;

    /// <summary>
    /// Keyed by the exact runtime type of the view model. Because of TryAdd, the first mapping for
    /// a type wins, whether it came from Register or from the naming convention.
    /// </summary>
    private readonly ConcurrentDictionary<Type, Type> viewModelToWindowMapping = new();
    private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;
    private static readonly Serilog.ILogger Log = Serilog.Log.Logger.ForCurrentClass();

    /// <summary>
    /// Initializes a new instance of the <see cref="ViewService" /> class.
    /// </summary>
    public ViewService(IServiceProvider serviceProvider) => this.serviceProvider = serviceProvider;

    public event EventHandler<ValueEventArgs<Window?>>? WindowCreated;

    public virtual Window GetWindowForViewModel(WindowViewModelBase viewModel)
    {
        viewModel.ThrowIfNull(nameof(viewModel));

        Type viewModelType = viewModel.GetType();

        if (!viewModelToWindowMapping.TryGetValue(viewModelType, out Type? windowType))
        {
            // Get window from view model name if no window for type was found
            string? windowName = viewModelType.Name.Replace("ViewModel", "Window", StringComparison.Ordinal);
            // For example, SettingsViewModel looks for a class named SettingsWindow that derives
            // from Window in the same assembly. Every occurrence of ViewModel in the name is
            // replaced.
            windowType = viewModelType.Assembly.GetTypes()
                .FirstOrDefault(x => x.Name == windowName && x.IsSubclassOf(typeof(Window)));

            if (windowType is null)
            {
                throw new InvalidOperationException(Localizer.Localize("No window found for view model of type '{0}'.", viewModelType.FullName!));
            }

            // If another thread cached a window type for this view model first, TryAdd fails and
            // that mapping stays, while this call still uses the type it found.
            if (viewModelToWindowMapping.TryAdd(viewModelType, windowType))
            {
                Log.Debug("Registered automatically window of type '{windowType}' for view model of type {viewModelType}", windowType, viewModelType);
            }
        }

        // Find constructor accepting view model
        Window? window = null;

        // Candidate parameter types come from GetAllTypes, most specific first, so a constructor
        // taking the concrete view model is preferred over one taking a base class or an
        // interface.
        foreach (var type in GetAllTypes(viewModel.GetType()))
        {
            ConstructorInfo? ctorInfo = windowType.GetConstructor(new[] { type });

            if (ctorInfo is not null)
            {
                window = (Window?)ctorInfo.Invoke(new object[] { viewModel });

                break;
            }
        }

        // Without a matching constructor, the window needs a public parameterless one; the view
        // model still arrives through DataContext.
        window ??= (Window?)Activator.CreateInstance(windowType);

        // Handlers see the window before its DataContext is set.
        WindowCreated?.Invoke(this, new ValueEventArgs<Window?>(window));

        window!.DataContext = viewModel;

        return window;
    }

    public void ShowWindowForViewModel(WindowViewModelBase viewModel) => GetWindowForViewModel(viewModel).Show();

    public void ShowWindowDialogForViewModel(WindowViewModelBase viewModel)
    {
        var window = GetWindowForViewModel(viewModel);
        // The owner is whichever application window is active at this moment, or none if no window
        // is active.
        window.Owner = Application.Current.Windows.Cast<Window?>().FirstOrDefault(x => x!.IsActive);

        try
        {
            window.ShowDialog();
        }
        catch (Exception exception)
        {
            // An exception thrown while the dialog runs is shown in a message box, which itself
            // opens a dialog through this service, and the window is then closed.
            serviceProvider.GetRequiredService<IMessageBoxService>().ShowExceptionMessageBox(exception);
            window.Close();
        }
    }

    public void Register<TViewModel, TWindow>()
        where TViewModel : WindowViewModelBase
        where TWindow : Window
    {
        viewModelToWindowMapping.TryAdd(typeof(TViewModel), typeof(TWindow));
    }

    /// <summary>
    /// Yields the type, then its base classes up to object, then every interface it implements,
    /// including inherited ones.
    /// </summary>
    private static IEnumerable<Type> GetAllTypes(Type type)
    {
        Type? currentType = type;
        while (currentType != null)
        {
            yield return currentType;
            currentType = currentType.BaseType;
        }
        foreach (var iface in type.GetInterfaces())
        {
            yield return iface;
        }
    }
}
