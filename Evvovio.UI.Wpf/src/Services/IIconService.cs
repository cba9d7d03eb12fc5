/*
 * Gives the icon image for a file path, or null when there is none.
 */
using System.Windows.Media;

namespace Evvovio.UI.Wpf.Services;

public interface IIconService
{
    ImageSource? GetFileIcon(string pathToFile);
}
