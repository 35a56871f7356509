/*
 * Command describing a confirmation prompt: its notification type, message text, confirm and
 * dismiss button labels, and a callback. The constructor throws if any string or the callback is
 * null; empty strings are accepted. UserStationModel.DeleteStation builds one with
 * NotificationType.Danger whose callback dispatches DeleteUserStation.
 */
using CommunityToolkit.Diagnostics;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using System;

namespace Screamer.Core.Messages.Commands
{
    public class ConfirmAction : ICommand
    {
        private readonly NotificationType _notificationType;
        private readonly string _message;
        private readonly string _confirmText;
        private readonly string _dismissText;
        /// <summary>
        /// Callback held for whatever handles this command; it takes no arguments and returns
        /// nothing.
        /// </summary>
        private readonly Action _action;

        public ConfirmAction(
            NotificationType notificationType,
            string message,
            string confirmText,
            string dismissText,
            Action action)
        {
            Guard.IsNotNull(message, nameof(message));
            Guard.IsNotNull(confirmText, nameof(confirmText));
            Guard.IsNotNull(dismissText, nameof(dismissText));
            Guard.IsNotNull(action, nameof(action));

            _notificationType = notificationType;
            _message = message;
            _confirmText = confirmText;
            _dismissText = dismissText;
            _action = action;
        }

        public NotificationType NotificationType => _notificationType;

        public string Message => _message;

        public string ConfirmText => _confirmText;

        public string DismissText => _dismissText;

        public Action Action => _action;
    }
}
