/*
 * Keeps a bindable list of view models, one per notification, in step with the notification model.
 * The constructor that takes the model subscribes to its update stream, moves each update onto the
 * captured synchronization context, and then reconciles. It also reconciles once straight away.
 * Reconciling keeps any view model whose Notification matches an entry in the model and builds a
 * new one through the factory for each unmatched entry, chosen by the notification's runtime type.
 * It then destroys view models that no longer match and rebuilds Items in the model's order. The
 * parameterless constructor only fills Items with one sample of each view model type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Screamer.Core.Ui.ApplicationModels.Autostop;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Ui.Desktop.Configuration;
using Screamer.Ui.Desktop.Views.NotificationBar.Notifications;

namespace Screamer.Ui.Desktop.Views.NotificationBar
{
    public sealed class NotificationBarViewModel : ObservableObject, IDisposable
    {
        private readonly CompositeDisposable subscriptions;
        private readonly INotificationModel notificationModel;
        private bool disposed;

        /// <summary>
        /// Leaves subscriptions null and never reconciles, so Items holds only these five sample
        /// view models.
        /// </summary>
        public NotificationBarViewModel()
        {
            this.notificationModel = new DesignerNotificationModel();

            Items.Add(new AutostopViewModel());
            Items.Add(new ConfirmActionViewModel());
            Items.Add(new NotificationViewModel());
            Items.Add(new OpenUrlViewModel());
            Items.Add(new ProgressViewModel());
        }

        public NotificationBarViewModel(INotificationModel notificationModel, IViewModelFactory viewModelFactory)
        {
            this.notificationModel = notificationModel;

            // The subscription is the only thing this class releases on Dispose.
            this.subscriptions = new CompositeDisposable
            {
                this.notificationModel.WhenUpdated.ObserveOnSynchronizationContext().Subscribe(_ =>
                {
                    this.ReconcileNotifications(viewModelFactory);
                }),
            };

            // Runs once now so that notifications already in the model appear without waiting for
            // the next update.
            this.ReconcileNotifications(viewModelFactory);
        }

        public BindingList<NotificationObject> Items { get; } = new BindingList<NotificationObject>();

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            // The null-conditional covers the parameterless constructor, which never creates
            // subscriptions; the flag makes a second Dispose a no-op.
            this.subscriptions?.Dispose();
            this.disposed = true;
        }

        /// <summary>
        /// Example: Items holds [A, B] and the model holds [B, C]. Panels becomes [B (reused), C
        /// (new)], A is removed and destroyed, and Items ends up as [B, C].
        /// </summary>
        public void ReconcileNotifications(IViewModelFactory viewModelFactory)
        {
            List<NotificationObject> panels = [];

            foreach (var notification in this.notificationModel.Notifications)
            {
                // A view model is reused when its Notification compares equal with == to a model
                // entry, so it keeps its state across updates.
                panels.Add(this.Items.FirstOrDefault(x => x.Notification == notification) ?? this.CreateViewModel(viewModelFactory, notification));
            }

            // ToList snapshots the stale items, because removing from Items while the Where is
            // still enumerating it would throw.
            foreach (var item in this.Items.Where(item => !panels.Contains(item)).ToList())
            {
                this.Items.Remove(item);
                viewModelFactory.Destroy(item);
            }

            // Clearing and re-adding puts Items into the model's order, and also drops any
            // duplicates that a repeated notification could have produced.
            this.Items.Clear();
            this.Items.AddRange(panels);
        }

        /// <summary>
        /// The arms are tested top to bottom. Any notification subtype not listed gets the general
        /// NotificationViewModel, and the factory resolves extra services from its provider where a
        /// view model needs them.
        /// </summary>
        private NotificationObject CreateViewModel(IViewModelFactory viewModelFactory, Notification notification) => notification switch
        {
            AutoStopNotification => viewModelFactory.Create(sp => new AutostopViewModel(
                sp.GetRequiredService<IAutostopModel>(),
                notificationModel,
                (AutoStopNotification)notification)),
            ConfirmActionNotification => viewModelFactory.Create(_ => new ConfirmActionViewModel(notificationModel, (ConfirmActionNotification)notification)),
            OpenUrlNotification => viewModelFactory.Create(sp => new OpenUrlViewModel(
                notificationModel,
                sp.GetRequiredService<Screamer.Core.Ui.ApplicationModels.Streaming.IStreamModel>(),
                (OpenUrlNotification)notification)),
            ProgressNotification => viewModelFactory.Create(_ => new ProgressViewModel(notificationModel, (ProgressNotification)notification)),
            _ => viewModelFactory.Create(_ => new NotificationViewModel(notificationModel, notification)),
        };
    }
}
