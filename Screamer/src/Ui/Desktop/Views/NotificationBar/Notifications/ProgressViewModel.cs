/*
 * Shows the message of a ProgressNotification; dismissing is the only action, inherited from the
 * base view model.
 */
using System;
using Screamer.Core.Ui.ApplicationModels.Notifications;

namespace Screamer.Ui.Desktop.Views.NotificationBar.Notifications
{
    public class ProgressViewModel : NotificationObject
    {
        private readonly ProgressNotification notification;

        public ProgressViewModel()
            : this(new DesignerNotificationModel(), new ProgressNotification(Guid.NewGuid(), NotificationType.Neutral, "Doing something really important dude.."))
        {
        }

        public ProgressViewModel(INotificationModel notificationModel, ProgressNotification notification)
            : base(notificationModel, notification)
        {
            this.notification = notification;
        }

        /// <summary>
        /// Read from the notification on each access, with no change notification of its own.
        /// </summary>
        public string Message => this.notification.Message;
    }
}
