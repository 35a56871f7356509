using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Diagnostics;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Models.VolumeControl;
using Screamer.Core.Models.VolumeControl.Events;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Settings.Events;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Ui.ApplicationModels.Autostop.Events;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Core.Ui.ApplicationModels.Streaming.Commands;
using Screamer.Core.Ui.Messages.Commands;

#nullable enable
namespace Screamer.Core.Ui.ApplicationModels.Autostop
{
	public partial class AutostopModel : IAutostopModel, IDisposable, IObserve<VolumeChanged>, IObserve<StateChanged>
	{
		/// <summary>
		/// Used both to publish events (AutostopEnabled, AutostopDisabled, StoppedPlayback) and to
		/// execute commands (ShowSystemNotification, StopAll).
		/// </summary>
		private readonly IDispatcher dispatcher;

		private readonly IStreamContextFactory streamContextFactory;

		private readonly ISettings<UserSettings> userSettings;

		private readonly ILogger<AutostopModel> logger;

		/// <summary>
		/// Holds only the settings subscription, and is released in Dispose together with the
		/// timers.
		/// </summary>
		private readonly CompositeDisposable subscriptions;

		/// <summary>
		/// Fires the one-minute warning; autoStopTimer fires the actual stop. ArmAutoStop and
		/// DisarmAutoStop always reschedule both timers together.
		/// </summary>
		private readonly Timer autoStopPendingTimer;

		private readonly Timer autoStopTimer;

		/// <summary>
		/// Records which rule armed the timers. A null-duration UpdateAutostop acts only on Off and
		/// Muted, so mute or setting changes never replace a manual arm.
		/// </summary>
		private AutostopState autostopState;

		private bool disposed;

		/// <summary>
		/// Holds DateTime.MaxValue after a disarm, which DisarmAutoStop uses as its "nothing armed"
		/// marker. Before any arm or disarm it holds default(DateTime).
		/// </summary>
		private DateTime _StopAtTime;

		public DateTime StopAtTime
		{
			get
			{
				return _StopAtTime;
			}
		}

		[LoggerMessage(EventId = 0, Level = LogLevel.Debug, Message = "Starting auto stop timer with delay {delay} and state {state}")]
		private partial void LogStart(TimeSpan delay, AutostopState state);

		[LoggerMessage(EventId = 1, Level = LogLevel.Debug, Message = "Stopping auto stop timer")]
		private partial void LogStop();

		public AutostopModel(IDispatcher dispatcher, IStreamContextFactory streamContextFactory, ISettings<UserSettings> userSettings, ILogger<AutostopModel> logger)
		{
			this.dispatcher = dispatcher;
			this.streamContextFactory = streamContextFactory;
			this.userSettings = userSettings;
			this.logger = logger;
			// A due time of -1 (Timeout.Infinite) creates the timers stopped, so nothing fires
			// until ArmAutoStop calls Change.
			autoStopPendingTimer = new Timer(OnAutostopPendingTimerElapsed, null, -1, -1);
			autoStopTimer = new Timer(OnAutostopTimerElapsed, null, -1, -1);
			// Settings changes re-evaluate the muted rule, so turning AutoStopWhenMuted on while
			// muted arms the timer, and turning it off disarms a muted one.
			subscriptions = new CompositeDisposable(new IDisposable[1]
			{
				userSettings.WhenUpdated.Subscribe(OnUserSettingsUpdated)
			});
		}

