/*
 * Base type for every notification view model. It holds the Notification it shows and a dismiss
 * command that removes that notification from the model. When the bar view model next reconciles,
 * the removal also takes this view model out of the bar. The background gradient is fixed at
 * construction from the notification's NotificationType.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Screamer.Core.Ui.ApplicationModels.Notifications;

namespace Screamer.Ui.Desktop.Views.NotificationBar.Notifications
{
    public abstract class NotificationObject : ObservableValidator
    {
        private readonly INotificationModel notificationModel;

        protected NotificationObject(INotificationModel notificationModel, Notification notification)
        {
            this.notificationModel = notificationModel;
            this.DismissCommand = new RelayCommand(this.Dismiss);
            this.Background = GetBackGroundBrush(notification.NotificationType);
            this.Notification = notification;
        }

        public RelayCommand DismissCommand { get; }

        public LinearGradientBrush Background { get; }

        public Notification Notification { get; }

        /// <summary>
        /// Only removes the notification from the model; the view model itself is destroyed later,
        /// during the bar's reconciliation.
        /// </summary>
        public virtual void Dismiss() => this.notificationModel.RemoveNotification(this.Notification);

        /// <summary>
        /// Each arm builds a new brush at an angle of 90 degrees. The discard arm covers Neutral
        /// and any other type not listed.
        /// </summary>
        private static LinearGradientBrush GetBackGroundBrush(NotificationType notificationType) => notificationType switch
        {
            NotificationType.Danger => new LinearGradientBrush(GetColor("#A31B1B"), GetColor("#5F1515"), 90),
            NotificationType.Warning => new LinearGradientBrush(GetColor("#916528"), GetColor("#5E4420"), 90),
            NotificationType.Positive => new LinearGradientBrush(GetColor("#3C873A"), GetColor("#32592F"), 90),
            _ => new LinearGradientBrush(GetColor("#626262"), GetColor("#313131"), 90)
        };

        /// <summary>
        /// ConvertFromString returns object, so the result is cast to Color; a string it cannot
        /// parse makes the call throw.
        /// </summary>
        private static Color GetColor(string hex) => (Color)ColorConverter.ConvertFromString(hex);
    }
}
