namespace Evvovio.UI.Wpf.SplashScreen
{
    /// <summary>
    /// A plug-in the splash screen waits for until it reports through NotifySplashScreen.
    /// </summary>
    public interface ISplashScreenPlugin
    {
        event EventHandler<SplashScreenEventArgs> NotifySplashScreen;
    }
}
