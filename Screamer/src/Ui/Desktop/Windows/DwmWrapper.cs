/*
 * Wraps two Desktop Window Manager calls for a WPF window: blur behind a rectangular region, and
 * extending the frame into the client area. Both take the native handle from WindowInteropHelper,
 * so the window's source must already exist. The flags enum and blur struct mirror the native
 * layout field by field. The NativeMethods imports are reached only through the two wrappers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Screamer.Ui.Desktop.Windows
{
    [SuppressMessage("Roslynator", "RCS1135:Declare enum member with zero value (when enum has FlagsAttribute).", Justification = "Matching the native constructs.")]
    [Flags]
    internal enum BlurBehindFlags
    {
        Enable = 0x00000001,

        BlurRegion = 0x00000002,

        TransitionOnMaximized = 0x00000004
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct DwmBlurBehind
    {
        /// <summary>
        /// bool fields marshal as a 4-byte Win32 BOOL by default, matching the native struct.
        /// </summary>
        public BlurBehindFlags Flags;

        public bool Enable;

        public nint RgnBlur;

        public bool TransitionOnMaximized;
    }

    internal static class DesktopWindowManager
    {
        /// <summary>
        /// Coordinates are pixels relative to the window. The rectangle becomes a GDI+ region and
        /// then an HRGN handle that DWM reads. The handle is released after the call, and path,
        /// region and graphics are disposed at method end.
        /// </summary>
        internal static void EnableBlurBehindWindow(Window window, int x, int y, int width, int height)
        {
            var hWnd = new WindowInteropHelper(window).Handle;

            using var path = new GraphicsPath();
            path.AddRectangle(new Rectangle(x, y, width, height));

            using var region = new Region(path);
            using var graphics = Graphics.FromHwnd(hWnd);
            var hRgn = region.GetHrgn(graphics);

            var blurBehind = new DwmBlurBehind
            {
                Flags = BlurBehindFlags.Enable | BlurBehindFlags.BlurRegion | BlurBehindFlags.TransitionOnMaximized,

                Enable = true,
                RgnBlur = hRgn,
                TransitionOnMaximized = true
            };

            NativeMethods.DwmEnableBlurBehindWindow(hWnd, ref blurBehind);
            region.ReleaseHrgn(hRgn);
        }

        internal static void ExtendFrameIntoClientArea(Window window, DwmMargins margins)
        {
            NativeMethods.DwmExtendFrameIntoClientArea(
                new WindowInteropHelper(window).Handle,
                ref margins);
        }

        private static class NativeMethods
        {
            /// <summary>
            /// PreserveSig false turns a failing HRESULT into an exception; the other import
            /// instead returns the HRESULT as an int.
            /// </summary>
            [DllImport("dwmapi.dll", PreserveSig = false)]
            [SuppressMessage("Major Code Smell", "S4200:Native methods should be wrapped", Justification = "These are the wrappers.")]
            internal static extern void DwmEnableBlurBehindWindow(nint hwnd, ref DwmBlurBehind blurBehind);

            [DllImport("DwmApi.dll")]
            [SuppressMessage("Major Code Smell", "S4200:Native methods should be wrapped", Justification = "These are the wrappers.")]
            internal static extern int DwmExtendFrameIntoClientArea(nint hwnd, ref DwmMargins m);
        }
    }
}
