/*
 * Contract for a notification list that callers add to, remove from, or clear for one provider id,
 * observed through a Unit signal that carries no data.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

namespace Screamer.Windows.Core.ApplicationModels;

public interface INotificationModel
{
    public IReadOnlyList<Notification> Notifications { get; }

    public IObservable<Unit> WhenUpdated { get; }

    public void AddNotification(Notification notification);

    public void ClearNotifications(Guid providerId);

    public void RemoveNotification(Notification notification);
}
