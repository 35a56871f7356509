using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using ManagedBass;
using Screamer.Core.Models;

internal sealed partial class PlaybackSession
{
    private readonly int _outputDevice;
    private readonly List<ChannelEffect> _effects = new();

    /// <summary>
    /// Every block of samples that goes to the output, after the sample processor.
    /// </summary>
    public Subject<float[]> Samples { get; } = new();

    /// <summary>
    /// Address of the stream being played.
    /// </summary>
    public Uri? Url
    {
        get => _inputUri;
        set => _inputUri = value;
    }

    /// <summary>
    /// The kind of tags that carry the current track: Ogg comments, WMA tags, or the in-stream
    /// metadata of the others.
    /// </summary>
    public TagType MetadataTagType => _streamType switch
    {
        StreamType.Ogg => TagType.OGG,
        StreamType.WMA => TagType.WMA,
        _ => TagType.META,
    };

    public int GetDecodingStreamHandle() => _decodingStreamHandle;

    public void SetDecodingStreamHandle(int handle) => _decodingStreamHandle = handle;

    /// <summary>
    /// The output stream, which pulls its samples from the decoding stream.
    /// </summary>
    public int GetNativeStreamHandle() => _nativeStreamHandle;

    public void SetNativeStreamHandle(int handle) => _nativeStreamHandle = handle;

    public int GetOutputDevice() => _outputDevice;

    public void SetStreamType(StreamType streamType) => _streamType = streamType;

    public DownloadHandler GetDownloadHandler() => _downloadHandler;

    public StreamSyncTrigger GetSyncTrigger() => _syncTrigger;

    public AudioStreamProcessor GetStreamProcessor() => _streamProcessor;

    public IReadOnlyList<ChannelEffect> GetEffects() => _effects;

    /// <summary>
    /// Forgets the handles of a stopped stream.
    /// </summary>
    public void Reset()
    {
        _decodingStreamHandle = 0;
        _nativeStreamHandle = 0;
        _streamType = StreamType.Unknown;
    }

    /// <summary>
    /// Runs the start hooks of the lifecycle handlers, once the output plays.
    /// </summary>
    public void BeginPlayback()
    {
        foreach (var feature in _playbackControlSubFeatures)
        {
            feature.BeginPlayback();
        }
    }

    /// <summary>
    /// Runs the end hooks of the lifecycle handlers, before the streams stop.
    /// </summary>
    public void EndPlayback()
    {
        foreach (var feature in _playbackControlSubFeatures)
        {
            feature.EndPlayback();
        }
    }
}
