/*
 * Shows an audio initialization failure's description as an error notification, replacing any
 * earlier one from this provider.
 */
using System;
using System.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Configuration;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Audio.Events;

namespace Screamer.Windows.Core.ApplicationModels.NotificationProviders;

public class AudioInitializationNotificationProvider : IObserve<AudioInitializationFailed>
{
    private readonly Guid id = Guid.NewGuid();
    private readonly INotificationModel notificationModel;

    public AudioInitializationNotificationProvider(INotificationModel notificationModel)
    {
        this.notificationModel = notificationModel;
    }

    public Task Handle(AudioInitializationFailed message)
    {
        notificationModel.ClearNotifications(id);
        notificationModel.AddNotification(new Notification(id, NotificationType.Error, message.Description, Strings.NOTIFICATION_DISMISS));
        return Task.CompletedTask;
    }
}
