/*
 * Holds the notification list shared by all providers and signals every change through
 * WhenUpdated. The list is immutable and replaced under a lock, so a reader of Notifications keeps
 * a snapshot that later edits do not alter. Each mutator raises the update after leaving the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.Immutable;

namespace Screamer.Windows.Core.ApplicationModels;

public sealed class NotificationModel : INotificationModel, IDisposable
{
    private readonly object notificationsLock = new();
    private readonly Subject<Unit> updatedSubject = new();
    private bool disposed;
    private ImmutableList<Notification> notifications = ImmutableList.Create<Notification>();

    public NotificationModel()
    {
        WhenUpdated = updatedSubject.AsObservable();
    }

    public IReadOnlyList<Notification> Notifications => notifications;

    public IObservable<Unit> WhenUpdated { get; }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }
            
        updatedSubject.Dispose();
        disposed = true;
    }

    public void AddNotification(Notification notification)
    {
        lock (notificationsLock)
        {
            // Appends without checking for duplicates; providers do their own de-duplication.
            notifications = notifications.Add(notification);
        }
            
        updatedSubject.OnNext(Unit.Default);
    }

    public void ClearNotifications(Guid providerId)
    {
        lock (notificationsLock)
        {
            // Removes every entry of that provider; the update is raised even when nothing
            // matched.
            notifications = notifications
                .Where(n => n.ProviderId != providerId)
                .ToImmutableList();
        }
            
        updatedSubject.OnNext(Unit.Default);
    }

    public void RemoveNotification(Notification notification)
    {
        lock (notificationsLock)
        {
            // Removes the first entry equal to the argument by the list's default equality; the
            // update is raised even if none was found.
            notifications = notifications.Remove(notification);
        }
            
        updatedSubject.OnNext(Unit.Default);
    }
}
