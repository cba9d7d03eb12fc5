using System.Windows;

using Application = System.Windows.Application;
using Panel = System.Windows.Controls.Panel;
using StackPanel = System.Windows.Controls.StackPanel;

namespace Evvovio.UI.Wpf;

/// <summary>
/// Warms up control types once, off-screen, so their templates and resources are already loaded
/// when the real screens first open.
/// </summary>
public class UiPreloader
{
    private readonly Dictionary<Type, Delegate> uiElements = new();

    /// <param name="loadAction">Function for declaring which property the control should be bound to.</param>
    public void AddControl<T>(Action<T> loadAction = null) where T : UIElement, new()
    {
        // Each type can be registered only once; adding the same type twice throws from the
        // dictionary.
        uiElements.Add(typeof(T), loadAction);
    }

    public async Task LoadAsync()
    {
        // ApplicationIdle defers preloading until the dispatcher has no other work, so startup
        // rendering is not delayed.
        await Application.Current.Dispatcher.InvokeAsync(Load, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
    }

    /// <summary>
    ///     Loads UI controls with dummy data binding to reduce initial load time.
    /// </summary>
    public void Load()
    {
        var window = CreatePreloadWindow();
        // Showing the window is what forces templates to be applied; it is closed straight away
        // because only that side effect is wanted.
        window.Show();
        window.Close();
    }

    private Window CreatePreloadWindow()
    {
        var panel = new StackPanel();

        //create controls
        foreach (var entry in uiElements)
        {
            // Types need a public parameterless constructor, which the new() constraint on
            // AddControl guarantees.
            var instance = (UIElement)Activator.CreateInstance(entry.Key);

            //fake controls size to avoid window resizing
            if (instance is FrameworkElement element)
            {
                element.Width  = 1;
                element.Height = 1;
            }

            panel.Children.Add(instance);

            //all panel contrlos been loaded: call delegate for dummy DataContext
            if (entry.Value != null) panel.Loaded += (s, e) => { entry.Value.DynamicInvoke(instance); };
        }

        //create dummy window with controls
        return new Window
        {
            ShowInTaskbar  = false,
            ShowActivated  = false,
            WindowStyle    = WindowStyle.None,
            Height         = 0,
            Width          = 0,
            Content        = panel
        };
    }
}
