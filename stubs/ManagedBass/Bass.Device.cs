// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
using ManagedBass.Internal;

namespace ManagedBass;

/// <summary>
/// Devices: 0 is "No sound", 1 is the one default device. Neither makes a sound; a playing
/// stream is pulled at real-time pace all the same (see OutputClock).
/// </summary>
public static partial class Bass
{
	static readonly bool[] Initialized = new bool[2];
	static int _currentDevice = -1;

	/// <summary>
	/// Initializes a device (-1 for the default one, 1). The frequency, flags and window are
	/// accepted and not used. The device becomes the current one.
	/// </summary>
	public static bool Init(int Device = -1, int Frequency = 44100, DeviceInitFlags Flags = DeviceInitFlags.Default, IntPtr Win = default)
	{
		if (Device == -1)
		{
			Device = 1;
		}

		if (Device < 0 || Device >= Initialized.Length)
		{
			return Fail(Errors.Device);
		}

		lock (Gate)
		{
			if (Initialized[Device])
			{
				return Fail(Errors.Already);
			}

			Initialized[Device] = true;
			_currentDevice = Device;
		}

		return Succeed();
	}

	/// <summary>Frees the current device and every stream made on it; another initialized device becomes current.</summary>
	public static bool Free()
	{
		Channel[] streams;
		lock (Gate)
		{
			if (_currentDevice < 0)
			{
				return Fail(Errors.Init);
			}

			var device = _currentDevice;
			Initialized[device] = false;
			_currentDevice = Array.IndexOf(Initialized, true);
			streams = Channels.Values.Where(c => c.Device == device).ToArray();
		}

		foreach (var stream in streams)
		{
			FreeChannel(stream);
		}

		return Succeed();
	}

	public static bool GetDeviceInfo(int Device, out DeviceInfo Info)
	{
		lock (Gate)
		{
			Info = Device switch
			{
				0 => new DeviceInfo("No sound", null, false, Initialized[0]),
				1 => new DeviceInfo("Default", "default", true, Initialized[1]),
				_ => default,
			};
		}

		return Device is 0 or 1 ? Succeed() : Fail(Errors.Device);
	}

	/// <summary>
	/// The device new streams are made on: -1 (with Init) when none is initialized. Setting a
	/// device that is not initialized leaves it unchanged and sets Init (or Device).
	/// </summary>
	public static int CurrentDevice
	{
		get
		{
			lock (Gate)
			{
				_lastError = _currentDevice < 0 ? Errors.Init : Errors.OK;
				return _currentDevice;
			}
		}
		set
		{
			lock (Gate)
			{
				if (value < 0 || value >= Initialized.Length)
				{
					_lastError = Errors.Device;
				}
				else if (!Initialized[value])
				{
					_lastError = Errors.Init;
				}
				else
				{
					_currentDevice = value;
					_lastError = Errors.OK;
				}
			}
		}
	}
}
