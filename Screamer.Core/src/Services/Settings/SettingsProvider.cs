/*
 * Holds one settings object of type TSettings that is loaded from a JSON file and written back
 * after changes. The file is read once, by a lazy task on the thread pool, started by the first
 * `Value` or `ReadAsync` call or by host start. `Value` and `ReadAsync` return the cached object
 * once it exists, and otherwise wait for that task. `Modify` runs the caller's action under a
 * lock, queues the object on a throttled save pipeline and announces the change to subscribers and
 * through the dispatcher. `StopAsync` writes the current object directly, and after `Dispose` both
 * `Modify` and `Write` throw `ObjectDisposedException`.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Diagnostics;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Settings.Events;
using Screamer.Core.Services.Storage;

namespace Screamer.Core.Services.Settings;

public sealed partial class SettingsProvider<TSettings> : ISettings<TSettings>, IHostedService
	where TSettings : class, new()
{
	private readonly CompositeDisposable _disposable;
	private readonly IFileReference _fileReference;
	private readonly Subject<ISettingsUpdated<TSettings>> _updateSubject = new();
	private readonly IDispatcher _dispatcher;
	private readonly JsonSerializerContext _serializerContext;
	private readonly Subject<TSettings> _saveSubject = new();
	private readonly ILogger _logger;
	private readonly object _lock = new();

	private bool _disposed;
	private TSettings? _settings;
	private readonly Lazy<Task<TSettings>> _loadTask;

	public SettingsProvider(IDispatcher dispatcher, JsonSerializerContext serializerContext, ILogger<SettingsProvider<TSettings>> logger, IFileProvider fileProvider, string fileName)
	{
		Guard.IsNotNullOrWhiteSpace(fileName);
		_dispatcher = dispatcher;
		_serializerContext = serializerContext;
		_logger = logger;
		_fileReference = fileProvider.GetFileReference(fileName);
		// Throttle collapses a burst of saves into one write of the latest object, made after 2500
		// ms with no new save; for example, saves at 0 ms and 1000 ms produce a single write near
		// 3500 ms, run on the task pool.
		_disposable = new CompositeDisposable(
			_saveSubject.Throttle(TimeSpan.FromMilliseconds(2500))
			            .ObserveOn(TaskPoolScheduler.Default)
			            .SubscribeAsync(settings => _fileReference.WriteJsonAsync(serializerContext, settings)));
		// Lazy makes the file read happen at most once, and the task also stores its result in
		// `_settings`, so later reads skip waiting on the task.
		_loadTask = new Lazy<Task<TSettings>>(() => Task.Run(async () => _settings = await LoadSettings().ConfigureAwait(false)));
	}

	public TSettings Value => _settings ?? _loadTask.Value.ConfigureAwait(false).GetAwaiter().GetResult();
	public IObservable<ISettingsUpdated<TSettings>> WhenUpdated => _updateSubject.AsObservable().ObserveOn(TaskPoolScheduler.Default);

	public void Dispose()
	{
		// A second `Dispose` call does nothing.
		if (_disposed)
		{
			return;
		}

		// Disposing the composite first ends the throttled save subscription before its source
		// subject is disposed.
		_disposable.Dispose();
		_updateSubject.Dispose();
		_saveSubject.Dispose();
		_fileReference.Dispose();

		_disposed = true;
	}

	public Task StartAsync(CancellationToken cancellationToken)
	{
		if (!_loadTask.IsValueCreated)
		{
			// Touching `Value` starts the background load without waiting for it.
			_ = _loadTask.Value;
		}

		return Task.CompletedTask;
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		// While the load has not finished there is nothing to write, so a file that was never read
		// is not overwritten with defaults.
		if (_settings != null)
		{
			return _fileReference.WriteJsonAsync(_serializerContext, _settings);
		}
		return Task.CompletedTask;
	}

	private async Task<TSettings> LoadSettings()
	{
		// Defaults come from the parameterless constructor and are returned when the file is
		// missing, cannot be read, or deserializes to null.
		TSettings settings = new();
		if (!_fileReference.Exists())
		{
			return settings;
		}

		try
		{
			settings = await _fileReference.ReadJsonAsync<TSettings>(_serializerContext) ?? settings;
		}
		catch (Exception ex)
		{
			// A failed read is logged as a warning and the defaults are used rather than failing
			// the load.
			LogCouldNotLoadConfig(ex);
		}

		return settings;
	}

	public async Task<TSettings> ReadAsync()
	{
		return _settings ?? await _loadTask.Value.ConfigureAwait(false);
	}

	public void Modify(Action<TSettings> action)
	{
		Guard.IsNotNull(action);
		Modify(action, true);
	}

	public void Modify(Action<TSettings> action, bool persistChanges)
	{
		Guard.IsNotNull(action);
		if (_disposed)
		{
			throw new ObjectDisposedException("Settings for type " + typeof(TSettings).ToString() + " have been disposed.");
		}

		// The lock keeps concurrent `Modify` actions from running at once; reading `Value` here
		// may block until the load completes.
		lock (_lock)
		{
			action.Invoke(Value);
		}

		// With `persistChanges` false the change is still announced but not queued for saving,
		// though `StopAsync` writes it at shutdown.
		if (persistChanges)
		{
			_saveSubject.OnNext(Value);
		}

		Log_TriggeringUpdateSubjectForFileName(_fileReference.Filename);

		// Both notifications wrap the live object that `Value` returns.
		_updateSubject.OnNext(new SettingsUpdated<TSettings>(Value));
		_dispatcher.Publish(new SettingsUpdated<TSettings>(Value));
	}

	public void Write()
	{
		if (_disposed)
		{
			throw new ObjectDisposedException("Settings for type " + typeof(TSettings).ToString() + " have been disposed.");
		}

		// Queues a save through the same throttle without notifying subscribers.
		_saveSubject.OnNext(Value);
	}

	[LoggerMessage(EventId = 0, Message = "Triggering update subject of {filename}", Level = LogLevel.Trace)]
	partial void Log_TriggeringUpdateSubjectForFileName(string filename);

	[LoggerMessage(EventId = 1, Message = "Could not load configuration store", Level = LogLevel.Warning)]
	partial void LogCouldNotLoadConfig(Exception ex);
}
