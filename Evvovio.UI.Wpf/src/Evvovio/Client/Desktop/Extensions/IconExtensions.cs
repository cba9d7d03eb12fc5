using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Evvovio.Core;

namespace Evvovio.Client.Desktop.Extensions;

public static class IconExtensions
{
    public static ImageSource ToImageSource(this Icon icon, int sizeX = 16, int sizeY = 16)
    {
        ArgumentGuard.ThrowIfNull(icon);

        // The icon is re-created at the requested size so that the closest matching image in a
        // multi-size icon is picked instead of scaling the default one.
        using var newIcon = new Icon(icon, new System.Drawing.Size(sizeX, sizeY));
        using var bitmap  = newIcon.ToBitmap();
        // The HBITMAP from GetHbitmap is released once the returned source, which is built from a
        // copy of its pixels, has been created.
        var hBitmap = bitmap.GetHbitmap();
        try
        {
            return Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                IntPtr.Zero, Int32Rect.Empty,
                BitmapSizeOptions.FromWidthAndHeight(sizeX, sizeY));
        }
        finally
        {
            DeleteObject(hBitmap);
        }
    }

    [DllImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool DeleteObject(IntPtr hObject);
}
