/*
 * Stops playback when the workspace locks, if the user enabled auto-stop on lock and the latest
 * stream context is connected, then publishes a StoppedPlayback event giving that reason.
 */
using System.Threading.Tasks;

using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Ui.Messages.Events;

namespace Screamer.Core.Ui.Services
{
  public class WorkspaceHandler : IObserve<WorkspaceStateChange>
	{
		#region Constructors

    public WorkspaceHandler(IDispatcher dispatcher, IStreamContextFactory streamContextFactory, ISettings<UserSettings> userSettings)
		{
			this.dispatcher = dispatcher;
			this.streamContextFactory = streamContextFactory;
			this.userSettings = userSettings;
		}

		#endregion

		#region Public Methods

    public async Task Handle(WorkspaceStateChange message)
		{
			// Other states do nothing; settings are read on each message, so a changed option
			// applies to the next lock.
			if (message.State is WorkspaceState.Locked && userSettings.Value.Playback.AutoStopWhenWorkspaceIsLocked && streamContextFactory.Latest.IsConnected())
			{
			  // Stops every context, not just the latest, and finishes before the event is
			  // published.
			  await streamContextFactory.Contexts.StopAllAsync();

				await dispatcher.Publish(new StoppedPlayback(null, "Playback was automatically stopped because the workspace was locked."));
			}
		}

		#endregion

		#region Private Fields

		private readonly IDispatcher dispatcher;
		private readonly IStreamContextFactory streamContextFactory;
		private readonly ISettings<UserSettings> userSettings;

		#endregion
	}
}
