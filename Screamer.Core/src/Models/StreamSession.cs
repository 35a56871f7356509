/*
 * Holds the live state of one audio stream session and reports its changes through the dispatcher
 * as SessionUpdated, TrackUpdated and StateChanged events, each carrying the shared stream
 * context. That state covers title, website, track, source URL, format, bitrate and connection
 * state. Downloaded bytes enter through DataDownloaded and are written into a frame buffer that
 * UpdateStreamInfo creates for MPEG or Ogg streams. Frames parsed by that buffer come back through
 * OnMpegFrameReceived or OnOggFrameReceived, which refine bitrate, sample rate and format
 * description. SetState and UpdateTrack drive two clocks, stream time and track time, each kept as
 * an accumulated total plus a running start time. After Dispose, each public method that changes
 * or announces state returns without effect.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using CommunityToolkit.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration;
using Screamer.Core.Configuration.Settings.Device;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Endpoints;
using Screamer.Core.Services.Protocols;
using Screamer.Core.Services.Protocols.Mpeg;
using Screamer.Core.Services.Protocols.Ogg;
using Screamer.Core.Services.Statistics;
using Screamer.Core.Services.Streaming.Events;

namespace Screamer.Core.Models
{
    public partial class StreamSession : IDisposable
    {
        private readonly IDispatcher _dispatcher;
        private readonly StreamContext _streamContext;
        private bool _disposed;
        private readonly ILogger<StreamSession> _logger;
        private readonly IStatisticsService _statisticsService;


        /// <summary>
        /// Null until UpdateStreamInfo sees an MPEG or Ogg stream type; while null, DataDownloaded
        /// only reports byte counts to the statistics service.
        /// </summary>
        private IFrameBuffer? _frameBuffer;
        /// <summary>
        /// Running start times: both are set when the state becomes Active and cleared on
        /// Connecting, Inactive or Stalled; null means that clock is not currently counting.
        /// </summary>
        private DateTime? _startTimeTrack;
        private DateTime? _startTimeStream;

        /// <summary>
        /// Time counted before the last pause. The Total properties add the running part, so Active
        /// for 60 s, then Stalled, leaves 60 s here; 30 s more of Active then reads as 90 s.
        /// </summary>
        private TimeSpan _accumulatedStreamingTime = TimeSpan.Zero;
        private TimeSpan _accumulatedTrackTime = TimeSpan.Zero;

        /// <summary>
        /// Owns the current frame buffer together with its frame subscription, so one Dispose
        /// releases both; UpdateStreamInfo disposes it before building a replacement.
        /// </summary>
        [NonSerialized] private CompositeDisposable? _subscriptions;

        /// <summary>
        /// Guard throws if context or sources is null. Title and website come from the station only
        /// when it is not empty; otherwise they keep their defaults of an empty title and
        /// ScreamerVersion.WebAddress.
        /// </summary>
        public StreamSession(IServiceProvider serviceProvider, StreamContext context, IReadOnlyList<Uri> sources)
        {
            Guard.IsNotNull(context);
            Guard.IsNotNull(sources);

            _streamContext = context;
            _dispatcher = serviceProvider.GetRequiredService<IDispatcher>();
            _logger = serviceProvider.GetRequiredService<ILogger<StreamSession>>();
            _statisticsService = serviceProvider.GetRequiredService<IStatisticsService>();
            var endpointResolver = serviceProvider.GetRequiredService<IEndpointResolver>();

            Sources = sources;
            SourceStack = new SourceStack(sources, endpointResolver);

            if (context.Station.IsEmpty == false)
            {
                Title = context.Station.Title;
                WebsiteUrl = context.Station.WebsiteUrl;
            }
        }

        public IReadOnlyList<Uri> Sources { get; } = Array.Empty<Uri>();
        public SourceStack SourceStack { get; }

        public StreamSessionState State { get; private set; } = StreamSessionState.Inactive;

        private void SetSessionState(StreamSessionState value)
        {
            State = value;
        }

        public string Title { get; private set; } = string.Empty;

        private void SetTitle(string value)
        {
            Title = value;
        }

        public Uri WebsiteUrl { get; private set; } = ScreamerVersion.WebAddress;

        private void SetWebsiteUrl(Uri value)
        {
            WebsiteUrl = value;
        }

        public Track Track { get; private set; } = new Track();

        private void SetTrack(Track value)
        {
            Track = value;
        }

        public Uri? SourceUrl { get; private set; }

        public int Bitrate { get; private set; }

        private void SetBitrate(int value)
        {
            Bitrate = value;
        }

        public int SampleRate { get; private set; }

        private void SetSampleRate(int value)
        {
            SampleRate = value;
        }

        public StreamFormat StreamFormat { get; private set; }

        private void SetStreamFormat(StreamFormat value)
        {
            StreamFormat = value;
        }

        public string? StreamFormatDescription { get; private set; }

        public StreamType StreamType { get; private set; }

        private void SetStreamType(StreamType value)
        {
            StreamType = value;
        }

        public bool HasFramebuffer => _frameBuffer is not null;

        public string StateDescription
        {
            get
            {
                if (State == StreamSessionState.Inactive)
                    return "Idle";

                if (State == StreamSessionState.Connecting)
                    return "Connecting to Stream";

                if (State == StreamSessionState.Aborting)
                    return "Aborting";

                // Used only in states other than Inactive, Connecting and Aborting.
                var description = GetStreamDescription();
                // When bitrate, sample rate and format description are all unknown,
                // GetStreamDescription joins an empty list into an empty string, and the generic
                // label is shown instead.
                if (string.IsNullOrWhiteSpace(description))
                    return "Stream";

                return description;
            }
        }

        /// <summary>
        /// Recomputed from UtcNow on every read, so the value keeps growing while the start time is
        /// set and freezes once SetState folds it into the accumulated field.
        /// </summary>
        public TimeSpan TotalStreamingTime
        {
            get
            {
                var accumulatedTime = _accumulatedStreamingTime;
                var currentSessionDuration = _startTimeStream.HasValue
                    ? DateTime.UtcNow - _startTimeStream.Value
                    : TimeSpan.Zero;

                return accumulatedTime + currentSessionDuration;
            }
        }

        public TimeSpan TotalTrackTime
        {
            get
            {
                var accumulatedTime = _accumulatedTrackTime;
                var currentTrackDuration = _startTimeTrack.HasValue
                    ? DateTime.UtcNow - _startTimeTrack.Value
                    : TimeSpan.Zero;

                return accumulatedTime + currentTrackDuration;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the subscriptions are managed resources here; the _disposed flag makes repeated
        /// calls harmless and also stops every public method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
                _subscriptions?.Dispose();

            _disposed = true;
        }

        /// <summary>
        /// Bytes are counted even when no frame buffer exists yet; writing into the buffer is what
        /// eventually raises the frame callbacks below.
        /// </summary>
        public void DataDownloaded(ReadOnlyMemory<byte> memory)
        {
            if (_disposed)
                return;

            _statisticsService.ReportDownloadedBytes(memory.Length);
            _frameBuffer?.Write(memory);
        }

        /// <summary>
        /// Publishes both events unconditionally, session first and then track, so listeners can
        /// refresh everything, for example after RestoreState.
        /// </summary>
        public async Task NotifyChanged()
        {
            if (_disposed)
                return;

            await _dispatcher.Publish(new SessionUpdated(_streamContext)).ConfigureAwait(false);
            await _dispatcher.Publish(new TrackUpdated(_streamContext)).ConfigureAwait(false);
        }

        /// <summary>
        /// Assigns properties directly, so nothing is logged or published here. A null state object
        /// is skipped, a missing title becomes empty, and a missing website falls back to the
        /// default address.
        /// </summary>
        public void RestoreState(StreamState streamState, TrackState trackState)
        {
            if (_disposed)
                return;

            if (streamState is not null)
            {
                Title = streamState.Title ?? string.Empty;
                WebsiteUrl = streamState.WebsiteUrl ?? ScreamerVersion.WebAddress;
            }

            if (trackState is not null)
                Track = new Track(trackState);
        }

        /// <summary>
        /// A blank title or website is ignored, and a website must parse as an absolute URI. Both
        /// values are logged on every call, but SessionUpdated is published only when one of them
        /// differs from the current value; repeating the same title sends no event.
        /// </summary>
        public async Task UpdateMetadata(string title, string website)
        {
            if (_disposed)
                return;

            var haveSessionChanged = false;
            if (string.IsNullOrWhiteSpace(title) == false)
            {
                haveSessionChanged = !string.Equals(Title, title, StringComparison.Ordinal);
                SetTitle(title);

                MetadataReceived(title);
            }

            if (string.IsNullOrWhiteSpace(website) == false && Uri.TryCreate(website, UriKind.Absolute, out var uri))
            {
                // Compares the stored URI's original text with the raw input, and |= keeps a title
                // change already found.
                haveSessionChanged |= !string.Equals(WebsiteUrl?.OriginalString, website, StringComparison.Ordinal);
                SetWebsiteUrl(uri);

                MetadataReceived(uri);
            }

            if (!haveSessionChanged)
                return;

            await _dispatcher.Publish(new SessionUpdated(_streamContext)).ConfigureAwait(false);
        }

        /// <summary>
        /// Disposing the old subscriptions first stops the previous buffer from raising frames into
        /// this session before a new one is built. SessionUpdated goes out before the buffer is
        /// created, and stream types other than MPEG and Ogg get no buffer at all.
        /// </summary>
        public async Task UpdateStreamInfo(StreamType streamType, StreamFormat streamFormat, int bitrate, int sampleRate)
        {
            if (_disposed)
                return;

            _subscriptions?.Dispose();

            SetBitrate(bitrate);
            SetSampleRate(sampleRate);
            SetStreamFormat(streamFormat);
            SetStreamType(streamType);

            // Unlisted formats map to null, which GetStreamDescription then leaves out.
            StreamFormatDescription = streamFormat switch
            {
                StreamFormat.MPEG => "MP3",
                StreamFormat.Ogg => "Ogg Vorbis",
                StreamFormat.Aac => "ADIF/AAC",
                StreamFormat.HeAac => "ADTS/HEAAC",
                StreamFormat.WMA => "WMA",
                _ => null
            };

            StreamInformationUpdated(new Dictionary<string, object>
            {
                { nameof(bitrate), bitrate },
                { nameof(sampleRate), sampleRate },
                { nameof(streamFormat), streamFormat },
                { nameof(streamType), streamType }
            });

            await _dispatcher.Publish(new SessionUpdated(_streamContext)).ConfigureAwait(false);

            switch (streamType)
            {
                case StreamType.MPEG:
                {
                    var frameBuffer = new MpegFrameBuffer();
                    _frameBuffer = frameBuffer;
                    // The composite takes both the buffer and the async subscription, so disposing
                    // _subscriptions ends frame delivery and releases the buffer together.
                    _subscriptions = new CompositeDisposable(frameBuffer, frameBuffer.WhenFrameReceived.SubscribeAsync(OnMpegFrameReceived));
                    break;
                }
                case StreamType.Ogg:
                {
                    var frameBuffer = new OggFrameBuffer();
                    _frameBuffer = frameBuffer;
                    _subscriptions = new CompositeDisposable(frameBuffer, frameBuffer.WhenFrameReceived.SubscribeAsync(OnOggFrameReceived));
                    break;
                }
            }
        }

        /// <summary>
        /// A repeated state is ignored, so no StateChanged event is sent twice in a row. Connecting
        /// resets both clocks to zero, and Active starts both from now. Aborting leaves the clocks
        /// as they are.
        /// </summary>
        public async Task SetState(StreamSessionState state)
        {
            if (_disposed || State == state)
                return;

            if (state == StreamSessionState.Connecting)
            {
                _accumulatedStreamingTime = TimeSpan.Zero;
                _accumulatedTrackTime = TimeSpan.Zero;

                _startTimeStream = null;
                _startTimeTrack = null;
            }

            if (state == StreamSessionState.Active)
            {
                _startTimeStream = DateTime.UtcNow;
                _startTimeTrack = DateTime.UtcNow;
            }

            // The Total getters must be read before the start times are cleared; in the other
            // order the running part would be lost, and a 45 s stretch of Active would add
            // nothing.
            if (state == StreamSessionState.Inactive || state == StreamSessionState.Stalled)
            {
                _accumulatedStreamingTime = TotalStreamingTime;
                _accumulatedTrackTime = TotalTrackTime;

                _startTimeStream = null;
                _startTimeTrack = null;
            }

            SetSessionState(state);
            StateChanged(state);

            await _dispatcher.Publish(new StateChanged(_streamContext)).ConfigureAwait(false);
        }

        /// <summary>
        /// Null tracks or tracks equal to the current one are ignored. A new track restarts the
        /// track clock from zero at the current time, while stream time is untouched.
        /// </summary>
        public async Task UpdateTrack(Track track)
        {
            if (_disposed || track is null || Track.Equals(track))
                return;

            SetTrack(track);
            _startTimeTrack = DateTime.UtcNow;
            _accumulatedTrackTime = TimeSpan.Zero;

            TrackChanged(track.DisplayTitle);

            await _dispatcher.Publish(new TrackUpdated(_streamContext)).ConfigureAwait(false);
        }

        /// <summary>
        /// Publishes even when the URL is unchanged, because no comparison is made.
        /// </summary>
        public async Task UpdateUrl(Uri sourceUrl)
        {
            if (_disposed)
                return;

            SourceUrl = sourceUrl;

            SourceUrlChanged(sourceUrl);

            await _dispatcher.Publish(new SessionUpdated(_streamContext)).ConfigureAwait(false);
        }


        /// <summary>
        /// Example: Bitrate 128000 and SampleRate 44100 give "128 kbit/s @ 44.1 kHz", and a format
        /// description of "MP3" is appended after a space. With no values, the result is an empty
        /// string.
        /// </summary>
        private string? GetStreamDescription()
        {
            var description = new List<string>();
            if (Bitrate > 0 && SampleRate > 0)
                description.Add($"{Bitrate / 1000.0:0} kbit/s @ {SampleRate / 1000.0:0.0} kHz");
            else if (Bitrate > 0)
                description.Add($"{Bitrate / 1000.0:0} kbit/s");
            else if (SampleRate > 0)
                description.Add($"{SampleRate / 1000.0:0.0} kHz");

            if (!string.IsNullOrWhiteSpace(StreamFormatDescription))
                description.Add(StreamFormatDescription);

            return string.Join(" ", description);
        }

        /// <summary>
        /// These partial methods are filled in by the LoggerMessage source generator, which writes
        /// through the class's ILogger field.
        /// </summary>
        [LoggerMessage(
            EventId = 0,
            Level = LogLevel.Information,
            Message = "Stream title {title}")]
        private partial void MetadataReceived(string title);

        [LoggerMessage(
            EventId = 1,
            Level = LogLevel.Information,
            Message = "Stream website {websiteUrl}")]
        private partial void MetadataReceived(Uri? websiteUrl);

        [LoggerMessage(
            EventId = 2,
            Level = LogLevel.Information,
            Message = "Updated stream information: {metadata}")]
        partial void StreamInformationUpdated(IReadOnlyDictionary<string, object> metadata);

        [LoggerMessage(
            EventId = 3,
            Level = LogLevel.Information,
            Message = "Track {track}")]
        partial void TrackChanged(string? track);

        [LoggerMessage(
            EventId = 4,
            Level = LogLevel.Information,
            Message = "Changed source URL {url}")]
        partial void SourceUrlChanged(Uri? url);

        [LoggerMessage(
            EventId = 5,
            Level = LogLevel.Information,
            Message = "Changed state to {state}")]
        partial void StateChanged(StreamSessionState state);


        /// <summary>
        /// The header bitrate is multiplied by 1000 to match the unit of Bitrate, so 128 becomes
        /// 128000. Zero values from a header are ignored rather than overwriting known ones, and
        /// SessionUpdated is sent only when something actually changed.
        /// </summary>
        private async Task OnMpegFrameReceived(MpegFrame frame)
        {
            var hasChanged = false;
            var header = frame.Header;

            var bitrate = header.Bitrate * 1000;
            if (bitrate != 0 && bitrate != Bitrate)
            {
                SetBitrate(bitrate);
                hasChanged = true;
            }

            if (header.SampleRate != 0 && header.SampleRate != SampleRate)
            {
                SetSampleRate(header.SampleRate);
                hasChanged = true;
            }

            // The description is refined only while it still reads "MP3". Once a Layer 1 or Layer
            // 2 description replaces it, later frames no longer recheck the format.
            if (StreamFormatDescription == "MP3")
            {
                var formatDescription = GetStreamFormatDesc(frame.Header);
                if (formatDescription != StreamFormatDescription)
                {
                    StreamFormatDescription = formatDescription;
                    hasChanged = true;
                }
            }

            if (!hasChanged)
                return;

            await _dispatcher.Publish(new SessionUpdated(_streamContext)).ConfigureAwait(false);
        }

        /// <summary>
        /// Layer 3 returns "MP3"; other headers combine version and layer names, for example
        /// Version1 with Layer2 gives "MPEG Layer 1 / MP2". An unknown version or layer leaves its
        /// side empty.
        /// </summary>
        private static string GetStreamFormatDesc(MpegHeader header)
        {
            if (header.Layer == MpegLayer.Layer3)
                return "MP3";

            var versionName = header.Version switch
            {
                MpegVersion.Version1 => "MPEG Layer 1",
                MpegVersion.Version2 => "MPEG Layer 2",
                MpegVersion.Version25 => "MPEG Layer 2.5",
                _ => string.Empty
            };

            var layerName = header.Layer switch
            {
                MpegLayer.Layer1 => "MP1",
                MpegLayer.Layer2 => "MP2",
                _ => string.Empty
            };

            return $"{versionName} / {layerName}";
        }

        /// <summary>
        /// Frames without a parsed header carry no stream parameters and are skipped. The nominal
        /// bitrate is used as is, without scaling, and the format description is left unchanged.
        /// </summary>
        private async Task OnOggFrameReceived(OggFrame frame)
        {
            if (frame.Header is not { } header)
                return;

            var hasChanged = false;

            var bitrate = header.BitrateNominal;
            if (bitrate != Bitrate && bitrate != 0)
            {
                SetBitrate(bitrate);
                hasChanged = true;
            }

            if (header.AudioSampleRate != 0 && header.AudioSampleRate != SampleRate)
            {
                SetSampleRate(header.AudioSampleRate);
                hasChanged = true;
            }

            if (!hasChanged)
                return;

            await _dispatcher.Publish(new SessionUpdated(_streamContext)).ConfigureAwait(false);
        }
    }
}
