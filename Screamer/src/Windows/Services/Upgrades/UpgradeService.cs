/*
 * Checks for and applies application upgrades as a hosted service. On start it launches a
 * background check, which is skipped when a check ran recently; a CheckForUpgrades command runs
 * the same check unconditionally and also publishes started and not-found events. When the app was
 * installed by Squirrel, the check downloads and applies the update through Squirrel's
 * UpdateManager; otherwise it only reads the release list over HTTP. When a newer version is
 * found, ApplicationUpgradeAvailable is published, and an UpgradeApplication command then launches
 * the updater and requests shutdown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Screamer.Core.Configuration;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Tasks;
using Screamer.Windows.Core.Configuration.Settings;
using Screamer.Windows.Core.Messages.Commands;
using Screamer.Windows.Core.Messages.Events;
using Screamer.Windows.Core.Services;
using Squirrel;

namespace Screamer.Windows.Services.Upgrades;

public partial class UpgradeService : IHostedService,
                                      IExecute<CheckForUpgrades>,
                                      IExecute<UpgradeApplication>
{
    /// <summary>
    /// The base ends with a slash, so appending a file name in CheckForUpdates yields a path
    /// beneath it; UpdateManager is given the same base.
    /// </summary>
    public static readonly Uri UpgradeEndpoint = new("https://updates.example/Screamer.net472/Releases/");

    private readonly IDispatcher                           dispatcher;
    private readonly GetDefaultHttpClient                  getHttpClient;
    private readonly ISettings<LocalAppSettings>           localAppSettings;
    private readonly ILogger<UpgradeService>               logger;

    public UpgradeService(IDispatcher dispatcher, GetDefaultHttpClient getHttpClient, ISettings<LocalAppSettings> localAppSettings,
                          ILogger<UpgradeService> logger)
    {
        this.dispatcher = dispatcher;
        this.getHttpClient = getHttpClient;
        this.localAppSettings = localAppSettings;
        this.logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // Not awaited, so host startup does not wait on the network; passing userInitiated false
        // means the recent-check rule applies.
        _ = SafeTask.Run(() => InvokeUpdateCheck(userInitiated: false), logger, LogLevel.Warning);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task Handle(CheckForUpgrades message) => InvokeUpdateCheck(userInitiated: true);

    public async Task Handle(UpgradeApplication message)
    {
        // MainModule can be null, and Path.GetFileName and GetDirectoryName return null for a null
        // path, so both results are checked below.
        string? path = Process.GetCurrentProcess().MainModule?.FileName;

        string? exeName = Path.GetFileName(path);
        string? restartPath = Path.GetDirectoryName(path);
        if (exeName == null || restartPath == null)
        {
            LogProcessPathMissing();
            return;
        }
        // In a Squirrel install, Update.exe sits in the folder above the running executable's
        // directory, and it is given the executable's file name to start.
        string updatePath = Path.Combine(restartPath, "../Update.exe");
        string arguments = $"--processStartAndWait {exeName}";

        LogExecuting(updatePath, arguments);
        Process.Start(updatePath, arguments);
        // Gives the updater half a second to start before shutdown is requested.
        await Task.Delay(500);
        await dispatcher.Execute(new Shutdown());
    }

    private async Task InvokeUpdateCheck(bool userInitiated)
    {
        // Automatic checks return here without updating LastUpgradeCheck; user-initiated checks
        // always go ahead.
        if (!userInitiated && localAppSettings.Value.Upgrades.UpgradeWasCheckedRecently())
        {
            return;
        }
        if (userInitiated)
        {
            await dispatcher.Publish(new ApplicationUpgradeCheckStarted());
        }

        // SafeTask.Run receives the logger and a log level: Warning for user-initiated checks and
        // Information for automatic ones.
        await SafeTask.Run(async () =>
        {
            var newestVersion = EnvironmentHelper.IsSquirrelDeployed
                                    ? await UpdateApplication()
                                    : await CheckForUpdates();
            // Version.CompareTo returns -1 only when the current version is lower, and returns 1
            // for a null argument, so a missing version reports no upgrade. For example, a current
            // 1.2.0 against a found 1.3.0 gives -1, so hasUpgrade is true.
            bool hasUpgrade = ScreamerVersion.Version.CompareTo(newestVersion!) == -1;
            if (newestVersion is not null)
            {
                LogFoundVersion(newestVersion, ScreamerVersion.Version, hasUpgrade);
            }

            if (hasUpgrade)
            {
                await dispatcher.Publish(new ApplicationUpgradeAvailable());
                return;
            }
            if (userInitiated)
            {
                await dispatcher.Publish(new ApplicationUpgradeNotFound());
            }
        }, logger, userInitiated ? LogLevel.Warning : LogLevel.Information);

        // The UTC timestamp is recorded after the check has been awaited, whether or not a version
        // was found.
        localAppSettings.Modify((LocalAppSettings settings) => settings.Upgrades.LastUpgradeCheck = DateTime.UtcNow);
    }

    private async Task<Version?> CheckForUpdates()
    {
        LogCheckHttpClient();
        try
        {
            string upgradeInfo = await getHttpClient()
                                      .GetStringAsync(new Uri(UpgradeEndpoint.OriginalString + "RELEASES"));
            // A null result from FromSquirrelReleases yields a null version.
            return ApplicationInfo.FromSquirrelReleases(upgradeInfo)?.Version;
        }
        catch (HttpRequestException exception)
        {
            LogCheckFailed(exception);
            // A failed request is logged and returns null, which the caller treats as no upgrade.
            return default;
        }
    }

    private async Task<Version?> UpdateApplication()
    {
        LogCheckSquirrel();
        try
        {
            // The using declaration disposes the UpdateManager when the method ends.
            using var updateManager = new UpdateManager(UpgradeEndpoint.OriginalString, "Screamer", null, null);
            var update = await updateManager.UpdateApp();
            // A null update yields null, which the caller treats as no upgrade.
            return update?.Version.Version;
        }
        catch (WebException exception)
        {
            LogCheckFailed(exception);
            return default;
        }
    }

    #region Logging methods

    /// <summary>
    /// Microsoft.Extensions.Logging supplies the bodies of these partial methods from their
    /// attributes; each attribute's first argument is the message's event id.
    /// </summary>
    [LoggerMessage(0, LogLevel.Information, "Executing {executable} {arguments}")]
    partial void LogExecuting(string executable, string arguments);

    [LoggerMessage(1, LogLevel.Information, "Found version {version_update}, current version is {version_current}, update available {upgrade_available}")]
    partial void LogFoundVersion(Version version_update, Version version_current, bool upgrade_available);

    [LoggerMessage(2, LogLevel.Information, "Checking for upgrades using HttpClient")]
    partial void LogCheckHttpClient();

    [LoggerMessage(3, LogLevel.Information, "Checking for upgrades using Squirrel")]
    partial void LogCheckSquirrel();

    [LoggerMessage(4, LogLevel.Warning, "Upgrade check failed")]
    partial void LogCheckFailed(Exception exception);

    [LoggerMessage(5, LogLevel.Error, "Can't upgrade, missing process path")]
    partial void LogProcessPathMissing();

    #endregion
}
