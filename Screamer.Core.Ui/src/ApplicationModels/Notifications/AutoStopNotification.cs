/*
 * A neutral notification holding an auto-stop time, with an empty message and a "Stop now" dismiss
 * label.
 */
namespace Screamer.Core.Ui.ApplicationModels.Notifications;

public record AutoStopNotification(Guid ProviderId, DateTime AtTime) : Notification(ProviderId, NotificationType.Neutral, string.Empty, DismissText: "Stop now");
