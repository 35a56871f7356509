/*
 * Shows a countdown until the autostop model's stop time and offers to cancel it. Outside design
 * mode, a one-second DispatcherTimer raises PropertyChanged for Text, so bindings re-read the
 * remaining time. This constructor overload starts the timer immediately on the current
 * dispatcher. Cancelling tells the autostop model to cancel and then removes the notification.
 */
using System;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using Screamer.Core.Ui.ApplicationModels.Autostop;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Ui.Desktop.Configuration;
using TimeSpan = System.TimeSpan;

namespace Screamer.Ui.Desktop.Views.NotificationBar.Notifications
{
    public sealed class AutostopViewModel : NotificationObject, IDisposable
    {
        private readonly DispatcherTimer countdownTimer;
        private readonly IAutostopModel autostopModel;

        public AutostopViewModel()
            : this(new DesignerAutostopModel(), new DesignerNotificationModel(), new AutoStopNotification(Guid.NewGuid(), DateTime.UtcNow.AddMinutes(40)))
        {
        }

        public AutostopViewModel(IAutostopModel autostopModel, INotificationModel notificationModel, AutoStopNotification notification)
            : base(notificationModel, notification)
        {
            this.autostopModel = autostopModel;
            this.CancelCommand = new RelayCommand(this.Cancel);

            // In design mode no timer is created and countdownTimer stays null, which Dispose
            // allows for with the null-conditional.
            if (DesignTimeConfiguration.IsInDesignMode)
            {
                return;
            }

            this.countdownTimer = new DispatcherTimer(
                TimeSpan.FromSeconds(1),
                DispatcherPriority.SystemIdle,
                (_, _) =>
                {
                    this.OnPropertyChanged(nameof(this.Text));
                },
                Dispatcher.CurrentDispatcher);
        }

        public RelayCommand CancelCommand { get; }

        /// <summary>
        /// Total seconds are truncated to an int before formatting, so 125.7 seconds left shows as
        /// 00:02:05.
        /// </summary>
        public string Text => $"Playback will automatically be stopped in {TimeSpan.FromSeconds((int)(this.StopAtTime - DateTime.Now).TotalSeconds)}";

        /// <summary>
        /// Read from the autostop model on each access, not from the notification passed in.
        /// </summary>
        public DateTime StopAtTime => this.autostopModel.StopAtTime;

        public void Dispose()
        {
            // Stopping the timer ends the per-second property notifications.
            this.countdownTimer?.Stop();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The model is cancelled before the notification is dismissed.
        /// </summary>
        private void Cancel()
        {
            this.autostopModel.CancelAutostop();
            this.Dismiss();
        }
    }
}
