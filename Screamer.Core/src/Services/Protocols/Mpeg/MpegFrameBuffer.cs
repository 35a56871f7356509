/*
 * Cuts an MPEG byte stream into whole frames by scanning byte by byte for a header, and remembers
 * a header whose frame runs past the end of the data.
 */
using System;
using System.Collections.Generic;

namespace Screamer.Core.Services.Protocols.Mpeg;

public class MpegFrameBuffer(int sizeLimit = 0)
	: FrameBufferBase<MpegFrame>(sizeLimit)
{
	private static readonly IReadOnlyList<MpegFrame> EmptyMpegFrameList = new List<MpegFrame>();

	private MpegHeader? _incompleteFrame;

	public MpegHeader? IncompleteFrame => _incompleteFrame;

	private void SetIncompleteFrame(MpegHeader? incomplete)
	{
		_incompleteFrame = incomplete;
	}

	protected override (IReadOnlyList<MpegFrame> Frames, int BytesRead) ReadFrames(ReadOnlySpan<byte> span)
	{
		// While a frame is known to be cut short, nothing is scanned until the span holds at least
		// that frame's length.
		if (IncompleteFrame is { } incompleteFrame && span.Length < incompleteFrame.FrameLength)
		{
			return (EmptyMpegFrameList, 0);
		}

		if (span.Length < MpegHeader.MinHeaderLength) // minimum frame size is 4 (a header with no content)
		{
			return (EmptyMpegFrameList, 0);
		}

		var list = new List<MpegFrame>();
		var index = 0;
		for (; index < span.Length - MpegHeader.MinHeaderLength; index++)
		{
			if (MpegHeader.TryParse(span[index..], out var header, out var result))
			{
				var frameLength = header.FrameLength;

				if (index + frameLength > span.Length)
				{
					// if the span doesn't contain the entire frame, stop searching for frames
					SetIncompleteFrame(header);
					break;
				}

				SetIncompleteFrame(null);

				var spanData = span.Slice(index, frameLength);
				var frameData = new byte[frameLength];
				spanData.CopyTo(frameData);

				var frame = new MpegFrame
				{
					Data = frameData,
					Header = header
				};

				list.Add(frame);

				index += frameLength - 1; // -1 for incrementor
			}

			if (result == MpegParseResult.NotEnoughData)
			{
				break;
			}
		}

		// The offset where scanning stopped is reported as bytes consumed; e.g. with 1000 bytes,
		// two 418-byte frames at 0 and 418 and a third cut short at 836 give 836, so the partial
		// frame's bytes stay unconsumed.
		return (list, index);
	}
}
