// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
namespace ManagedBass.Internal;

/// <summary>A first-in first-out queue of interleaved float samples. Not thread-safe.</summary>
sealed class SampleQueue
{
	float[] _buffer = new float[16384];
	int _head;

	public int Count { get; private set; }

	public void Write(float[] source, int count)
	{
		if (Count + count > _buffer.Length)
		{
			var larger = new float[Math.Max(_buffer.Length * 2, Count + count)];
			CopyOut(_head, larger, 0, Count);
			_buffer = larger;
			_head = 0;
		}

		var tail = (_head + Count) % _buffer.Length;
		var first = Math.Min(count, _buffer.Length - tail);
		Array.Copy(source, 0, _buffer, tail, first);
		Array.Copy(source, first, _buffer, 0, count - first);
		Count += count;
	}

	/// <summary>Removes up to <paramref name="count"/> samples into <paramref name="target"/>.</summary>
	public int Read(float[] target, int count)
	{
		count = Math.Min(count, Count);
		CopyOut(_head, target, 0, count);
		_head = (_head + count) % _buffer.Length;
		Count -= count;
		return count;
	}

	/// <summary>Drops the oldest samples until at most <paramref name="count"/> remain.</summary>
	public void Trim(int count)
	{
		if (Count > count)
		{
			_head = (_head + Count - count) % _buffer.Length;
			Count = count;
		}
	}

	/// <summary>Copies the newest <paramref name="count"/> samples (or all there are) without removing them.</summary>
	public int CopyLatest(float[] target, int count)
	{
		count = Math.Min(count, Count);
		CopyOut((_head + Count - count) % _buffer.Length, target, 0, count);
		return count;
	}

	void CopyOut(int from, float[] target, int offset, int count)
	{
		var first = Math.Min(count, _buffer.Length - from);
		Array.Copy(_buffer, from, target, offset, first);
		Array.Copy(_buffer, 0, target, offset + first, count - first);
	}
}
