/*
 * Enforces the single-instance setting with a named system mutex shared by processes of the same
 * version. At host start it applies the current setting and then follows each settings update,
 * acquiring or releasing the mutex; at host stopping it releases it. A static probe lets startup
 * code ask whether another process holds the mutex. Ownership state is static, so every instance
 * of this class shares it.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

using Screamer.Core.Configuration;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Hosting.Events;
using Screamer.Core.Services.Settings;
using Screamer.Windows.Core.Configuration.Settings;

namespace Screamer.Windows
{
    public sealed class SingleInstanceHandler : IDisposable,
        IObserveOnUi<HostStarted>, IObserveOnUi<HostStopping>
    {
        /// <summary>
        /// The version in the name means only processes of the same version contend for this mutex.
        /// </summary>
        private static readonly Mutex mutex = new(false, $"e889edc2-9ea3-4114-aa18-f7b9598b758a:{ScreamerVersion.Version}");
        private static bool holdingMutex;

        private readonly ISettings<LocalAppSettings> settings;

        private bool disposed;

        private IDisposable? disposables;

        public SingleInstanceHandler(ISettings<LocalAppSettings> settings)
            => this.settings = settings;

        /// <summary>
        /// Only the settings subscription is disposed here; the mutex is released by the
        /// HostStopping handler.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            this.disposables?.Dispose();

            disposed = true;
        }

        public Task Handle(HostStarted message)
        {
            UpdateMutex(this.settings.Value);

            // Mutex ownership is per thread, and ReleaseMutex throws on a thread that doesn't own
            // it, so updates are marshalled to the synchronization context instead of being
            // handled on the notifying thread.
            this.disposables = new CompositeDisposable(
                this.settings
                    .WhenUpdated
                    .ObserveOnSynchronizationContext()
                    .Subscribe(d => UpdateMutex(d.Value)));

            return Task.CompletedTask;
        }

        public Task Handle(HostStopping message)
        {
            ReleaseMutex();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Probes with a zero timeout. If the mutex can be taken, nobody else holds it, so it is
        /// released again and false is returned; an abandoned mutex also counts as taken.
        /// </summary>
        public static bool SingleInstanceActive()
        {
            if (AcquireMutex())
            {
                ReleaseMutex();
                return false;
            }

            return true;
        }

        private static void UpdateMutex(LocalAppSettings settings)
        {
            if (settings.SingleInstance && !holdingMutex)
            {
                // Acquire: enable single instancing
                AcquireMutex();
            }
            else if (!settings.SingleInstance && holdingMutex)
            {
                // Release: disable single instancing
                ReleaseMutex();
            }
        }

        private static bool AcquireMutex()
        {
            try
            {
                return holdingMutex = mutex.WaitOne(TimeSpan.Zero, true);
            }
            catch (AbandonedMutexException)
            {
                // Ownership passes to this thread when the previous owner exited without releasing.
                return holdingMutex = true;
            }
        }

        private static void ReleaseMutex()
        {
            if (holdingMutex)
            {
                mutex.ReleaseMutex();
                holdingMutex = false;
            }
        }
    }
}
