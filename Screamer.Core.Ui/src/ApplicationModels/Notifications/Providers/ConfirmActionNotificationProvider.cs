/*
 * Adds confirm-action notifications on request, all tagged with one id per provider instance, and
 * drops a request when a confirmation with the same message text from this provider is already
 * shown.
 */
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Ui.ApplicationModels.Notifications.Commands;

namespace Screamer.Core.Ui.ApplicationModels.Notifications.Providers;



public class ConfirmActionNotificationProvider(INotificationModel notificationModel)
    : IExecute<ConfirmAction>
{
    private readonly INotificationModel _notificationModel = notificationModel;

    /// <summary>
    /// Tags every confirmation added here, so the duplicate check only compares against this
    /// provider's own notifications and ignores those of other providers.
    /// </summary>
    private readonly Guid _guid = Guid.NewGuid();



    public Task Handle(ConfirmAction message)
    {
        // Skips the request when one of this provider's shown confirmations has the same message.
        // Otherwise each request adds another notification.
        if (_notificationModel.Notifications.Where(x => x.ProviderId == _guid).OfType<ConfirmActionNotification>().ToList().Any(x => x.Message == message.Message))
            return Task.CompletedTask;

        // The request's type, texts and action are passed through unchanged.
        _notificationModel.AddNotification(new ConfirmActionNotification(_guid, message.NotificationType, message.Message, message.ConfirmText, message.DismissText, message.Action));

        return Task.CompletedTask;
    }
}
