using System;

namespace Screamer.Core.Services.Protocols.Mpeg;

/// <summary>
/// As built by MpegFrameBuffer, Data is its own copy of the whole frame, header included.
/// </summary>
public readonly record struct MpegFrame : IFrame
{
	/// <summary>
	/// This is an allocation. You will want to cache the MpegHeader portion if you are optimizing
	/// </summary>
	public ReadOnlyMemory<byte> Data { get; init; }
	public MpegHeader Header { get; init; }
}
