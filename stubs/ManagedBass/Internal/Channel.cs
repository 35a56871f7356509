// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ManagedBass.Internal;

/// <summary>
/// A stream handle: its samples (as interleaved floats), attributes, syncs, tags, effects and,
/// for a stream that is not decoding, its place on the output clock.
/// </summary>
abstract class Channel(int handle, int device, BassFlags flags)
{
	/// <summary>Guards the channel's own state.</summary>
	protected readonly object Gate = new();

	/// <summary>
	/// Held while a user procedure of this channel runs and while the channel is freed, so no
	/// procedure is called once StreamFree has returned.
	/// </summary>
	public readonly object CallbackGate = new();

	readonly List<SyncEntry> _syncs = [];
	readonly Dictionary<int, EffectType> _effects = [];
	readonly List<IntPtr> _tagMemory = [];
	readonly Dictionary<TagType, (byte[] Source, IntPtr Pointer)> _tagPointers = [];
	readonly SampleQueue _played = new();
	float[] _pumpBuffer = [];
	float _volume = 1;
	float _pan;
	float? _frequency;
	PlaybackState _outputState = PlaybackState.Stopped;
	long _playStart;
	long _framesPlayed;
	bool _endReported;

	public int Handle { get; } = handle;
	public int Device { get; } = device;
	public BassFlags Flags { get; } = flags;
	public bool IsDecode => (Flags & BassFlags.Decode) != 0;
	public bool IsFreed { get; private set; }

	public abstract int Frequency { get; }
	public abstract int Channels { get; }
	public abstract ChannelType Type { get; }

	/// <summary>
	/// Takes up to <paramref name="count"/> samples in order; returns how many, or -1 once the
	/// channel has ended. Called under <see cref="CallbackGate"/>.
	/// </summary>
	protected abstract int Produce(float[] target, int count);

	/// <summary>Decoding state of a decoding channel (Playing, Stalled or Stopped).</summary>
	protected virtual PlaybackState DecodeState => PlaybackState.Playing;

	public virtual byte[]? GetTag(TagType type) => null;

	public virtual float Bitrate => 0;

	public virtual long GetFilePosition(FileStreamPosition mode)
	{
		Bass.SetError(Errors.NotFile);
		return -1;
	}

	/// <summary>Stops a decoding channel; a URL stream also ends its download.</summary>
	protected virtual void StopDecoding()
	{
	}

	/// <summary>Cancels whatever runs for this channel once it is freed.</summary>
	protected virtual void Release()
	{
	}

	public PlaybackState State
	{
		get
		{
			if (IsDecode)
			{
				return DecodeState;
			}

			lock (Gate)
			{
				return _outputState == PlaybackState.Playing && DecodeState == PlaybackState.Stalled
					? PlaybackState.Stalled
					: _outputState;
			}
		}
	}

	/// <summary>
	/// For a decoding channel, takes the next samples; for a playing one, copies the newest
	/// samples that went to the device without taking them.
	/// </summary>
	public int Read(float[] target, int count)
	{
		if (IsDecode)
		{
			lock (CallbackGate)
			{
				if (IsFreed)
				{
					Bass.SetError(Errors.Handle);
					return -1;
				}

				var read = Produce(target, count);
				if (read < 0)
				{
					ReportEnd();
					Bass.SetError(Errors.Ended);
				}

				return read;
			}
		}

		lock (Gate)
		{
			return _played.CopyLatest(target, count);
		}
	}

	/// <summary>Samples that <see cref="Read"/> could return at once.</summary>
	public virtual int Available
	{
		get
		{
			lock (Gate)
			{
				return IsDecode ? 0 : _played.Count;
			}
		}
	}

	public bool Play()
	{
		if (IsDecode)
		{
			return Bass.Fail(Errors.Decode);
		}

		lock (Gate)
		{
			if (_outputState != PlaybackState.Playing)
			{
				_outputState = PlaybackState.Playing;
				_playStart = Stopwatch.GetTimestamp();
				_framesPlayed = 0;
			}
		}

		OutputClock.Add(this);
		return true;
	}

