// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
namespace ManagedBass;

/// <summary>
/// Fills <paramref name="Buffer"/> with up to <paramref name="Length"/> bytes of sample data for a
/// user stream and returns the number of bytes written; setting the top bit of the result
/// (<c>0x80000000</c>) marks the end of the stream.
/// </summary>
public delegate int StreamProcedure(int Handle, IntPtr Buffer, int Length, IntPtr User);

/// <summary>
/// Receives the downloaded bytes of a URL stream in order; a last call with a zero
/// <paramref name="Buffer"/> and <paramref name="Length"/> 0 marks the end of the download.
/// </summary>
public delegate void DownloadProcedure(IntPtr Buffer, int Length, IntPtr User);

/// <summary>
/// Called when a sync set with <see cref="Bass.ChannelSetSync"/> fires; <paramref name="Handle"/>
/// is the sync, <paramref name="Channel"/> the channel it was set on.
/// </summary>
public delegate void SyncProcedure(int Handle, int Channel, int Data, IntPtr User);
