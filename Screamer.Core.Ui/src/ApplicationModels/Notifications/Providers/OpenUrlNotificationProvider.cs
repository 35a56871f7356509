/*
 * Shows the open-URL prompt on a ShowOpenUrlNotification command unless one from this provider is
 * already listed. IsMatch compares provider ids only. A repeated command while the prompt is shown
 * adds nothing and raises no update signal.
 */
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Ui.ApplicationModels.Notifications.Commands;

namespace Screamer.Core.Ui.ApplicationModels.Notifications.Providers;



public class OpenUrlNotificationProvider(INotificationModel notificationModel)
    : IExecute<ShowOpenUrlNotification>
{
    private readonly INotificationModel _notificationModel = notificationModel;

    private readonly Guid _guid = Guid.NewGuid();



    public Task Handle(ShowOpenUrlNotification message)
    {
        if (_notificationModel.Notifications.Any(IsMatch))
            return Task.CompletedTask;

        _notificationModel.AddNotification(new OpenUrlNotification(_guid));

        return Task.CompletedTask;
    }

    private bool IsMatch(Notification x)
    {
        return x.ProviderId == _guid;
    }
}
