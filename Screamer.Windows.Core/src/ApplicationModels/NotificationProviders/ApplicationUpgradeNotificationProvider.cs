/*
 * Turns upgrade-check events into one notification at a time: progress while the check runs,
 * success when no upgrade is found, and an offer when one is available. Every handler first clears
 * this provider's entries, so each event replaces the previous one, and the progress notification
 * remains until a later event clears it. The offer's actions go through the dispatcher or the
 * system browser, and both variants carry a release-notes link.
 */
using System;
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Models;
using Screamer.Core.Configuration;
using Screamer.Windows.Core.Services;
using Screamer.Windows.Core.Services.System;
using Screamer.Windows.Core.Messages.Commands;
using Screamer.Windows.Core.Messages.Events;

namespace Screamer.Windows.Core.ApplicationModels.NotificationProviders;

public class ApplicationUpgradeNotificationProvider : 
    IObserve<ApplicationUpgradeCheckStarted>,
    IObserve<ApplicationUpgradeNotFound>,
    IObserve<ApplicationUpgradeAvailable>
{
    private readonly Guid id = Guid.NewGuid();
    private readonly INotificationModel notificationModel;
    private readonly IDispatcher dispatcher;
    private readonly ISystemBrowser systemBrowser;

    public ApplicationUpgradeNotificationProvider(
        INotificationModel notificationModel,
        IDispatcher dispatcher,
        ISystemBrowser systemBrowser)
    {
        this.notificationModel = notificationModel;
        this.dispatcher = dispatcher;
        this.systemBrowser = systemBrowser;
    }
        
    public Task Handle(ApplicationUpgradeCheckStarted message)
    {
        notificationModel.ClearNotifications(id);
        notificationModel.AddNotification(new ProgressNotification(id, NotificationType.Information, Strings.NOTIFICATION_UPGRADE_CHECK));
        return Task.CompletedTask;
    }
        
    public Task Handle(ApplicationUpgradeNotFound message)
    {
        notificationModel.ClearNotifications(id);
        notificationModel.AddNotification(new Notification(id, NotificationType.Success, Strings.NOTIFICATION_UPGRADE_NOT_FOUND, Strings.NOTIFICATION_DISMISS));
        return Task.CompletedTask;
    }

    public Task Handle(ApplicationUpgradeAvailable message)
    {
        notificationModel.ClearNotifications(id);
        // A Squirrel deployment can upgrade in place, so confirming dispatches UpgradeApplication;
        // otherwise confirming opens the web address for a manual download.
        if (EnvironmentHelper.IsSquirrelDeployed)
        {
            notificationModel.AddNotification(new ConfirmActionNotification(id, NotificationType.Success, Strings.NOTIFICATION_UPGRADE_AVAILABLE, Strings.NOTIFICATION_UPGRADE_APPLY, Strings.NOTIFICATION_UPGRADE_DISMISS, () =>
            {
                dispatcher.Execute(new UpgradeApplication());
            }).WithLink(Strings.NOTIFICATION_UPGRADE_RELEASE_NOTES, () =>
            {
                systemBrowser.NavigateToUrl(ScreamerVersion.ReleaseNotesAddress);
            }));
        }
        else
        {
            notificationModel.AddNotification(new ConfirmActionNotification(id, NotificationType.Success, Strings.NOTIFICATION_UPGRADE_AVAILABLE_NO_AUTO, Strings.NOTIFICATION_UPGRADE_VIEW, Strings.NOTIFICATION_UPGRADE_DISMISS, () =>
            {
                systemBrowser.NavigateToUrl(ScreamerVersion.WebAddress);
            }).WithLink(Strings.NOTIFICATION_UPGRADE_RELEASE_NOTES, () =>
            {
                systemBrowser.NavigateToUrl(ScreamerVersion.ReleaseNotesAddress);
            }));
        }

        return Task.CompletedTask;
    }
}
