/*
 * Builds WPF bitmaps from the Windows stock icons for the message box icon kinds once, when the
 * service is constructed, and hands them out by MessageBoxImage value. The cache is filled only in
 * the constructor and is only read afterwards, and None deliberately maps to no image.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Evvovio.Core.Logging;

namespace Evvovio.UI.Wpf.MessageBoxes;

public class MessageBoxIconService
{
    private readonly Dictionary<MessageBoxImage, ImageSource?> iconCache = new();

    private static readonly Serilog.ILogger Log = Serilog.Log.Logger.ForCurrentClass();

    public MessageBoxIconService()
    {
        iconCache.Add(MessageBoxImage.Error, Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Error.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()));
        iconCache.Add(MessageBoxImage.Question, Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Question.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()));
        iconCache.Add(MessageBoxImage.Warning, Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Warning.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()));
        iconCache.Add(MessageBoxImage.Information, Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Information.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()));
        // None has an entry with no image, so asking for it returns null without logging a
        // warning.
        iconCache.Add(MessageBoxImage.None, null);

        // Freezing makes each bitmap unchangeable and usable from threads other than the one that
        // created it; the null entry is skipped by the null-conditional call.
        foreach (ImageSource? image in iconCache.Values)
        {
            image?.Freeze();
        }
    }

    public ImageSource? GetImageSourceForMessageBoxImage(MessageBoxImage messageBoxImage)
    {
        // Alias values such as Hand or Exclamation share their numbers with Error and Warning, so
        // they hit the cache. Only values outside the five keys reach the warning.
        if (iconCache.TryGetValue(messageBoxImage, out var imageSource))
        {
            return imageSource;
        }

        Log.Warning($"No icon in cache for MessageBoxImage {messageBoxImage}");

        return null;
    }
}
