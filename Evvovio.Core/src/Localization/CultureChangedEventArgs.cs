/*
 * Event data carrying a culture name as a plain string, set once at construction.
 */
namespace Evvovio.Core.Localization;

public class CultureChangedEventArgs : EventArgs
{
    private readonly string culture;

    public CultureChangedEventArgs(string culture)
    {
        this.culture = culture;
    }

    public string Culture => culture;
}
