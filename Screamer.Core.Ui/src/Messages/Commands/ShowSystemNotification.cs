/*
 * An immutable ICommand message carrying a caption, a body text and a NotificationType for a
 * system notification. The constructor checks and fixes all three values, and read-only properties
 * expose them afterwards.
 */
using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Ui.ApplicationModels.Notifications;


namespace Screamer.Core.Ui.Messages.Commands
{
    public class ShowSystemNotification : ICommand
    {
        #region Fields

        private readonly string _caption;
        private readonly string _message;
        private readonly NotificationType _notificationType;

        #endregion

        #region Properties

        public string Caption
        {
            get
            {
                return _caption;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
        }

        public NotificationType NotificationType
        {
            get
            {
                return _notificationType;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The caption must contain a non-whitespace character and the message must be non-null,
        /// though an empty message passes. Either failure throws from Guard before any field is
        /// set. The type defaults to Neutral when omitted.
        /// </summary>
        public ShowSystemNotification(string caption, string message, NotificationType notificationType = NotificationType.Neutral)
        {
            Guard.IsNotNullOrWhiteSpace(caption, nameof(caption));
            Guard.IsNotNull(message, nameof(message));

            _caption = caption;
            _message = message;
            _notificationType = notificationType;
        }

        #endregion
    }
}