		private void OnStopAtTimeChanged(DateTime stopAtTime)
		{
			_StopAtTime = stopAtTime;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Setting disposed also makes UpdateAutostop and both timer handlers return early, so a
		/// callback that runs after disposal does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					subscriptions.Dispose();
					autoStopPendingTimer.Dispose();
					autoStopTimer.Dispose();
				}
				disposed = true;
			}
		}

		/// <summary>
		/// A zero duration is accepted and gives both timers a due time of 0, so the warning and
		/// the stop run almost at once. Calling it again reschedules both timers to the new
		/// duration.
		/// </summary>
		public void SetAutostop(TimeSpan duration)
		{
			if (duration.Ticks < 0)
			{
				throw new ArgumentOutOfRangeException("duration");
			}
			UpdateAutostop(duration);
		}

		public void CancelAutostop()
		{
			DisarmAutoStop();
		}

		/// <summary>
		/// A non-null duration means a manual arm; null means re-evaluate the muted rule. Example:
		/// in state Off with the stream muted and AutoStopWhenMuted on, it arms for 10 minutes in
		/// state Muted. In state Manual neither switch case matches, so only a disconnection
		/// cancels a manual arm.
		/// </summary>
		private void UpdateAutostop(TimeSpan? duration)
		{
			if (disposed)
			{
				return;
			}
			// A dropped connection disarms every state, and a manual request made while
			// disconnected disarms instead of arming, so no AutostopEnabled is published.
			if (!streamContextFactory.Latest.IsConnected())
			{
				DisarmAutoStop();
				return;
			}
			if (duration.HasValue)
			{
				ArmAutoStop(duration.Value, AutostopState.Manual);
				// Published after ArmAutoStop so the event carries the newly computed StopAtTime.
				dispatcher.Publish(new AutostopEnabled(StopAtTime));
				return;
			}
			IVolumeControlFeature volumeControl = streamContextFactory.Latest.VolumeControl;
			switch (autostopState)
			{
			case AutostopState.Off:
				if (volumeControl.Muted && userSettings.Value.Playback.AutoStopWhenMuted)
				{
					ArmAutoStop(TimeSpan.FromMinutes(10.0), AutostopState.Muted);
				}
				break;
			case AutostopState.Muted:
				if (!volumeControl.Muted || !userSettings.Value.Playback.AutoStopWhenMuted)
				{
					DisarmAutoStop();
				}
				break;
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread from the timer callback. In state Off nothing is shown; in
		/// Muted the notice appears only if the setting is still on.
		/// </summary>
		private void HandleAutostopTimerPending()
		{
			if (disposed || !streamContextFactory.Latest.IsConnected())
			{
				return;
			}
			switch (autostopState)
			{
			case AutostopState.Muted:
				if (userSettings.Value.Playback.AutoStopWhenMuted)
				{
					dispatcher.Execute(new ShowSystemNotification(Texts.Autostop_Title, Texts.Autostop_MutedDescription_1, NotificationType.Neutral));
				}
				break;
			case AutostopState.Manual:
				dispatcher.Execute(new ShowSystemNotification(Texts.Autostop_Title, Texts.Autostop_ManualDescription_1, NotificationType.Neutral));
				break;
			}
		}

		/// <summary>
		/// Stop path for both states; for a muted arm, StoppedPlayback is published only if the
		/// setting is still on.
		/// </summary>
		private void HandleAutostopTimer()
		{
			if (disposed || !streamContextFactory.Latest.IsConnected())
			{
				return;
			}
			switch (autostopState)
			{
			case AutostopState.Muted:
				if (userSettings.Value.Playback.AutoStopWhenMuted)
				{
					dispatcher.Publish(new StoppedPlayback(null, "autostop (muted)"));
				}
				break;
			case AutostopState.Manual:
				dispatcher.Publish(new StoppedPlayback(null, "autostop (manual)"));
				break;
			}
			// StopAll and the disarm run for every state; turning the muted setting off disarms a
			// muted auto-stop in UpdateAutostop, before it gets here.
			dispatcher.Execute(new StopAll());
			DisarmAutoStop();
		}

		/// <summary>
		/// The message contents are ignored; any volume or stream-state change simply re-runs the
		/// muted-rule check.
		/// </summary>
		public Task Handle(VolumeChanged message)
		{
			UpdateAutostop(null);
			return Task.CompletedTask;
		}

		public Task Handle(StateChanged message)
		{
			UpdateAutostop(null);
			return Task.CompletedTask;
		}

		private void ArmAutoStop(TimeSpan duration, AutostopState state)
		{
			LogStart(duration, state);
			// StopAtTime is local time (DateTime.Now), computed when arming rather than when the
			// timers fire.
			OnStopAtTimeChanged(DateTime.Now + duration);
			// The warning fires one minute before the stop: a 10-minute muted arm gives 540000 ms
			// here and 600000 ms below; durations under one minute warn at once. The (int) casts
			// overflow for durations beyond about 24.8 days, so Change would throw.
			autoStopPendingTimer.Change(Math.Max(0, (int)duration.Add(TimeSpan.FromMinutes(-1.0)).TotalMilliseconds), -1);
			autoStopTimer.Change((int)duration.TotalMilliseconds, -1);
			// Set last, after both timers have been rescheduled.
			autostopState = state;
		}

		/// <summary>
		/// The MaxValue check makes repeated calls no-ops after the first. AutostopDisabled is
		/// published only for manual arms, matching AutostopEnabled, which is published only on the
		/// manual path.
		/// </summary>
		private void DisarmAutoStop()
		{
			if (!(StopAtTime == DateTime.MaxValue))
			{
				LogStop();
				OnStopAtTimeChanged(DateTime.MaxValue);
				if (autostopState == AutostopState.Manual)
				{
					dispatcher.Publish(new AutostopDisabled());
				}
				// A due time of -1 stops a timer without disposing it, so the same timers can be
				// re-armed later.
				autoStopPendingTimer.Change(-1, -1);
				autoStopTimer.Change(-1, -1);
				autostopState = AutostopState.Off;
			}
		}

		private void OnAutostopPendingTimerElapsed(object? state)
		{
			HandleAutostopTimerPending();
		}

		private void OnAutostopTimerElapsed(object? state)
		{
			HandleAutostopTimer();
		}

		private void OnUserSettingsUpdated(ISettingsUpdated<UserSettings> _)
		{
			UpdateAutostop(null);
		}
	}
	public class DesignerAutostopModel : IAutostopModel
	{
		private readonly DateTime _StopAtTime = DateTime.Now.AddSeconds(187.0);

		public DateTime StopAtTime
		{
			get
			{
				return _StopAtTime;
			}
		}

		public void CancelAutostop()
		{
		}

		public void SetAutostop(TimeSpan duration)
		{
		}
	}
}
namespace Screamer.Core.Ui.ApplicationModels.Autostop.Events
{
	/// <summary>
	/// Carries no data; subscribers learn only that a manual auto-stop was cleared.
	/// </summary>
	public class AutostopDisabled : IEvent
	{
	}
	/// <summary>
	/// AtTime is the local stop time taken from StopAtTime right after arming.
	/// </summary>
	public class AutostopEnabled : IEvent
	{
		private readonly DateTime atTime;

