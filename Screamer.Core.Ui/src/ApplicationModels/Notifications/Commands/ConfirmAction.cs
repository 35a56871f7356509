/*
 * An immutable command that carries the severity, message, button labels and callback for a
 * confirm-or-dismiss prompt. The constructor checks every reference argument before anything is
 * stored.
 */
using CommunityToolkit.Diagnostics;

using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Notifications.Commands;

public class ConfirmAction : ICommand
{
    public ConfirmAction(
        NotificationType notificationType,
        string message,
        string confirmText,
        string dismissText,
        Action action)
    {
        // A null string or action throws ArgumentNullException. Empty strings pass, so callers
        // must supply any non-empty text they need.
        Guard.IsNotNull(message);
        Guard.IsNotNull(confirmText);
        Guard.IsNotNull(dismissText);
        Guard.IsNotNull(action);

        NotificationType = notificationType;
        Message          = message;
        ConfirmText      = confirmText;
        DismissText      = dismissText;
        Action           = action;
    }

    public NotificationType NotificationType { get; }

    public string Message { get; }

    public string ConfirmText { get; }

    public string DismissText { get; }

    public Action Action { get; }
}
