// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
using System.Runtime.InteropServices;
using System.Text;

namespace ManagedBass;

/// <summary>Reads the tag lists that <see cref="Bass.ChannelGetTags"/> points to.</summary>
public static class Extensions
{
	/// <summary>
	/// Reads a list of NUL-terminated strings ended by an empty one, one byte per character
	/// (Latin-1, so no byte is lost). A single string (TagType.META) gives a one-element array;
	/// a zero pointer gives an empty one.
	/// </summary>
	public static string[] ExtractMultiStringAnsi(IntPtr Pointer) => Extract(Pointer, Latin1);

	/// <summary>As <see cref="ExtractMultiStringAnsi"/>, decoding each string as UTF-8.</summary>
	public static string[] ExtractMultiStringUtf8(IntPtr Pointer) => Extract(Pointer, Encoding.UTF8);

	internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

	static string[] Extract(IntPtr pointer, Encoding encoding)
	{
		var list = new List<string>();
		if (pointer == IntPtr.Zero)
		{
			return [];
		}

		var offset = 0;
		while (true)
		{
			var length = 0;
			while (Marshal.ReadByte(pointer, offset + length) != 0)
			{
				length++;
			}

			if (length == 0)
			{
				return list.ToArray();
			}

			var bytes = new byte[length];
			Marshal.Copy(pointer + offset, bytes, 0, length);
			list.Add(encoding.GetString(bytes));
			offset += length + 1;
		}
	}
}
