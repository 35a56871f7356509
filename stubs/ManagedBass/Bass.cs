// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
using ManagedBass.Internal;

namespace ManagedBass;

/// <summary>
/// The BASS API as Screamer.Audio.BassAudio uses it: errors, version, options (this file), devices
/// (Bass.Device.cs), streams (Bass.Streams.cs) and channels (Bass.Channels.cs). Handles are
/// nonzero; a failing call returns 0, -1 or false and sets <see cref="LastError"/> for the
/// calling thread.
/// </summary>
public static partial class Bass
{
	/// <summary>Guards the device state, the options and the handle table.</summary>
	static readonly object Gate = new();
	static readonly Dictionary<int, Channel> Channels = [];
	static int _lastHandle = 0x10000;

	[ThreadStatic]
	static Errors _lastError;

	static readonly Dictionary<Configuration, int> Numbers = new()
	{
		[Configuration.UpdatePeriod] = 10,
		[Configuration.NetTimeOut] = 5000,
		[Configuration.NetReadTimeOut] = 0,
		[Configuration.NetBufferLength] = 5000,
		[Configuration.NetPreBuffer] = 75,
		[Configuration.NetPlaylist] = 0,
	};

	static readonly Dictionary<Configuration, string?> Texts = new()
	{
		[Configuration.NetAgent] = "BASS/2.4",
		[Configuration.NetProxy] = null,
	};

	/// <summary>Error of the last call made on this thread, OK when it succeeded.</summary>
	public static Errors LastError => _lastError;

	/// <summary>Version of the library the stand-in plays the part of.</summary>
	public static Version Version { get; } = new(2, 4, 17, 0);

	/// <summary>Sets a numeric option; see <see cref="ManagedBass.Configuration"/> for each option's meaning and range.</summary>
	public static bool Configure(Configuration Option, int NewValue)
	{
		var valid = Option switch
		{
			Configuration.UpdatePeriod => NewValue >= 5 && NewValue <= 100,
			Configuration.NetPreBuffer => NewValue >= 0 && NewValue <= 100,
			Configuration.NetBufferLength => NewValue > 0,
			Configuration.NetTimeOut or Configuration.NetReadTimeOut or Configuration.NetPlaylist => NewValue >= 0,
			_ => false,
		};
		if (!valid)
		{
			return Fail(Errors.Parameter);
		}

		lock (Gate)
		{
			Numbers[Option] = NewValue;
		}

		return Succeed();
	}

	/// <summary>Sets an on/off option (NetPlaylist).</summary>
	public static bool Configure(Configuration Option, bool NewValue) => Configure(Option, NewValue ? 1 : 0);

	/// <summary>Sets a text option (NetAgent, NetProxy); null resets the agent and clears the proxy.</summary>
	public static bool Configure(Configuration Option, string? NewValue)
	{
		if (Option is not (Configuration.NetAgent or Configuration.NetProxy))
		{
			return Fail(Errors.Parameter);
		}

		lock (Gate)
		{
			Texts[Option] = Option == Configuration.NetAgent && NewValue is null ? "BASS/2.4" : NewValue;
		}

		return Succeed();
	}

	/// <summary>Reads a numeric option, or -1 for a text one.</summary>
	public static int GetConfig(Configuration Option)
	{
		lock (Gate)
		{
			if (Numbers.TryGetValue(Option, out var value))
			{
				_lastError = Errors.OK;
				return value;
			}
		}

		Fail(Errors.Parameter);
		return -1;
	}

	/// <summary>Reads a text option, or null when it is not set or not a text option.</summary>
	public static string? GetConfigString(Configuration Option)
	{
		lock (Gate)
		{
			if (Texts.TryGetValue(Option, out var value))
			{
				_lastError = Errors.OK;
				return value;
			}
		}

		Fail(Errors.Parameter);
		return null;
	}

	internal static void SetError(Errors error) => _lastError = error;

	internal static bool Fail(Errors error)
	{
		_lastError = error;
		return false;
	}

	static bool Succeed()
	{
		_lastError = Errors.OK;
		return true;
	}

	internal static int NextHandle() => Interlocked.Increment(ref _lastHandle);

	static Channel? Find(int handle)
	{
		lock (Gate)
		{
			if (Channels.TryGetValue(handle, out var channel))
			{
				_lastError = Errors.OK;
				return channel;
			}
		}

		_lastError = Errors.Handle;
		return null;
	}

	/// <summary>Takes the channel out of the handle table and frees it.</summary>
	internal static void FreeChannel(Channel channel)
	{
		lock (Gate)
		{
			Channels.Remove(channel.Handle);
		}

		channel.Free();
	}
}