		public DateTime AtTime
		{
			get
			{
				return atTime;
			}
		}

		public AutostopEnabled(DateTime atTime)
		{
			this.atTime = atTime;
		}
	}
}
namespace Screamer.Core.Ui.ApplicationModels
{
	public class DesignerAlbumArtModel : IAlbumArtModel
	{
		private readonly bool _ShowAlbumArt;

		private readonly IObservable<IEvent> _WhenUpdated = Observable.Empty<IEvent>();

		public bool ShowAlbumArt
		{
			get
			{
				return _ShowAlbumArt;
			}
		}

		public IObservable<IEvent> WhenUpdated
		{
			get
			{
				return _WhenUpdated;
			}
		}

		public bool CycleAlbumArt(StreamContext? context = null)
		{
			return false;
		}

		public Task<AlbumArtImage?> GetAlbumArt(StreamContext? context = null)
		{
			return Task.FromResult((AlbumArtImage?)null);
		}

		public bool ToggleAlbumArt()
		{
			return true;
		}
	}
	public class DesignerApplicationModel : IApplicationModel
	{
		public Task CheckForUpgrades()
		{
			return Task.CompletedTask;
		}

		public Task UpdateStations(bool requestedByUser)
		{
			return Task.CompletedTask;
		}

		public Task Shutdown()
		{
			return Task.CompletedTask;
		}
	}
	public class DesignerLevelMeterModel : ILevelMeterModel
	{
		private readonly bool _VisualizationActive = true;

		private readonly int _VisualizationFrequency = 60;

		private readonly IObservable<IEvent> _WhenUpdated = Observable.Empty<IEvent>();

		public bool VisualizationActive
		{
			get
			{
				return _VisualizationActive;
			}
		}

		public int VisualizationFrequency
		{
			get
			{
				return _VisualizationFrequency;
			}
		}

		public IObservable<IEvent> WhenUpdated
		{
			get
			{
				return _WhenUpdated;
			}
		}

