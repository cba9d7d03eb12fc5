/*
 * Carries a splash screen plugin's notice: with Close set, the splash screen closes at once;
 * otherwise only that plugin stops being waited on.
 */
namespace Evvovio.UI.Wpf.SplashScreen
{
    public class SplashScreenEventArgs : EventArgs
    {

        public SplashScreenEventArgs(bool close) => Close = close;

        public bool Close { get; }
    }
}
