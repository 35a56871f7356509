/*
 * Holds the list of notifications shown to the user and signals each change. Every mutation swaps
 * in a new immutable list under a lock. It then pushes a Unit through the subject after the lock
 * is released. Subscribers to WhenUpdated then read Notifications and get a whole snapshot, and
 * readers never need the lock.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Screamer.Core.Ui.ApplicationModels.Notifications;



public sealed class NotificationModel : INotificationModel
{
    private readonly object _guard = new();
    private readonly Subject<Unit> _subject = new();
    private readonly IObservable<Unit> _whenUpdated;

    private bool _disposed;
    private ImmutableList<Notification> _notifications = ImmutableList.Create<Notification>();



    public NotificationModel()
    {
        // AsObservable hides the subject, so callers can subscribe but cannot push values or
        // complete the stream themselves.
        _whenUpdated = _subject.AsObservable();
    }



    public IReadOnlyList<Notification> Notifications
    {
        get
        {
            return _notifications;
        }
    }

    public IObservable<Unit> WhenUpdated
    {
        get
        {
            return _whenUpdated;
        }
    }



    public void Dispose()
    {
        if (_disposed)
            return;

        _subject.Dispose();
        _disposed = true;
    }

    public void AddNotification(Notification notification)
    {
        // The lock only serializes the read-modify-write of the list. Two concurrent adds each
        // keep their item and each raise one signal.
        lock (_guard)
            _notifications = _notifications.Add(notification);

        _subject.OnNext(Unit.Default);
    }

    public void ClearNotifications(Guid providerId)
    {
        lock (_guard)
            _notifications = _notifications.Where(x => x.ProviderId != providerId).ToImmutableList();

        _subject.OnNext(Unit.Default);
    }

    public void RemoveNotification(Notification notification)
    {
        // Records compare by value, so this drops the first equal notification. With no match the
        // list stays the same, but the signal still fires.
        lock (_guard)
            _notifications = _notifications.Remove(notification);

        _subject.OnNext(Unit.Default);
    }
}