		/// <summary>
		/// Fills only an array of exactly two elements (0.4 and 0.6) and returns true. For any
		/// other length it returns false and leaves the array untouched; the reference itself is
		/// never replaced.
		/// </summary>
		public bool GetCurrentLevels(ref float[] levels)
		{
			if (levels.Length != 2)
			{
				return false;
			}
			levels[0] = 0.4f;
			levels[1] = 0.6f;
			return true;
		}

		/// <summary>
		/// Ignores the context and returns the same fixed levels.
		/// </summary>
		public bool GetCurrentLevels(StreamContext context, ref float[] levels)
		{
			return GetCurrentLevels(ref levels);
		}
	}
	/// <summary>
	/// Both streams complete at once without emitting, so subscribers receive nothing.
	/// </summary>
	public class DesignerLogModel : ILogModel
	{
		private readonly IObservable<IStreamContextEvent> _WhenConnecting = Observable.Empty<IStreamContextEvent>();

		private readonly IObservable<LogMessage> _WhenMessage = Observable.Empty<LogMessage>();

		public IObservable<IStreamContextEvent> WhenConnecting
		{
			get
			{
				return _WhenConnecting;
			}
		}

		public IObservable<LogMessage> WhenMessage
		{
			get
			{
				return _WhenMessage;
			}
		}
	}
}
namespace Screamer.Core.Ui.ApplicationModels.Favorites.Commands
{
	/// <summary>
	/// Guard rejects a null, empty or whitespace-only id by throwing, so every instance carries a
	/// usable id.
	/// </summary>
	public class AddFavorite : ICommand
	{
		private readonly string stationId;

		public string StationId
		{
			get
			{
				return stationId;
			}
		}

		public AddFavorite(string stationId)
		{
			Guard.IsNotNullOrWhiteSpace(stationId, "stationId");
			this.stationId = stationId;
		}
	}
	/// <summary>
	/// Applies the same id validation as AddFavorite.
	/// </summary>
	public class ToggleFavorite : ICommand
	{
		private readonly string stationId;

		public string StationId
		{
			get
			{
				return stationId;
			}
		}

		public ToggleFavorite(string stationId)
		{
			Guard.IsNotNullOrWhiteSpace(stationId, "stationId");
			this.stationId = stationId;
		}
	}
}
namespace Screamer.Core.Ui.ApplicationModels.Favorites
{
	public class DesignerFavoriteModel : IFavoriteModel
	{
		private readonly IReadOnlyList<Station> _Favorites = Array.Empty<Station>();

		private readonly IObservable<IEvent> _WhenUpdated = Observable.Empty<IEvent>();

		public IReadOnlyList<Station> Favorites
		{
			get
			{
				return _Favorites;
			}
		}

		public IObservable<IEvent> WhenUpdated
		{
			get
			{
				return _WhenUpdated;
			}
		}

		public Task AddFavorite(string stationId)
		{
			return Task.CompletedTask;
		}

		public bool CanToggleFavorite(Station? station = null)
		{
			return true;
		}

		public bool IsFavorite(Station? station = null)
		{
			return false;
		}

		public Task<bool> ToggleFavorite(Station? station = null)
		{
			return Task.FromResult(result: true);
		}
	}
}
namespace Screamer.Core.Ui.ApplicationModels.Favorites.Events
{
	/// <summary>
	/// Raised with a validated, non-blank station id.
	/// </summary>
	public class FavoriteAdded : IEvent
	{
		private readonly string stationId;

		public string StationId
		{
			get
			{
				return stationId;
			}
		}

		public FavoriteAdded(string stationId)
		{
			Guard.IsNotNullOrWhiteSpace(stationId, "stationId");
			this.stationId = stationId;
		}
	}
	/// <summary>
	/// Uses the same validation as FavoriteAdded, so both events always carry a usable id.
	/// </summary>
	public class FavoriteRemoved : IEvent
	{
		private readonly string stationId;

		public string StationId
		{
			get
			{
				return stationId;
			}
		}

		public FavoriteRemoved(string stationId)
		{
			Guard.IsNotNullOrWhiteSpace(stationId, "stationId");
			this.stationId = stationId;
		}
	}
}
