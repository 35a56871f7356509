/*
 * Shows an error notification with a reconnect option when playback stops on the latest stream,
 * and clears it when a stream starts connecting.
 */
using System;
using System.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Configuration;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Streaming.Events;

namespace Screamer.Windows.Core.ApplicationModels.NotificationProviders;

public class StoppedPlaybackNotificationProvider : IObserve<StateChanged>, IObserve<StoppedPlayback>
{
    private readonly Guid id = Guid.NewGuid();
    private readonly INotificationModel notificationModel;
    private readonly IStreamModel streamModel;

    public StoppedPlaybackNotificationProvider(
        INotificationModel notificationModel,
        IStreamModel streamModel)
    {
        this.notificationModel = notificationModel;
        this.streamModel = streamModel;
    }

    public Task Handle(StateChanged message)
    {
        // No IsLatest check here, so any context that begins connecting clears the notification.
        if (message.Context.IsConnecting())
        {
            notificationModel.ClearNotifications(id);
        }

        return Task.CompletedTask;
    }

    public Task Handle(StoppedPlayback message)
    {
        // Comparing with true makes a null context exit as well as a non-latest one.
        if (message.Context?.IsLatest != true)
        {
            return Task.CompletedTask;
        }
            
        notificationModel.ClearNotifications(id);
        // The reconnect action refreshes the context that stopped, captured by the lambda.
        notificationModel.AddNotification(new ConfirmActionNotification(
            id,
            NotificationType.Error,
            message.Reason,
            Strings.NOTIFICATION_RECONNECT,
            Strings.NOTIFICATION_DISMISS,
            () => streamModel.RefreshStream(message.Context)
        ));

        return Task.CompletedTask;
    }
}
