/*
 * Keeps the app up to date. At host start it records the running version in local settings and
 * starts a background update check that the host does not wait for; a CheckForUpgrades message
 * runs the same check as a user-initiated one. A check downloads the RELEASES file from the
 * configured endpoint and compares its version with the running one. If a newer version exists, a
 * notification offers either an in-place upgrade through Update.exe or a download page, depending
 * on how the app was deployed. All notifications share one provider id, so each new one replaces
 * the previous one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Tasks;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Core.Ui.Configuration.Settings;
using Screamer.Core.Ui.Messages.Commands;
using Screamer.Core.Ui.Services;
using Screamer.Core.Ui.Services.SystemServices;

namespace Screamer.Ui.Desktop.Services.Upgrades;

public partial class UpgradeService(
    INotificationModel notificationModel,
    IDispatcher dispatcher,
    ISystemBrowser systemBrowser,
    GetDefaultHttpClient getHttpClient,
    ISettings<LocalAppSettings> localAppSettings,
    ILogger<UpgradeService> logger,
    IConfiguration configuration)
    : IHostedService, IExecute<CheckForUpgrades>
{
    public static readonly Uri UpgradeEndpoint = new("https://updates.example/Screamer.win-x64/Releases/");

    /// <summary>
    /// The configured endpoint overrides the built-in default; CheckForUpdates appends "RELEASES"
    /// directly to it, so the value needs a trailing slash.
    /// </summary>
    private readonly Uri upgradeEndpoint = configuration.GetValue(ScreamerVersionConfiguration.UpgradeEndpointKey, UpgradeEndpoint)!;
    
    /// <summary>
    /// A new id per service instance groups this service's notifications so ShowNotification can
    /// clear them as a set.
    /// </summary>
    private readonly Guid providerId = Guid.NewGuid();
    
    public Task StartAsync(CancellationToken cancellationToken)
    {
        if (localAppSettings.Value.ApplicationVersion < ScreamerVersion.Version)
        {
            localAppSettings.Modify(settings => settings.ApplicationVersion = ScreamerVersion.Version);
        }
        
        // Fire-and-forget, so host startup is not held up by network access; scheduled checks pass
        // false and can be skipped if one ran recently.
        SafeTask.Run(() => InvokeUpdateCheck(false), logger);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task Handle(CheckForUpgrades message) => InvokeUpdateCheck(true);

    private async Task UpgradeApplication()
    {
        // Update.exe is expected one folder above the folder holding the running executable.
        string? pathToExe = Process.GetCurrentProcess().MainModule?.FileName;
        string? appName = Path.GetFileName(pathToExe);
        var pathToContainingFolder = Path.GetDirectoryName(pathToExe);

        if (appName is null || pathToContainingFolder is null)
        {
            LogProcessPathMissing();
            return;
        }

        var pathToUpdateExe = Path.Combine(pathToContainingFolder, "..", "Update.exe");

        if (!File.Exists(pathToUpdateExe))
        {
            LogUpdateExeMissing();
            return;
        }
        
        ShowNotification(new ProgressNotification(providerId, NotificationType.Neutral, "Upgrading to new version"));

        var updateArgument = $"--update \"{upgradeEndpoint.OriginalString}\"";

        LogExecuting(pathToUpdateExe, updateArgument);
        
        // WaitForExit takes milliseconds: 300000 ms is a five-minute limit for the update step.
        Process? process = Process.Start(pathToUpdateExe, updateArgument);
        var completed = process.WaitForExit(300000);

        if (!completed)
        {
            LogUpdateTimedOut();
            ShowNotification(new ProgressNotification(providerId, NotificationType.Warning, "Upgrade timed out"));
            
            return;
        }
        if (process.ExitCode != 0)
        {
            LogUpdateFailed();
            ShowNotification(new ProgressNotification(providerId, NotificationType.Warning, "Upgrade failed"));
            
            return;
        }
        
        // Second Update.exe call that starts the app again by its file name; it is only reached
        // when the update exited with code 0.
        var restartArgument = $"--processStartAndWait {appName}";
        
        LogExecuting(pathToUpdateExe, restartArgument);
        
        Process.Start(pathToUpdateExe, restartArgument);

        // Gives the restart process half a second to start before this instance dispatches
        // Shutdown.
        await Task.Delay(500);
        await dispatcher.Execute(new Shutdown());
    }
    
    private async Task InvokeUpdateCheck(bool userInitiated)
    {
        // Only automatic checks honour the recent-check throttle; a user request always goes
        // through.
        if (!userInitiated && localAppSettings.Value.Upgrades.UpgradeWasCheckedRecently())
        {
            return;
        }

        if (userInitiated)
        {
            ShowNotification(new ProgressNotification(providerId, NotificationType.Neutral, "Checking for new versions"));
        }

        // HTTP failures are handled inside the lambda; any other exception goes to SafeTask, which
        // logs at Warning for user requests and at Information for background ones.
        await SafeTask.Run(async () =>
        {
            Version? latestVersion;
            try
            {
                latestVersion = await CheckForUpdates();
            }
            catch (HttpRequestException)
            {
                // Background checks fail silently; only a user request gets a failure
                // notification.
                if (userInitiated)
                {
                    ShowNotification(new Notification(providerId,
                        NotificationType.Warning,
                        "Checking for new versions of Screamer Radio failed.",
                        "Dismiss"));
                }

                return;
            }

            // Version.CompareTo(null) returns 1, so an empty check (null) never counts as
            // an upgrade. Example: 1.2.0 vs 1.3.0 gives -1, so an upgrade is offered.
            var hasUpgrade = ScreamerVersion.Version.CompareTo(latestVersion) == -1;

            if (latestVersion is not null) LogFoundVersion(latestVersion, ScreamerVersion.Version, hasUpgrade);
            if (hasUpgrade)
            {
                // Deployments with Update.exe get an in-place upgrade button, while others are
                // sent to the web site to download.
                if (EnvironmentHelper.IsSquirrelDeployed)
                {
                    ShowNotification(new ConfirmActionNotification(providerId,
                            NotificationType.Neutral,
                            "A new version of Screamer Radio is available, restart to upgrade.",
                            "Upgrade now",
                            "Later",
                            () => SafeTask.Run(UpgradeApplication, logger))
                        .WithLink("What's new",
                            () => systemBrowser.NavigateToUrl(ScreamerVersion.ReleaseNotesAddress)));
                }
                else
                {
                    ShowNotification(new ConfirmActionNotification(providerId,
                            NotificationType.Neutral,
                            "A new version of Screamer Radio is available!",
                            "Download now",
                            "Later",
                            () => systemBrowser.NavigateToUrl(ScreamerVersion.WebAddress))
                        .WithLink("What's new",
                            () => systemBrowser.NavigateToUrl(ScreamerVersion.ReleaseNotesAddress)));
                }

                return;
            }

            // A null version (disabled endpoint or 404) also ends here, so the user sees "no new
            // version" rather than an error.
            if (userInitiated)
            {
                ShowNotification(new Notification(providerId,
                    NotificationType.Neutral,
                    "No new version of Screamer Radio was found.",
                    "Dismiss"));
            }

        }, logger, userInitiated ? LogLevel.Warning : LogLevel.Information);
        
        // The check time is stored even when CheckForUpdates returned null after a 404 or failed
        // with an HTTP error, so scheduled checks still back off.
        localAppSettings.Modify(settings => settings.Upgrades.LastUpgradeCheck = DateTime.UtcNow);
    }

    private async Task<Version?> CheckForUpdates()
    {
        // An empty endpoint or about:blank turns update checks off; null means "no newer version".
        if (string.IsNullOrWhiteSpace(upgradeEndpoint.OriginalString) 
            || upgradeEndpoint.OriginalString == "about:blank")
        {
            return null;
        }
        
        LogCheckHttpClient();
        
        try
        {
            HttpClient httpClient = getHttpClient();
            
            HttpResponseMessage response = await httpClient.GetAsync(new Uri(upgradeEndpoint.OriginalString + "RELEASES"));

            // A missing RELEASES file counts as "nothing published", not as an error, so
            // EnsureSuccessStatusCode only throws for other non-success codes.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            
            response.EnsureSuccessStatusCode();
            
            // The version is taken from the parsed RELEASES text; if parsing yields null, the
            // check reports no version.
            return ApplicationInfo.FromSquirrelReleases(await response.Content.ReadAsStringAsync())?.Version;
        }
        catch (HttpRequestException exception)
        {
            // HTTP failures are logged here and passed on to InvokeUpdateCheck; other exceptions
            // reach the SafeTask wrapper in InvokeUpdateCheck.
            LogCheckFailed(exception);
            throw;
        }
    }

    private void ShowNotification(Notification notification)
    {
        // Clears earlier notifications from this provider first, so progress, result and offer
        // messages replace each other instead of stacking.
        notificationModel.ClearNotifications(providerId);
        notificationModel.AddNotification(notification);
    }

    [LoggerMessage(0, LogLevel.Information, "Executing {executable} {arguments}")]
    private partial void LogExecuting(string executable, string arguments);

    [LoggerMessage(1, LogLevel.Information, "Found version {version_update}, current version is {version_current}, update available {upgrade_available}")]
    private partial void LogFoundVersion(Version version_update, Version version_current, bool upgrade_available);

    [LoggerMessage(2, LogLevel.Information, "Checking for upgrades using HttpClient")]
    private partial void LogCheckHttpClient();

    [LoggerMessage(3, LogLevel.Information, "Checking for upgrades using Squirrel")]
    private partial void LogCheckSquirrel();

    [LoggerMessage(4, LogLevel.Warning, "Upgrade check failed")]
    private partial void LogCheckFailed(Exception exception);

    [LoggerMessage(5, LogLevel.Error, "Can't upgrade, missing process path")]
    private partial void LogProcessPathMissing();

    [LoggerMessage(6, LogLevel.Error, "Can't upgrade, missing Update.exe")]
    private partial void LogUpdateExeMissing();

    [LoggerMessage(7, LogLevel.Warning, "Timed out waiting for Update.exe to finish updating")]
    private partial void LogUpdateTimedOut();

    [LoggerMessage(8, LogLevel.Warning, "Failed update using Update.exe")]
    private partial void LogUpdateFailed();
}
