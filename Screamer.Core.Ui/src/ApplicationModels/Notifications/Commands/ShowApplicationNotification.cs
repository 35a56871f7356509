/*
 * A command that asks for a plain notification with a message and a severity.
 */
using CommunityToolkit.Diagnostics;

using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Notifications.Commands;

public class ShowApplicationNotification : ICommand
{
    public ShowApplicationNotification(string message, NotificationType notificationType = NotificationType.Neutral)
    {
        // A null message throws ArgumentNullException. An empty or whitespace-only message throws
        // ArgumentException.
        Guard.IsNotNullOrWhiteSpace(message);

        Message          = message;
        NotificationType = notificationType;
    }

    public string Message { get; }

    public NotificationType NotificationType { get; }
}
