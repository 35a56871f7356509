/*
 * Backs a notification counting down to an automatic playback stop. Text is recomputed from
 * IAutostopModel.StopAtTime on each read, and a one-second timer raises PropertyChanged for Text
 * so the binding re-reads it.
 */
using System;
using System.Windows.Threading;
using Microsoft.Toolkit.Mvvm.Input;
using Screamer.Windows.Configuration;
using Screamer.Windows.Core.ApplicationModels;

namespace Screamer.Windows.Views.NotificationBar.Notifications
{
    public sealed class AutostopViewModel : NotificationObject, IDisposable
    {
        private readonly DispatcherTimer? countdownTimer;
        private readonly IAutostopModel autostopModel;

        public IRelayCommand CancelCommand { get; }
        /// <summary>
        /// The remaining time is truncated to whole seconds: with StopAtTime 90.7 seconds away, the
        /// cast gives 90 and the text ends in 00:01:30.
        /// </summary>
        public string Text => $"Playback will automatically be stopped in {TimeSpan.FromSeconds((int)(StopAtTime - DateTime.Now).TotalSeconds)}";
        public DateTime StopAtTime => autostopModel.StopAtTime;

        public AutostopViewModel() : this(new DesignerAutostopModel(), new DesignerNotificationModel(), new AutoStopNotification(Guid.NewGuid(), DateTime.UtcNow.AddMinutes(40)))
        {
        }

        public AutostopViewModel(IAutostopModel autostopModel, INotificationModel notificationModel, AutoStopNotification notification) : base(notificationModel, notification)
        {
            this.autostopModel = autostopModel;
            CancelCommand = new RelayCommand(Cancel);
            // Design mode returns before any timer is made, leaving countdownTimer null.
            if (DesignTimeConfiguration.IsInDesignMode == true)
            {
                return;
            }
            // This DispatcherTimer constructor starts the timer at once; it keeps ticking until
            // Dispose stops it.
            countdownTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(1000), DispatcherPriority.SystemIdle,
                (sender, e) => OnPropertyChanged(nameof(Text)),
                Dispatcher.CurrentDispatcher);
        }

        public void Dispose()
        {
            countdownTimer?.Stop();
            GC.SuppressFinalize(this);
        }

        private void Cancel()
        {
            // Cancels the stop in the model, then Dismiss removes the notification.
            autostopModel.CancelAutostop();
            Dismiss();
        }
    }
}
