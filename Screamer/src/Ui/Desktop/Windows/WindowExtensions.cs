using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Screamer.Ui.Desktop.Windows;

/// <summary>
/// Placing and showing a window on the screens of this computer.
/// </summary>
public static class WindowExtensions
{
    /// <summary>
    /// Moves the window to the middle of the work area of the primary screen.
    /// </summary>
    public static void CenterWindow(this Window window)
    {
        var area = SystemParameters.WorkArea;
        var width = double.IsNaN(window.ActualWidth) || window.ActualWidth == 0 ? window.Width : window.ActualWidth;
        var height = double.IsNaN(window.ActualHeight) || window.ActualHeight == 0 ? window.Height : window.ActualHeight;
        window.Left = area.Left + Math.Max(0, (area.Width - width) / 2);
        window.Top = area.Top + Math.Max(0, (area.Height - height) / 2);
    }

    /// <summary>
    /// Shows the window again, out of the tray or the task bar.
    /// </summary>
    public static void RestoreWindow(this Window window)
    {
        window.Show();
        if (window.WindowState == WindowState.Minimized)
        {
            window.WindowState = WindowState.Normal;
        }
    }

    /// <summary>
    /// Puts the window in front of the others and gives it the focus.
    /// </summary>
    public static void BringWindowToFront(this Window window)
    {
        window.Activate();
        SetForegroundWindow(new WindowInteropHelper(window).Handle);
        window.Focus();
    }

    /// <summary>
    /// True when no part of the window's title area lies on any screen.
    /// </summary>
    public static bool WindowIsOffScreen(this Window window)
    {
        var screens = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
            SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
        var titleArea = new Rect(window.Left, window.Top, Math.Max(1, window.Width), SystemParameters.CaptionHeight);
        return !screens.IntersectsWith(titleArea);
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetForegroundWindow(IntPtr window);
}
