/*
 * Implements IStreamModel with fixed sample values and ignores every context argument, so a view
 * can show a playing station without any real stream. Queries return constants, control methods
 * finish at once, and the connect methods refuse to run.
 */
using Screamer.Core.Configuration;
using Screamer.Core.Models;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Screamer.Core.Ui.ApplicationModels.Streaming;

public class DesignerStreamModel : IStreamModel
{
    /// <summary>
    /// Observable.Empty completes immediately without emitting, so subscribers never receive
    /// updates.
    /// </summary>
    private readonly IObservable<IStreamContextEvent> whenUpdated = Observable.Empty<IStreamContextEvent>();

    public IObservable<IStreamContextEvent> WhenUpdated
        => this.whenUpdated;

    /// <summary>
    /// Reports that playback can resume but not stop; Resume, Stop and StopAll complete immediately
    /// and do nothing.
    /// </summary>
    public bool CanResume(StreamContext? context = null) => true;
    public bool CanStop(StreamContext? context = null) => false;

    /// <summary>
    /// The connect methods throw NotSupportedException instead of returning a context.
    /// </summary>
    public Task<StreamContext> ConnectToRandom() => throw new NotSupportedException();
    public Task<StreamContext> ConnectToStation(Station station) => throw new NotSupportedException();
    public Task<StreamContext> ConnectToUrl(Uri url) => throw new NotSupportedException();

    public Task Resume(StreamContext? context = null)
        => Task.CompletedTask;

    public Task Stop(StreamContext? context = null)
        => Task.CompletedTask;

    public Task StopAll()
        => Task.CompletedTask;

    public string GetMessengerString(StreamContext? context = null)
        => "𝕏:ixsato⋮𝔽𝔹:ixsato";

    /// <summary>
    /// Always Active, regardless of the state text returned below.
    /// </summary>
    public StreamSessionState GetState(StreamContext? context = null)
        => StreamSessionState.Active;

    public string GetStateDescription(StreamContext? context = null)
        => "3585818|192|MP3|Starting";

    public string GetStationName(StreamContext? context = null)
        => $"Screamer v{ScreamerVersion.VersionString} [91: cool-jazzrock]";

    /// <summary>
    /// 537 seconds is 8 min 57 s; the track time below is 84 seconds, or 1 min 24 s.
    /// </summary>
    public TimeSpan GetStationTime(StreamContext? context = null)
        => TimeSpan.FromSeconds(537);

    public Uri? GetStationUrl(StreamContext? context = null)
        => ScreamerVersion.WebAddress;

    /// <summary>
    /// Returns null through the null-forgiving operator despite the non-nullable return type.
    /// </summary>
    public Uri GetStreamUrl(StreamContext? context = null)
        => null!;

    public bool HasTrackName(StreamContext? context = null)
        => true;

    public string GetTrackName(StreamContext? context = null)
        => "💩 ~ Never Gonna Give You Up";

    public TimeSpan GetTrackTime(StreamContext? context = null)
        => TimeSpan.FromSeconds(84);
}
