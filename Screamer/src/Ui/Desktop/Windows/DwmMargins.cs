/*
 * Mirrors the native DWM margins layout, with constructors that set all four edges to one value.
 */
using System.Runtime.InteropServices;

namespace Screamer.Ui.Desktop.Windows
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct DwmMargins
    {
        public int LeftWidth;

        public int RightWidth;

        public int TopHeight;

        public int BottomHeight;

        /// <summary>
        /// true gives -1 on every edge, which DWM treats as extending the frame over the whole
        /// client area; false gives 0.
        /// </summary>
        public DwmMargins(bool fullWindow)
            => this.LeftWidth = this.RightWidth = this.TopHeight = this.BottomHeight = fullWindow ? -1 : 0;

        public DwmMargins(int width)
            => this.LeftWidth = this.RightWidth = this.TopHeight = this.BottomHeight = width;
    }
}
