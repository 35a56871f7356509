/*
 * Keeps the notification bar's list of per-notification view models in step with an
 * INotificationModel. The main constructor subscribes to the model's WhenUpdated stream and
 * reconciles once at once, so current notifications appear before any update arrives. Each
 * reconciliation reuses the view model already bound to a notification, builds one through the
 * IViewModelFactory for a new notification, and destroys those whose notification is gone. The
 * designer constructor skips the model subscription and fills Items with one sample of each
 * notification view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Screamer.Core.ApplicationModels;
using Screamer.Windows.Configuration;
using Screamer.Windows.Core.ApplicationModels;
using ScreamerNotification = Screamer.Windows.Core.ApplicationModels.Notification;
using Screamer.Windows.Views.NotificationBar.Notifications;

namespace Screamer.Windows.Views.NotificationBar
{
    public sealed class NotificationBarViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Holds the WhenUpdated subscription; it stays null under the designer constructor, which
        /// is why Dispose uses the null-conditional call.
        /// </summary>
        private readonly IDisposable disposables;
        private readonly INotificationModel notificationModel;
        private bool disposed;
        /// <summary>
        /// The bound list the view renders; after each reconciliation its order follows
        /// notificationModel.Notifications.
        /// </summary>
        public BindingList<NotificationObject> Items { get; } = [];

        public NotificationBarViewModel()
        {
            notificationModel = new DesignerNotificationModel();
            Items.Add(new AutostopViewModel());
            Items.Add(new ConfirmActionViewModel());
            Items.Add(new NotificationViewModel());
            Items.Add(new OpenUrlViewModel());
            Items.Add(new ProgressViewModel());
        }

        public NotificationBarViewModel(INotificationModel notificationModel, IViewModelFactory viewModelFactory)
        {
            Items = [];
            this.notificationModel = notificationModel;
            // Updates pass through ObserveOnSynchronizationContext before reconciling, since
            // reconciliation edits the bound Items list.
            disposables = new CompositeDisposable(
                notificationModel.WhenUpdated.ObserveOnSynchronizationContext()
                    .Subscribe(_ => ReconcileNotifications(viewModelFactory)));

            ReconcileNotifications(viewModelFactory);
        }

        public void Dispose()
        {
            // A second Dispose call returns early, so the subscription is released only once.
            if (disposed)
            {
                return;
            }
            disposables?.Dispose();
            disposed = true;
        }
        public void ReconcileNotifications(IViewModelFactory viewModelFactory)
        {
            // Collects, in model order, the view model each current notification should show.
            List<NotificationObject> notificationScreens = [];
            foreach (var notification in notificationModel.Notifications)
            {
                // Matching uses == on the notification, so a notification equal to one already
                // shown keeps its existing view model instead of getting a new one.
                var existingViewModel = Items.FirstOrDefault(x => x.Notification == notification);
                var viewModel = existingViewModel ?? CreateViewModel(viewModelFactory, notification);
                notificationScreens.Add(viewModel);
            }

            // ToList snapshots the stale items before any removal, so Items is not changed while
            // it is being enumerated. Example: Items holds views for A and B and the model now
            // lists B and C; A's view is removed and destroyed, B's is reused, C's is created.
            foreach (var item in Items.Where(item => !notificationScreens.Contains(item)).ToList())
            {
                Items.Remove(item);
                viewModelFactory.Destroy(item);
            }

            // Rebuilding from the collected list puts reused and new view models in the model's
            // order.
            Items.Clear();
            Items.AddRange(notificationScreens);
        }

        /// <summary>
        /// Picks the view model by the notification's runtime type, and anything unmatched gets the
        /// generic NotificationViewModel. Every branch goes through viewModelFactory.Create, whose
        /// service provider supplies IAutostopModel or IStreamModel where a view model needs one.
        /// </summary>
        private NotificationObject CreateViewModel(IViewModelFactory viewModelFactory, ScreamerNotification notification)
        {
            return notification switch
            {
                AutoStopNotification x => viewModelFactory.Create(sp =>
                    new AutostopViewModel(
                        sp.GetRequiredService<IAutostopModel>(),
                        notificationModel,
                        x)),
                ConfirmActionNotification x => viewModelFactory.Create(sp => new ConfirmActionViewModel(notificationModel, x)),
                OpenUrlNotification x => viewModelFactory.Create(sp =>
                    new OpenUrlViewModel(
                        notificationModel,
                        sp.GetRequiredService<IStreamModel>(),
                        x)),
                ProgressNotification x => viewModelFactory.Create(sp =>
                    new ProgressViewModel(notificationModel, x)),
                _ => viewModelFactory.Create(sp => new NotificationViewModel(notificationModel, notification))
            };

        }
    }
}