	/// <summary>Stops the channel; one created with AutoFree is freed.</summary>
	public void Stop()
	{
		if (IsDecode)
		{
			StopDecoding();
		}
		else
		{
			lock (Gate)
			{
				_outputState = PlaybackState.Stopped;
			}

			OutputClock.Remove(this);
		}

		if ((Flags & BassFlags.AutoFree) != 0)
		{
			Bass.FreeChannel(this);
		}
	}

	/// <summary>Pulls as many samples as have become due since playback started, at real-time pace.</summary>
	public void Pump(long timestamp)
	{
		bool ended;
		lock (CallbackGate)
		{
			long due;
			lock (Gate)
			{
				if (IsFreed || _outputState != PlaybackState.Playing)
				{
					return;
				}

				due = (long)((timestamp - _playStart) / (double)Stopwatch.Frequency * Frequency) - _framesPlayed;
				if (due <= 0)
				{
					return;
				}

				// After a long pause of the clock (a debugger, say) at most one second is made up.
				if (due > Frequency)
				{
					_framesPlayed += due - Frequency;
					due = Frequency;
				}
			}

			var count = (int)due * Channels;
			if (_pumpBuffer.Length < count)
			{
				_pumpBuffer = new float[count];
			}

			var read = Produce(_pumpBuffer, count);
			ended = read < 0;
			Array.Clear(_pumpBuffer, Math.Max(read, 0), count - Math.Max(read, 0));
			lock (Gate)
			{
				_framesPlayed += due;
				_played.Write(_pumpBuffer, count);
				_played.Trim(Frequency * Channels);
				if (ended)
				{
					_outputState = PlaybackState.Stopped;
				}
			}
		}

		if (ended)
		{
			OutputClock.Remove(this);
			ReportEnd();
			if ((Flags & BassFlags.AutoFree) != 0)
			{
				// Freed on the sync thread, after the End syncs queued there have run.
				SyncDispatcher.Post(() => Bass.FreeChannel(this));
			}
		}
	}

	/// <summary>Fires the End syncs the first time the channel is found to have ended.</summary>
	void ReportEnd()
	{
		lock (Gate)
		{
			if (_endReported)
			{
				return;
			}

			_endReported = true;
		}

		Fire(SyncFlags.End, 0);
	}

	/// <summary>Marks the channel freed, waits for a running procedure, and releases everything.</summary>
	public void Free()
	{
		OutputClock.Remove(this);
		lock (CallbackGate)
		{
			lock (Gate)
			{
				if (IsFreed)
				{
					return;
				}

				IsFreed = true;
				_outputState = PlaybackState.Stopped;
			}

			Release();
		}

		Fire(SyncFlags.Free, 0);
		lock (Gate)
		{
			foreach (var pointer in _tagMemory)
			{
				Marshal.FreeHGlobal(pointer);
			}

			_tagMemory.Clear();
			_tagPointers.Clear();
			_syncs.Clear();
		}
	}

	public float GetAttribute(ChannelAttribute attribute)
	{
		lock (Gate)
		{
			return attribute switch
			{
				ChannelAttribute.Volume => _volume,
				ChannelAttribute.Pan => _pan,
				ChannelAttribute.Frequency => _frequency ?? Frequency,
				_ => Bitrate,
			};
		}
	}

	public bool SetAttribute(ChannelAttribute attribute, float value)
	{
		lock (Gate)
		{
			switch (attribute)
			{
				case ChannelAttribute.Volume when value >= 0:
					_volume = value;
					return true;
				case ChannelAttribute.Pan when value >= -1 && value <= 1:
					_pan = value;
					return true;
				case ChannelAttribute.Frequency when value >= 0:
					_frequency = value == 0 ? null : value;
					return true;
				default:
					return Bass.Fail(Errors.Parameter);
			}
		}
	}

	/// <summary>Copies the tag into native memory that stays valid until the tag changes or the channel is freed.</summary>
	public IntPtr GetTagPointer(TagType type)
	{
		var tag = GetTag(type);
		if (tag is null)
		{
			Bass.SetError(Errors.NotAvailable);
			return IntPtr.Zero;
		}

		lock (Gate)
		{
			if (_tagPointers.TryGetValue(type, out var cached) && ReferenceEquals(cached.Source, tag))
			{
				return cached.Pointer;
			}

			var pointer = Marshal.AllocHGlobal(tag.Length);
			Marshal.Copy(tag, 0, pointer, tag.Length);
			_tagMemory.Add(pointer);
			_tagPointers[type] = (tag, pointer);
			return pointer;
		}
	}

