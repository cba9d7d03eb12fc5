/*
 * Splash window that shows its Text property through bindings on its grid.
 */
using System.Windows;
using System.Windows.Media;

namespace Evvovio.UI.Wpf.SplashScreen;

public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
        grd.DataContext = this;
    }

    /// <summary>
    /// Text is a plain property without change notification, so it is set before the window is
    /// shown.
    /// </summary>
    public string? Text { get; set; }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        // Clearing Topmost on each render means the window no longer stays above other windows
        // once it has been drawn.
        Topmost = false;
    }
}
