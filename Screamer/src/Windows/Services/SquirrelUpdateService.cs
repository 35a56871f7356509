/*
 * Checks for and applies application updates through Squirrel in response to dispatcher messages.
 * Startup and the explicit check command share one routine, which does nothing without a
 * configured endpoint. When the app is not Squirrel-deployed, that routine only reads the remote
 * RELEASES file; otherwise it downloads and applies the update. Both paths compare the found
 * version with the running one and publish an availability event, or a not-found event only when
 * the user asked. The upgrade command hands off to Update.exe and then shuts the app down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Screamer.Core.Configuration;
using Screamer.Core.Messages.Events;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Tasks;
using Screamer.Windows.Core.Messages.Commands;
using Screamer.Windows.Core.Messages.Events;
using Screamer.Windows.Core.Services;
using Squirrel;

namespace Screamer.Windows.Services
{
    public class SquirrelUpdateService
        : IObserve<ApplicationStarted>,
          IExecute<CheckForUpdates>,
          IExecute<UpgradeApplication>
    {
        private readonly IDispatcher dispatcher;
        private readonly Func<HttpClient> getHttpClient;

        public SquirrelUpdateService(IDispatcher dispatcher, Func<HttpClient> getHttpClient)
        {
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            this.getHttpClient = getHttpClient ?? throw new ArgumentNullException(nameof(getHttpClient));
        }

        public Task Handle(ApplicationStarted message)
        {
            return InvokeUpdateCheck(false);
        }

        public Task Handle(CheckForUpdates message)
        {
            return InvokeUpdateCheck(true);
        }

        public Task Handle(UpgradeApplication message)
        {
            var assemblyLocation = Assembly.GetExecutingAssembly().Location;
            var processName = Path.GetFileName(assemblyLocation);

            // Update.exe is resolved one folder above the assembly's folder and is given this
            // executable's file name to start.
            Process.Start(
                Path.Combine(Path.GetDirectoryName(assemblyLocation), "../Update.exe"),
                $"--processStartAndWait {processName}");

            // The short pause gives the updater time to launch before Shutdown is dispatched.
            Thread.Sleep(500);
            dispatcher.Execute(new Shutdown());

            return SafeTask.CompletedTask;
        }

        private Task InvokeUpdateCheck(bool userInitiated)
        {
            if (ScreamerVersion.SquirrelUpdateEndpoint == null)
            {
                return SafeTask.CompletedTask;
            }

            if (!EnvironmentHelper.IsSquirrelDeployed)
            {
                return SafeTask.Run(() => CheckForUpdates(userInitiated), !userInitiated);
            }

            return SafeTask.Run(() => UpdateApplication(userInitiated), !userInitiated);
        }

        private async Task CheckForUpdates(bool userInitiated)
        {
            var releasesContent = await getHttpClient()
                .GetStringAsync(new Uri(ScreamerVersion.SquirrelUpdateEndpoint.OriginalString + "RELEASES"));

            var updateInfo = ApplicationInfo.FromSquirrelReleases(releasesContent);

            NotifyUpdate(userInitiated, updateInfo?.Version);
        }

        private async Task UpdateApplication(bool userInitiated)
        {
            using (var updateManager = new UpdateManager(ScreamerVersion.SquirrelUpdateEndpoint.OriginalString, "ScreamerPreview"))
            {
                var releaseEntry = await updateManager.UpdateApp();
                NotifyUpdate(userInitiated, releaseEntry?.Version.Version);
            }
        }

        private void NotifyUpdate(bool userInitiated, Version version)
        {
            // Version.CompareTo(null) returns a positive value, so a null version from either path
            // counts as no update.
            if (ScreamerVersion.Version.CompareTo(version) < 0)
            {
                dispatcher.Publish(new ApplicationUpgradeAvailable());
            }
            else if (userInitiated)
            {
                dispatcher.Publish(new ApplicationUpgradeNotFound());
            }
        }
    }

}
