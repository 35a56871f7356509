/*
 * An INotificationModel that holds no notifications and ignores every add, clear and remove call.
 */
using System.Reactive;
using System.Reactive.Linq;

namespace Screamer.Core.Ui.ApplicationModels.Notifications;

public class DesignerNotificationModel : INotificationModel
{
    public IReadOnlyList<Notification> Notifications { get; } = Array.Empty<Notification>();

    /// <summary>
    /// Observable.Empty completes at once without emitting, so subscribers never see an update.
    /// </summary>
    public IObservable<Unit> WhenUpdated { get; } = Observable.Empty<Unit>();

    public void AddNotification(Notification notification)
    {
    }

    public void ClearNotifications(Guid providerId)
    {
    }

    public void RemoveNotification(Notification notification)
    {
    }
}