	public int AddSync(SyncFlags type, SyncProcedure procedure, IntPtr user)
	{
		var kind = type & ~(SyncFlags.Mixtime | SyncFlags.Onetime);
		if (kind < SyncFlags.End || kind > SyncFlags.Free)
		{
			Bass.SetError(Errors.Parameter);
			return 0;
		}

		var entry = new SyncEntry(Bass.NextHandle(), kind, procedure, user, (type & SyncFlags.Mixtime) != 0, (type & SyncFlags.Onetime) != 0);
		lock (Gate)
		{
			_syncs.Add(entry);
		}

		return entry.Handle;
	}

	public bool RemoveSync(int sync)
	{
		lock (Gate)
		{
			return _syncs.RemoveAll(s => s.Handle == sync) > 0 || Bass.Fail(Errors.Handle);
		}
	}

	public int AddEffect(EffectType type)
	{
		var fx = Bass.NextHandle();
		lock (Gate)
		{
			_effects[fx] = type;
		}

		return fx;
	}

	public bool RemoveEffect(int fx)
	{
		lock (Gate)
		{
			return _effects.Remove(fx) || Bass.Fail(Errors.Handle);
		}
	}

	/// <summary>Calls the syncs of one kind: mixtime ones at once, the others on the sync thread.</summary>
	protected internal void Fire(SyncFlags kind, int data)
	{
		List<SyncEntry> due;
		lock (Gate)
		{
			due = _syncs.FindAll(s => s.Kind == kind);
			_syncs.RemoveAll(s => s.Kind == kind && s.Onetime);
		}

		foreach (var sync in due)
		{
			if (sync.Mixtime)
			{
				sync.Procedure(sync.Handle, Handle, data, sync.User);
			}
			else
			{
				SyncDispatcher.Post(() =>
				{
					if (!IsFreed || kind == SyncFlags.Free)
					{
						sync.Procedure(sync.Handle, Handle, data, sync.User);
					}
				});
			}
		}
	}

	/// <summary>
	/// Peak or RMS levels of <paramref name="count"/> samples: one per channel, or one for all
	/// (Mono), or left and right (Stereo), scaled by volume and pan with VolPan.
	/// </summary>
	public void Measure(float[] samples, int count, float[] levels, LevelRetrievalFlags flags)
	{
		var channels = Channels;
		var groups = (flags & LevelRetrievalFlags.Mono) != 0 ? 1 : (flags & LevelRetrievalFlags.Stereo) != 0 ? 2 : channels;
		var sums = new double[groups];
		var counts = new int[groups];
		for (var i = 0; i < count; i++)
		{
			var channel = i % channels;
			var group = groups == 1 ? 0 : groups == 2 ? (channels == 1 ? -1 : channel & 1) : channel;
			var value = Math.Abs(samples[i]);
			for (var g = group < 0 ? 0 : group; g <= (group < 0 ? 1 : group); g++)
			{
				sums[g] = (flags & LevelRetrievalFlags.RMS) != 0 ? sums[g] + value * value : Math.Max(sums[g], value);
				counts[g]++;
			}
		}

		float volume, pan;
		lock (Gate)
		{
			(volume, pan) = (_volume, _pan);
		}

		for (var g = 0; g < groups; g++)
		{
			var level = (flags & LevelRetrievalFlags.RMS) != 0 ? (counts[g] == 0 ? 0 : Math.Sqrt(sums[g] / counts[g])) : sums[g];
			if ((flags & LevelRetrievalFlags.VolPan) != 0)
			{
				level *= volume;
				if (groups == 2)
				{
					level *= g == 0 ? Math.Min(1, 1 - pan) : Math.Min(1, 1 + pan);
				}
			}

			levels[g] = (float)level;
		}
	}

	/// <summary>Number of levels <see cref="Measure"/> writes for these flags.</summary>
	public int LevelCount(LevelRetrievalFlags flags) =>
		(flags & LevelRetrievalFlags.Mono) != 0 ? 1 : (flags & LevelRetrievalFlags.Stereo) != 0 ? 2 : Channels;
}
