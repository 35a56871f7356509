/*
 * A notification with a confirm button and callback, plus an optional link added through WithLink.
 */
namespace Screamer.Core.Ui.ApplicationModels.Notifications;

public record ConfirmActionNotification(
    Guid ProviderId,
    NotificationType NotificationType,
    string Message,
    string ConfirmText,
    string DismissText,
    Action Action) : Notification(ProviderId, NotificationType, Message, DismissText)
{
    public string ConfirmText { get; init; } = ConfirmText;

    public Action Action { get; init; } = Action;

    /// <summary>
    /// Defaults to a no-op, so the property is non-null unless it is explicitly set to null.
    /// </summary>
    public Action? LinkAction { get; init; } = () => { };

    public string LinkText { get; init; } = string.Empty;

    /// <summary>
    /// Returns a changed copy through a with-expression and leaves this instance unchanged.
    /// </summary>
    public ConfirmActionNotification WithLink(string linkText, Action linkAction)
    {
        return this with { LinkAction = linkAction, LinkText = linkText };
    }
}
