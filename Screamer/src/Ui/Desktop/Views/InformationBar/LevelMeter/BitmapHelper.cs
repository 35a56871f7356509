/*
 * Creates a WPF bitmap and a GDI+ bitmap over the same pages of an unnamed memory section, both
 * given one stride so their rows line up.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Bitmap = System.Drawing.Bitmap;

namespace Screamer.Ui.Desktop.Views.InformationBar.LevelMeter;

/// <summary>
/// A WPF bitmap and a GDI bitmap over one block of shared memory, so GDI drawing shows in WPF after
/// an Invalidate.
/// </summary>
public static class BitmapHelper
{
    /// <summary>
    /// Win32 PAGE_READWRITE and FILE_MAP_ALL_ACCESS, so the section and its view can be both read
    /// and written.
    /// </summary>
    private const uint PageReadWrite = 0x04;
    private const uint FileMapAllAccess = 0xF001F;

    public static (InteropBitmap, Bitmap) CreateBitmaps(int width, int height,
        System.Windows.Media.PixelFormat wpfFormat, System.Drawing.Imaging.PixelFormat gdiFormat)
    {
        // Bytes per pixel are rounded up and rows are not padded: 100 pixels at 32 bits per pixel
        // give a 400-byte stride, and at height 20 an 8000-byte section.
        var stride = width * ((wpfFormat.BitsPerPixel + 7) / 8);
        var size = (uint)(stride * height);
        var section = CreateFileMapping(new IntPtr(-1), IntPtr.Zero, PageReadWrite, 0, size, null);
        var memory = MapViewOfFile(section, FileMapAllAccess, 0, 0, size);

        var interopBitmap = (InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(section, width, height, wpfFormat, stride, 0);
        var bitmap = new Bitmap(width, height, stride, gdiFormat, memory);
        return (interopBitmap, bitmap);
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr CreateFileMapping(IntPtr file, IntPtr attributes, uint protect, uint sizeHigh, uint sizeLow, string? name);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr MapViewOfFile(IntPtr mapping, uint access, uint offsetHigh, uint offsetLow, uint bytes);
}
