/*
 * Turns on blur behind a WPF window through SetWindowCompositionAttribute, passing an accent
 * policy copied into unmanaged memory that is freed afterwards even if the call throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Screamer.Windows.Windows
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct AccentPolicy
    {
        public AccentState AccentState;

        public AccentFlags AccentFlags;

        public uint GradientColor;

        public uint AnimationId;
    }

    [SuppressMessage("Major Code Smell", "S4200:Native methods should be wrapped", Justification = "These are the wrappers.")]
    internal static class WindowsComposition
    {
        internal static void EnableBlur(Window window, uint blurOpacity = 0, uint blurBackgroundColor = 0x990000)
        {
            // Acrylic blur is chosen at or above the given OS version and plain blur below it,
            // while AccentFlags and AnimationId stay zero. GradientColor puts the opacity in the
            // top byte over the low 24 colour bits: opacity 0x80 with colour 0x123456 gives
            // 0x80123456, and opacity bits above the low eight are shifted out.
            var accent = new AccentPolicy
            {
                AccentState = Environment.OSVersion.Version >= new Version("10.0.17134.0")
                    ? AccentState.ACCENT_ENABLE_ACRYLICBLURBEHIND
                    : AccentState.ACCENT_ENABLE_BLURBEHIND,
                GradientColor = (blurOpacity << 24) | (blurBackgroundColor & 0xFFFFFF)
            };

            // The size comes from the marshalled layout, which is what the native side reads
            // through SizeOfData.
            var accentStructSize = Marshal.SizeOf(accent);
            var accentPtr = Marshal.AllocHGlobal(accentStructSize);
            try
            {
                Marshal.StructureToPtr(accent, accentPtr, false);
                var data = new WindowCompositionAttributeData
                {
                    Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY,
                    SizeOfData = accentStructSize,
                    Data = accentPtr
                };

                NativeMethods.SetWindowCompositionAttribute(
                    new WindowInteropHelper(window).Handle,
                    ref data);
            }
            finally
            {
                Marshal.FreeHGlobal(accentPtr);
            }
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll", PreserveSig = true)]
            internal static extern int SetWindowCompositionAttribute(nint hwnd, ref WindowCompositionAttributeData data);
        }
    }
}
