/*
 * A WPF window base that makes its surface transparent and extends the DWM frame over the whole
 * client area once its native handle exists.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Screamer.Ui.Desktop.Windows
{
    public class ScreamerWindow : Window, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// The HWND and HwndSource exist only from this point, so the transparency and frame calls
        /// cannot run earlier, for example in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            EnableTransparency(this);
            DesktopWindowManager.ExtendFrameIntoClientArea(this, new DwmMargins(-1));
        }

        private void EnableTransparency(Window window)
        {
            var interopHelper = new WindowInteropHelper(window);
            var source = HwndSource.FromHwnd(interopHelper.Handle);

            source.CompositionTarget.BackgroundColor = Colors.Transparent;

            this.Background = Brushes.Transparent;
        }
    }
}
