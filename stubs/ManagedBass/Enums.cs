// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
namespace ManagedBass;

/// <summary>Stream creation flags.</summary>
[Flags]
public enum BassFlags
{
	Default = 0,
	/// <summary>Samples are 32-bit floats instead of 16-bit integers.</summary>
	Float = 0x100,
	/// <summary>A decoding channel: read with ChannelGetData, never played.</summary>
	Decode = 0x200000,
	/// <summary>Download in blocks without keeping the whole file (always so here).</summary>
	StreamDownloadBlocks = 0x100000,
	/// <summary>The stream is freed when it stops or ends.</summary>
	AutoFree = 0x40000,
}

/// <summary>Error codes reported by <see cref="Bass.LastError"/>.</summary>
public enum Errors
{
	OK = 0,
	/// <summary>The URL could not be opened (connection refused, HTTP error status, no HTTP URL).</summary>
	FileOpen,
	/// <summary>The handle is not a valid channel, sync or effect.</summary>
	Handle,
	/// <summary>No device is initialized, or the current device is not.</summary>
	Init,
	/// <summary>The device is already initialized.</summary>
	Already,
	/// <summary>An argument is out of range or does not fit the option.</summary>
	Parameter,
	/// <summary>No such device.</summary>
	Device,
	/// <summary>The channel is a decoding channel and cannot be played.</summary>
	Decode,
	/// <summary>The requested data or tag is not available.</summary>
	NotAvailable,
	/// <summary>The server did not answer in time.</summary>
	Timeout,
	/// <summary>The stream holds no MPEG audio the stand-in can decode.</summary>
	FileFormat,
	/// <summary>The channel has ended.</summary>
	Ended,
	/// <summary>The channel is not a file or URL stream.</summary>
	NotFile,
	Unknown = -1,
}

/// <summary>
/// Sync kinds for <see cref="Bass.ChannelSetSync"/>. The kinds are not bit flags: set one sync per
/// kind. <see cref="Mixtime"/> and <see cref="Onetime"/> may be added to any kind.
/// </summary>
public enum SyncFlags
{
	/// <summary>The channel has ended.</summary>
	End = 1,
	/// <summary>The download of a URL stream has finished.</summary>
	Downloaded = 2,
	/// <summary>New in-stream (ICY) metadata has arrived; read it with TagType.META.</summary>
	MetadataReceived = 3,
	/// <summary>A new Ogg logical stream has started (never fires here: Ogg is not decoded).</summary>
	OggChange = 4,
	/// <summary>Playback stalled (data 0) or resumed (data 1) for want of downloaded data.</summary>
	Stalled = 5,
	/// <summary>The channel has been freed.</summary>
	Free = 6,
	/// <summary>Call the procedure at once on the thread where the event happens.</summary>
	Mixtime = 0x40000000,
	/// <summary>Remove the sync after it has fired once.</summary>
	Onetime = unchecked((int)0x80000000),
}

/// <summary>Tag kinds for <see cref="Bass.ChannelGetTags"/>.</summary>
public enum TagType
{
	/// <summary>The in-stream (ICY) metadata, one string such as <c>StreamTitle='...';</c>.</summary>
	META,
	/// <summary>The HTTP status line and response headers, a double-NUL-terminated list.</summary>
	HTTP,
	/// <summary>The <c>icy-*</c> response headers, a double-NUL-terminated list.</summary>
	ICY,
	/// <summary>Ogg comments (none here: Ogg is not decoded).</summary>
	OGG,
	/// <summary>WMA tags (none here: WMA is not decoded).</summary>
	WMA,
}

/// <summary>Channel attributes for ChannelGetAttribute/ChannelSetAttribute.</summary>
public enum ChannelAttribute
{
	/// <summary>Volume, 0 (silent) to 1 (full); default 1.</summary>
	Volume = 1,
	/// <summary>Panning, -1 (left) to +1 (right); default 0.</summary>
	Pan,
	/// <summary>Sample rate; defaults to the stream's own. A new value is stored and read back, not applied.</summary>
	Frequency,
	/// <summary>Average bitrate of a URL stream in kilobits per second (read-only).</summary>
	Bitrate,
}

