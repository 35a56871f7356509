using System;
using Screamer.Core.Models;

namespace Screamer.Core.Services.Protocols.Ogg;

/// <summary>
/// Encapsulates a frame of data within an Ogg stream, specifically encompassing the audio data,
/// the Ogg page structure, and the Vorbis header.
/// </summary>
public record OggFrame : IFrame
{
    /// <summary>
    /// Gets the audio data of the frame.
    /// </summary>
    public ReadOnlyMemory<byte> Data { get; init; }

    /// <summary>
    /// Gets the Ogg page associated with this frame.
    /// </summary>
    public OggPage Page { get; init; }

    /// <summary>
    /// Gets the Vorbis header for this frame, if present.
    /// </summary>
    public VorbisHeader? Header { get; init; }
}
