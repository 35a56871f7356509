/*
 * Severity levels for notifications: neutral, positive, warning and danger.
 */
namespace Screamer.Core.Models
{
    public enum NotificationType
    {
        Neutral,
        Positive,
        Warning,
        Danger
    }
}
