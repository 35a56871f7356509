/*
 * Shows why playback stopped, with a Restart action that reconnects to the same station. The
 * notification is cleared as soon as any stream starts connecting, whether from Restart or another
 * station. Stop events from older stream contexts are ignored.
 */
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Ui.ApplicationModels.Streaming;

namespace Screamer.Core.Ui.ApplicationModels.Notifications.Providers;



public class StoppedPlaybackNotificationProvider(INotificationModel notificationModel, IStreamModel streamModel)
    : IObserve<StateChanged>,
      IObserve<StoppedPlayback>
{
    private readonly INotificationModel _notificationModel = notificationModel;
    private readonly IStreamModel _streamModel = streamModel;

    private readonly Guid _guid = Guid.NewGuid();



    public Task Handle(StateChanged message)
    {
        if (message.Context.IsConnecting())
            _notificationModel.ClearNotifications(_guid);

        return Task.CompletedTask;
    }

    public Task Handle(StoppedPlayback message)
    {
        // Comparing with true also skips events whose context is null.
        if (message.Context?.IsLatest != true)
            return Task.CompletedTask;

        _notificationModel.ClearNotifications(_guid);
        _notificationModel.AddNotification(new ConfirmActionNotification(_guid, NotificationType.Danger, message.Reason, "Restart", "Dismiss", () =>
        {
            _streamModel.ConnectToStation(message.Context.Station);
        }));

        return Task.CompletedTask;
    }
}
