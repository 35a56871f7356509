/*
 * Holds a named, machine-wide mutex while the SingleInstance setting is on, so a later launch can
 * detect a running instance through SingleInstanceActive. On host start it applies the current
 * setting and then follows setting updates on the synchronization context. On host stop it
 * releases the mutex. The mutex and its ownership flag are static and shared by every handler
 * instance. Because a Mutex is owned by the thread that acquired it, updates are observed on the
 * synchronization context rather than on the thread that raises them.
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
using Screamer.Core.Ui.Configuration.Settings;

namespace Screamer.Ui.Desktop.Services;

public sealed class SingleInstanceHandler
(
    ISettings<LocalAppSettings> settings
) : 
    IDisposable, 
    IObserveOnUi<HostStarted>,
    IObserveOnUi<HostStopping>
{
    /// <summary>
    /// The name includes the version, so only instances of the same version detect each other.
    /// </summary>
    private static readonly Mutex mutex = new(false, $"e889edc2-9ea3-4114-aa18-f7b9598b758a:{ScreamerVersion.Version}");
    /// <summary>
    /// Records whether this process owns the mutex; releasing an unowned Mutex throws, so
    /// ReleaseMutex checks this first.
    /// </summary>
    private static bool holdingMutex;
    
    private bool disposed;
    private CompositeDisposable? subscriptions;

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        subscriptions?.Dispose();
        disposed = true;
    }

    public Task Handle(HostStarted message)
    {
        UpdateMutex(settings.Value);

        subscriptions = new CompositeDisposable
        {
            settings
                .WhenUpdated
                .ObserveOnSynchronizationContext()
                .Subscribe(update => UpdateMutex(update.Value))
        };

        return Task.CompletedTask;
    }
    
    public Task Handle(HostStopping message)
    {
        ReleaseMutex();
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// If the probe acquires the mutex, no other instance holds it, so the mutex is released again
    /// at once and false is returned.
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
        // Acquisition fails while another instance holds the mutex; holdingMutex then stays false
        // and a later update with SingleInstance on tries again.
        if (settings.SingleInstance && !holdingMutex)
        {
            AcquireMutex();
        }
        else if (!settings.SingleInstance && holdingMutex)
        {
            ReleaseMutex();
        }
    }
    
    private static bool AcquireMutex()
    {
        try
        {
            // A zero timeout makes this a non-blocking attempt.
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
        if (!holdingMutex)
        {
            return;
        }

        mutex.ReleaseMutex();
        holdingMutex = false;
    }
}
