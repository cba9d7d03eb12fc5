/*
 * Returns a small image of the shell icon associated with a file, caching one image per file
 * extension so that later files of the same type reuse it.
 */
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Windows.Media;
using Evvovio.Client.Desktop.Extensions;

namespace Evvovio.UI.Wpf.Services;

public class IconService : IIconService
{
    private ConcurrentDictionary<string, ImageSource> FileTypeIconCache { get; } = new();

    public ImageSource? GetFileIcon(string pathToFile)
    {
        if (!File.Exists(pathToFile))
        {
            return null;
        }

        // Keys are extensions with their dot, compared case-sensitively, so .PDF and .pdf get
        // separate entries; a missing file returns null before the cache is consulted.
        if (FileTypeIconCache.TryGetValue(Path.GetExtension(pathToFile), out ImageSource? image))
        {
            return image;
        }

        ImageSource imgSource = Icon.ExtractAssociatedIcon(pathToFile)!.ToImageSource(18, 18);

        // If two threads extract the same extension at once, only the first add is kept, and the
        // other caller still returns its own image.
        _ = FileTypeIconCache.TryAdd(Path.GetExtension(pathToFile), imgSource);

        return imgSource;
    }
}
