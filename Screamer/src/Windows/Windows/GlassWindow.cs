/*
 * WPF glass window that applies Aero glass transparency once loaded, but only on OS major version
 * 6 or later with glass composition enabled. It also skips base source initialization on older
 * versions.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.WindowsAPICodePack.Shell;
using Screamer.Windows.Extensions;

namespace Screamer.Windows.Windows
{
    public class GlassWindow : Microsoft.WindowsAPICodePack.Shell.GlassWindow, IDisposable
    {
        private bool disposed;
        private IDisposable disposables;

        protected GlassWindow()
        {
            // The load subscription is held here so Dispose can unsubscribe it.
            disposables = new CompositeDisposable
            {
                this.WhenLoaded()
                .Where(_ => Environment.OSVersion.Version.Major >= 6 && AeroGlassCompositionEnabled)
                .Subscribe(_ => { SetAeroGlassTransparency(); })
            };
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is set only on the disposing path, so repeated Dispose calls release the
            // subscription once.
            if (disposed) { return; }

            if (disposing)
            {
                disposables.Dispose();
                disposed = true;
            }
        }

        // The default base implementation will crash if the OS version doesn't support GlassWindow
        protected override void OnSourceInitialized(EventArgs e)
        {
            if (Environment.OSVersion.Version.Major >= 6)
            {
                base.OnSourceInitialized(e);
            }
        }
    }
}
