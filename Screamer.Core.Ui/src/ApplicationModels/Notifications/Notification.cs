/*
 * Base notification tied to a provider id. Its dismiss label defaults to "Dismiss".
 */
namespace Screamer.Core.Ui.ApplicationModels.Notifications;

public record Notification(
    Guid ProviderId,
    NotificationType NotificationType,
    string Message,
    string DismissText = "Dismiss");
