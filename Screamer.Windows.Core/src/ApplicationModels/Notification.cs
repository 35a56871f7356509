/*
 * Notification data: owning provider id, type, message text and dismiss caption.
 */
using System;
using Screamer.Core.Models;

namespace Screamer.Windows.Core.ApplicationModels;

public record Notification
(
    Guid ProviderId,
    NotificationType NotificationType,
    string Message,
    string DismissText = "Dismiss"
);
