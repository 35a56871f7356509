/*
 * Prevents Windows from sleeping while the latest stream session is active, connecting or stalled
 * and the PreventComputerSleep setting is on. Two triggers feed the same check: StateChanged
 * messages for the latest stream context, and settings updates, which re-read the factory's latest
 * context. The result is compared with a static cached flag, and only a change reaches Windows,
 * through SetThreadExecutionState invoked via the UI marshaler.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Streaming.Events;
// ReSharper disable InconsistentNaming
// ReSharper disable MergeConditionalExpression
// ReSharper disable ConditionIsAlwaysTrueOrFalse
// ReSharper disable UnusedVariable
#pragma warning disable MA0026

namespace Screamer.Core.Ui.Services;

/// <summary>
/// Keeps Windows awake while a stream is active, connecting or stalled and the user setting
/// allows it; re-evaluated on every latest-stream state change and every settings update.
/// </summary>
public sealed class PowerHandler :
    IDisposable,
    IHostedService,
    IObserve<StateChanged>
{
    /// <summary>
    /// Last value sent to Windows; static, so every instance shares it, and it starts false, so an
    /// evaluation that also gives false makes no native call.
    /// </summary>
    private static bool _updatedSleepState;
    private readonly IDisposable _disposer;
    private readonly IUiMarshaler _uiMarshaler;
    private readonly ISettings<UserSettings> _userSettings;
    private bool _disposed;

    public PowerHandler(
        ISettings<UserSettings> userSettings,
        IStreamContextFactory streamContextFactory,
        IUiMarshaler uiMarshaler)
    {
        _userSettings = userSettings;
        _uiMarshaler = uiMarshaler;
        // The subscription is ended in Dispose; the returned task is discarded, so settings
        // updates don't wait for the native call.
        _disposer = new CompositeDisposable(
            _userSettings.WhenUpdated.Subscribe(update => _ = UpdateSleepState(streamContextFactory.Latest, _userSettings.Value))
        );
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposer.Dispose();

        _disposed = true;
    }

    public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task Handle(StateChanged message)
    {
        // State changes of streams other than the latest are ignored, so an older session ending
        // cannot release the block held for the current one.
        if (!message.Context.IsLatest)
        {
            return Task.CompletedTask;
        }

        return UpdateSleepState(message.Context, _userSettings.Value);
    }

    private Task UpdateSleepState(StreamContext context, UserSettings userSettings)
    {
        var preventSleep = userSettings.Playback.PreventComputerSleep
                           && context.Session.State is
                               StreamSessionState.Active or StreamSessionState.Connecting or
                               StreamSessionState.Stalled;

        // Example: with the setting on, going from Connecting to Active yields true twice, and the
        // second call returns here without touching Windows.
        if (preventSleep == _updatedSleepState)
        {
            return Task.CompletedTask;
        }

        // The cache is set before the marshaled call runs, so a repeat evaluation with the same
        // result returns early even while that call is pending.
        _updatedSleepState = preventSleep;

        return _uiMarshaler.Invoke(() =>
        {
            // With EsContinuous the state stays set for the calling thread until changed, so
            // setting and clearing both run on the marshaled UI thread; true keeps display and
            // system awake, false passes EsContinuous alone to clear them, and the returned
            // previous state is discarded.
            _ = NativeMethods.SetThreadExecutionState(
                preventSleep
                    ? NativeMethods.ExecutionState.EsDisplayRequired | NativeMethods.ExecutionState.EsSystemRequired |
                      NativeMethods.ExecutionState.EsContinuous
                    : NativeMethods.ExecutionState.EsContinuous);

            return Task.CompletedTask;
        });
    }

    [SuppressMessage("Design", "MA0099:Use Explicit enum value instead of 0", Justification =
            "Better expresses intent as a multi-flag state-reset value")]
    private static class NativeMethods
    {
        [Flags]
        public enum ExecutionState : uint
        {
            EsSystemRequired = 0x00000001,
            EsDisplayRequired = 0x00000002,
            EsContinuous = 0x80000000
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [SuppressMessage("Interoperability", "CA1401:P/Invokes should not be visible", Justification = "Native method")]
        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Native method")]
        public static extern ExecutionState SetThreadExecutionState(ExecutionState esFlags);
    }
}
