/*
 * Hosted service that maps the global media Play, Play/Pause and Stop keys onto the shared stream
 * model while the host runs. StartAsync registers the three hotkeys and keeps each registration,
 * and StopAsync disposes them. Each handler first asks the stream model whether its action is
 * allowed, and otherwise returns a completed task.
 */
using Microsoft.Extensions.Hosting;
using Screamer.Core.Ui.ApplicationModels.Streaming;
using System.Threading;
using System.Threading.Tasks;
using TinyHotKey;

namespace Screamer.Ui.Desktop.Services
{
    public class HotKeyService : IHostedService
    {
        private readonly ITinyHotKey tinyHotKey;
        private readonly IStreamModel streamModel;
        ITinyHotKeyRegistration playRegistration;
        ITinyHotKeyRegistration playPauseRegistration;
        ITinyHotKeyRegistration stopRegistration;

        public HotKeyService(ITinyHotKey tinyHotKey, IStreamModel streamModel)
        {
            this.tinyHotKey = tinyHotKey;
            this.streamModel = streamModel;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // The registrations are kept in fields because disposing them in StopAsync is what
            // releases the hotkeys.
            playRegistration = tinyHotKey.RegisterHotKey(Modifier.None, Key.Play, Play);
            playPauseRegistration = tinyHotKey.RegisterHotKey(Modifier.None, Key.MediaPlayPause, PlayPause);
            stopRegistration = tinyHotKey.RegisterHotKey(Modifier.None, Key.MediaStop, Stop);

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // The null-conditional calls let StopAsync run even if StartAsync never assigned the
            // registrations.
            playRegistration?.Dispose();
            playPauseRegistration?.Dispose();
            stopRegistration?.Dispose();

            return Task.CompletedTask;
        }

        private Task Play()
        {
            if (streamModel.CanResume())
            {
                return streamModel.Resume();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Resume takes priority. If the stream can resume it resumes, otherwise if it can stop it
        /// stops, so the one key toggles between the two states.
        /// </summary>
        private Task PlayPause()
        {
            if (streamModel.CanResume())
            {
                return streamModel.Resume();
            }

            if (streamModel.CanStop())
            {
                return streamModel.Stop();
            }

            return Task.CompletedTask;
        }

        private Task Stop()
        {
            if (streamModel.CanStop())
            {
                return streamModel.Stop();
            }

            return Task.CompletedTask;
        }
    }
}
