/*
 * Presents a prompt from a ConfirmActionNotification with confirm and dismiss choices and an
 * optional link. Confirming runs the notification's action and then removes the notification
 * through the inherited Dismiss. The link view model gets delegates, so it reads the link text and
 * runs the link action from the notification only when they are needed.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Ui.Desktop.Components;

namespace Screamer.Ui.Desktop.Views.NotificationBar.Notifications
{
    public class ConfirmActionViewModel : NotificationObject
    {
        private readonly ConfirmActionNotification notification;

        public ConfirmActionViewModel()
            : this(new DesignerNotificationModel(), new ConfirmActionNotification(Guid.NewGuid(), NotificationType.Positive, "Do you want to perform some type of action?", "Hell yes", "Naw, I'm cool", () => {}).WithLink("Read more", () => {}))
        {
        }

        public ConfirmActionViewModel(INotificationModel notificationModel, ConfirmActionNotification notification)
            : base(notificationModel, notification)
        {
            this.notification = notification;
            this.ConfirmCommand = new RelayCommand(this.Confirm);

            // The lambdas read notification.LinkText and call LinkAction at the time of use, not
            // when this view model is built.
            this.Link = new LinkViewModel(()  => notification.LinkText, () => notification.LinkAction());
        }

        public RelayCommand ConfirmCommand { get; }

        public LinkViewModel Link { get; }

        public string Message => this.notification.Message;

        public string ConfirmText => this.notification.ConfirmText;

        /// <summary>
        /// The cancel label comes from the notification's DismissText.
        /// </summary>
        public string CancelText => this.notification.DismissText;

        /// <summary>
        /// The action runs first. If it throws, Dismiss is never reached and the prompt stays in
        /// the model.
        /// </summary>
        private void Confirm()
        {
            this.notification.Action();
            this.Dismiss();
        }
    }
}
