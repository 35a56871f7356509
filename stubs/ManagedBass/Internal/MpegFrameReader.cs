// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
namespace ManagedBass.Internal;

/// <summary>
/// Collects downloaded bytes and cuts them into MPEG audio frames: skips a leading ID3v2 tag,
/// locks on two consecutive frames of one format, and searches again when the sync is lost.
/// </summary>
sealed class MpegFrameReader
{
	byte[] _buffer = new byte[65536];
	int _start;
	int _end;
	long _skip;
	bool _atStart = true;
	MpegFrame? _format;

	/// <summary>The first frame found; it fixes the stream's format.</summary>
	public MpegFrame? Format => _format;

	/// <summary>Bytes taken in and not yet returned as frames (or dropped).</summary>
	public int Pending => _end - _start;

	/// <summary>Bytes dropped while searching for a frame.</summary>
	public long Dropped { get; private set; }

	public void Append(byte[] source, int offset, int count)
	{
		if (_skip > 0)
		{
			var skipped = (int)Math.Min(_skip, count);
			_skip -= skipped;
			Dropped += skipped;
			offset += skipped;
			count -= skipped;
		}

		if (_end + count > _buffer.Length)
		{
			Buffer.BlockCopy(_buffer, _start, _buffer, 0, _end - _start);
			_end -= _start;
			_start = 0;
			if (_end + count > _buffer.Length)
			{
				Array.Resize(ref _buffer, Math.Max(_buffer.Length * 2, _end + count));
			}
		}

		Buffer.BlockCopy(source, offset, _buffer, _end, count);
		_end += count;
	}

	/// <summary>Returns the next whole frame, or null until more bytes arrive.</summary>
	public MpegFrame? Next()
	{
		if (_atStart && !SkipId3())
		{
			return null;
		}

		while (_end - _start >= 4)
		{
			var length = MpegFrame.ReadLength(_buffer, _start, out _, out _, out _, out _);
			if (length > 0)
			{
				if (_format is null)
				{
					// Not locked yet: the frame counts only if another of the same format follows.
					if (_end - _start < length + 4)
					{
						return null;
					}

					if (MpegFrame.ReadLength(_buffer, _start + length, out _, out _, out _, out _) > 0)
					{
						var first = MpegFrame.Copy(_buffer, _start);
						if (first.Matches(MpegFrame.Copy(_buffer, _start + length)))
						{
							_format = first;
							_start += length;
							return first;
						}
					}
				}
				else
				{
					if (_end - _start < length)
					{
						return null;
					}

					var frame = MpegFrame.Copy(_buffer, _start);
					if (frame.Matches(_format))
					{
						_start += length;
						return frame;
					}
				}
			}

			_start++;
			Dropped++;
		}

		return null;
	}

	bool SkipId3()
	{
		if (_end - _start < 10)
		{
			return false;
		}

		_atStart = false;
		if (_buffer[_start] == (byte)'I' && _buffer[_start + 1] == (byte)'D' && _buffer[_start + 2] == (byte)'3')
		{
			long size = 10 + ((_buffer[_start + 6] & 0x7F) << 21 | (_buffer[_start + 7] & 0x7F) << 14 | (_buffer[_start + 8] & 0x7F) << 7 | (_buffer[_start + 9] & 0x7F));
			var now = (int)Math.Min(size, _end - _start);
			_start += now;
			Dropped += now;
			_skip = size - now;
		}

		return true;
	}
}
