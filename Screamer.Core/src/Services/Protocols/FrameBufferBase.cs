/*
 * Collects incoming bytes, lets a subclass cut them into frames, keeps those frames within an
 * optional byte limit and publishes each one to subscribers. In Write, the byte buffer's callback
 * calls ReadFrames and reports how many bytes it consumed, and the decoded frames then go to the
 * frame buffer and the subject. Observers run on the task pool, not on the writing thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Screamer.Core.Services.Data;

namespace Screamer.Core.Services.Protocols;

public abstract class FrameBufferBase<TFrame> : IFrameBuffer<TFrame>
	where TFrame : IFrame
{
	private readonly object _writeLock = new();
	private readonly Subject<TFrame> _subject = new();

	private int _sizeBytes;
	private readonly int _sizeLimit;
	private bool _disposedValue;

	private readonly Buffer<byte> _buffer = new();
	private readonly Buffer<TFrame> _frames = new();

	protected FrameBufferBase(int sizeLimit)
	{
		_sizeLimit = sizeLimit;
	}

	public Buffer<byte> Buffer => _buffer;
	public Buffer<TFrame> Frames => _frames;
	public IObservable<TFrame> WhenFrameReceived => _subject.ObserveOn(TaskPoolScheduler.Default).AsObservable();

	public void Dispose()
	{
		// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (_disposedValue)
			return;

		if (disposing)
		{
			lock (_writeLock)
			{
				if (_disposedValue)
					return;

				Buffer.Dispose();
				Frames.Dispose();
				_subject.Dispose();
				_disposedValue = true;
			}
		}

		_disposedValue = true;
	}

	public void Write(ReadOnlyMemory<byte> memory)
	{
		IReadOnlyList<TFrame>? frameList = null;
		var bytesRead = 0;

		if (_disposedValue)
			return;

		// add buffer to cache
		Buffer.WriteAndRead(memory, buffer =>
		{
			(frameList, bytesRead) = ReadFrames(buffer.Span);
			return bytesRead;
		});

		if (frameList?.Count > 0)
		{
			// A limit of zero or less turns trimming off. Otherwise the running total grows by the
			// new frames' bytes, and once it is above the limit, leading frames are counted off
			// until it falls strictly below; e.g. with limit 1000, total 1200 and a first frame of
			// 400, the total becomes 800 and the count is 1.
			if (_sizeLimit > 0) // enforce size limit
			{
				var frameSum = frameList.Sum(frame => frame.Data.Length);

				Frames.WriteAndRead(frameList.ToArray(), frames =>
				{
					_sizeBytes += frameSum;

					if (_sizeBytes <= _sizeLimit)
					{
						return 0;
					}

					var counter = 0;

					foreach (var frame in frames.Span)
					{
						counter++;
						_sizeBytes -= frame.Data.Length;

						if (_sizeBytes < _sizeLimit)
						{
							break;
						}
					}

					return counter;
				});
			}

			// Publishing under the lock and checking the flag again keeps OnNext from running on a
			// subject that Dispose has already released.
			lock (_writeLock)
			{
				if (_disposedValue)
					return;

				foreach (var frame in frameList)
				{
					_subject.OnNext(frame);
				}
			}
		}
	}

	protected abstract (IReadOnlyList<TFrame> Frames, int BytesRead) ReadFrames(ReadOnlySpan<byte> span);
}