/// <summary>Options for <see cref="Bass.Configure(Configuration, int)"/>.</summary>
public enum Configuration
{
	/// <summary>Milliseconds between two pulls of a playing output stream (5-100, default 10).</summary>
	UpdatePeriod,
	/// <summary>Milliseconds to wait for a server to connect and answer (default 5000).</summary>
	NetTimeOut,
	/// <summary>Milliseconds to wait for more data before the download ends; 0 waits for ever (default).</summary>
	NetReadTimeOut,
	/// <summary>Milliseconds of decoded audio kept ahead of the reader (default 5000).</summary>
	NetBufferLength,
	/// <summary>Percentage of the buffer filled before a URL stream yields data (default 75).</summary>
	NetPreBuffer,
	/// <summary>The User-Agent header (string; default "BASS/2.4").</summary>
	NetAgent,
	/// <summary>Proxy as "[user:pass@]host:port" (string); null or empty for a direct connection (default).</summary>
	NetProxy,
	/// <summary>Whether playlists are followed (stored only; playlists are not parsed here).</summary>
	NetPlaylist,
}

/// <summary>Device initialization flags.</summary>
[Flags]
public enum DeviceInitFlags
{
	Default = 0,
}

/// <summary>Flags for <see cref="Bass.ChannelGetLevel(int, float[], float, LevelRetrievalFlags)"/>.</summary>
[Flags]
public enum LevelRetrievalFlags
{
	/// <summary>One level per channel.</summary>
	All = 0,
	/// <summary>One level for all channels together.</summary>
	Mono = 1,
	/// <summary>Two levels: left (even channels) and right (odd channels).</summary>
	Stereo = 2,
	/// <summary>Root-mean-square levels instead of peaks.</summary>
	RMS = 4,
	/// <summary>Apply the channel's volume and panning.</summary>
	VolPan = 8,
}

/// <summary>Flags carried in the length argument of ChannelGetData.</summary>
[Flags]
public enum DataFlags
{
	/// <summary>With no length: return the number of bytes that can be read.</summary>
	Available = 0,
	/// <summary>Return 32-bit floats whatever the stream's format.</summary>
	Float = 0x40000000,
}

/// <summary>Positions for <see cref="Bass.StreamGetFilePosition"/>.</summary>
public enum FileStreamPosition
{
	/// <summary>Byte position of the decoder in the file.</summary>
	Current,
	/// <summary>Bytes downloaded so far (plus the start offset).</summary>
	Download,
	/// <summary>File length from Content-Length, or what was downloaded when the length is unknown.</summary>
	End,
	/// <summary>Bytes downloaded and not yet decoded and read.</summary>
	Buffer,
	/// <summary>1 while the download is connected, 0 after.</summary>
	Connected,
}

/// <summary>State reported by <see cref="Bass.ChannelIsActive"/>.</summary>
public enum PlaybackState
{
	Stopped,
	Playing,
	Stalled,
	Paused,
}

/// <summary>Channel kinds reported in <see cref="ChannelInfo.ChannelType"/>.</summary>
public enum ChannelType
{
	Unknown,
	/// <summary>A user stream (created with a StreamProcedure).</summary>
	Stream,
	MP1,
	MP2,
	MP3,
	OGG,
	AAC,
	MP4,
	WMA,
}

/// <summary>Built-in effects for <see cref="Bass.ChannelSetFX"/> (kept, never applied: the samples go nowhere).</summary>
public enum EffectType
{
	Chorus,
	Compressor,
	Distortion,
	Echo,
	Flanger,
	Gargle,
	ParamEQ,
	Reverb,
}

/// <summary>Wave format tags, sized to head a native WAVEFORMATEX.</summary>
public enum WaveFormatTag : short
{
	Unknown = 0,
	Pcm = 1,
	IeeeFloat = 3,
}
