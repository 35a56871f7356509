/*
 * Reports an audio initialization failure as a danger notification carrying the event's
 * description. Clearing this provider's notifications first leaves only the newest failure on
 * display.
 */
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Ui.ApplicationModels.Audio.Events;

namespace Screamer.Core.Ui.ApplicationModels.Notifications.Providers;



public class AudioInitializationNotificationProvider(INotificationModel notificationModel)
    : Screamer.Core.Services.Dispatcher.HandlerTypes.IObserve<AudioInitializationFailed>
{
    private readonly INotificationModel _notificationModel = notificationModel;

    private readonly Guid _guid = Guid.NewGuid();



    public Task Handle(AudioInitializationFailed message)
    {
        _notificationModel.ClearNotifications(_guid);
        _notificationModel.AddNotification(new Notification(_guid, NotificationType.Danger, message.Description));

        return Task.CompletedTask;
    }
}
