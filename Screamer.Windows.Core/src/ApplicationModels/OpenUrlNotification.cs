/*
 * Builds an information-type notification for a provider, fixing every other base argument.
 */
using System;
using Screamer.Core.Models;

namespace Screamer.Windows.Core.ApplicationModels;

public record OpenUrlNotification(Guid ProviderId)
    : Notification(ProviderId, NotificationType.Information, String.Empty, "Microsoft");
