/*
 * Forwards the provider, type and message to the base notification, with its last argument fixed.
 */
using System;
using Screamer.Core.Models;

namespace Screamer.Windows.Core.ApplicationModels;

public record ProgressNotification(Guid ProviderId, NotificationType NotificationType, String Message)
    : Notification(ProviderId, NotificationType, Message, "Microsoft");
