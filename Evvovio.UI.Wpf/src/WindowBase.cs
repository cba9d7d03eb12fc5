using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Evvovio.UI.Wpf.Commands;
using Evvovio.UI.Wpf.ViewModels;

using Serilog;

namespace Evvovio.UI.Wpf;

public class WindowBase : Window
{
    private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;
    private static readonly ILogger              Log       = Serilog.Log.Logger.ForCurrentClass();

    static WindowBase()
    {
        // Overriding the metadata for this type sends every DataContext change, including one set
        // in XAML, through OnDataContextChanged.
        DataContextProperty.OverrideMetadata(typeof(WindowBase),
            new FrameworkPropertyMetadata(DataContextChangedCallback));
    }

    public WindowBase()
    {
        LogStartupTime();

        // Default key handler
        InputBindings.Add(new KeyBinding(new RelayCommand(ExecuteShowClassInfo), Key.I, ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift));
        Loaded += (s, e) => OnLoaded();
    }

    public WindowBase(WindowViewModelBase viewModel)
        : this()
    {
        // Setting DataContext already sets ViewModel through the change callback, so the next
        // assignment repeats it.
        DataContext = viewModel;
        ViewModel   = viewModel;
    }

    protected WindowViewModelBase ViewModel { get; private set; }

    private bool _closingCancelled;

    protected virtual void OnLoaded() { }

    protected virtual void OnDataContextChanged(DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is WindowViewModelBase oldViewModel)
        {
            oldViewModel.RequestClosingOfView -= OnViewModelCloseRequest;
        }

        if (e.NewValue is WindowViewModelBase newViewModel)
        {
            ViewModel = newViewModel;
            newViewModel.RequestClosingOfView += OnViewModelCloseRequest;
        }
        else
        {
            ViewModel = null;
        }
    }

    private void OnViewModelCloseRequest(object sender, CancelEventArgs args)
    {
        OnViewModelCloseRequest(args);
    }

    protected virtual void OnViewModelCloseRequest(CancelEventArgs args)
    {
        // Reset before Close because OnClosing writes the cancel result here while Close runs.
        // That result then goes back to the view model's RequestClosingOfViews.
        _closingCancelled = false;
        Close();
        args.Cancel = _closingCancelled;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        ViewModel?.OnViewClosing(e);
        _closingCancelled = e.Cancel;
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

        // Unsubscribing keeps a view model that outlives this window from raising close requests
        // on it.
        if (ViewModel != null)
        {
            ViewModel.RequestClosingOfView -= OnViewModelCloseRequest;
            ViewModel.OnViewClosed();
        }
    }

    private static void DataContextChangedCallback(DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs e)
    {
        ((WindowBase)dependencyObject).OnDataContextChanged(e);
    }

    private void ExecuteShowClassInfo(object obj)
    {
        var viewModelTypeInfo = "";

        if (DataContext != null)
            viewModelTypeInfo = "\r\nDataContext class: " + GetTypeName(DataContext.GetType());

        var windowTypeInfo = "Window class: " + GetTypeName(GetType());

        MessageBox.Show(windowTypeInfo + viewModelTypeInfo, Localizer.Localize("Info"));
    }

    private string GetTypeName(Type type)
    {
        var name = type.Namespace + "." + type.Name;

        if (type.IsGenericType)
        {
            // Generic names end in a backtick and arity, e.g. List`1. That suffix is cut and the
            // type arguments are appended recursively, giving
            // System.Collections.Generic.List<System.String>.
            name =  name.Substring(0, name.LastIndexOf('`'));
            name += "<" + string.Join(",", type.GetGenericArguments().Select(GetTypeName)) + ">";
        }

        return name;
    }

    private void LogStartupTime()
    {
        if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
        {
            var stopwatch = Stopwatch.StartNew();

            // The callback runs once the dispatcher reaches Loaded priority, so the measured time
            // spans construction up to loading.
            Dispatcher.InvokeAsync(() =>
            {
                stopwatch.Stop();
                Log.Debug($"Window of class {GetTypeName(GetType())} loaded in {stopwatch.ElapsedMilliseconds}ms.");
            }, DispatcherPriority.Loaded);
        }
    }
}
