/*
 * Mirrors the Windows WAVEFORMATEX header for native interop. Sequential layout with 2-byte
 * packing fixes each field's position, so the fields must keep this order and these types to match
 * the native structure. Each field has a plain getter and setter, and neither one checks its
 * value.
 */
using ManagedBass;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 2)]
internal sealed class WaveFormatHeader
{
  private WaveFormatTag wFormatTag;

  private short nChannels;
  private int nSamplesPerSec;
  private int nAvgBytesPerSec;
  private short nBlockAlign;
  private short wBitsPerSample;
  /// <summary>
  /// Counts any extra format bytes that follow the header.
  /// </summary>
  private short cbSize;

  public WaveFormatTag GetFormatTag()
  {
    return wFormatTag;
  }

  public void SetFormatTag(WaveFormatTag value)
  {
    wFormatTag = value;
  }

  public short GetChannels()
  {
    return nChannels;
  }

  public void SetChannels(short value)
  {
    nChannels = value;
  }

  public int GetSamplesPerSecond()
  {
    return nSamplesPerSec;
  }

  public void SetSamplesPerSecond(int value)
  {
    nSamplesPerSec = value;
  }

  public int GetAvgBytesPerSecond()
  {
    return nAvgBytesPerSec;
  }

  public void SetAvgBytesPerSecond(int value)
  {
    nAvgBytesPerSec = value;
  }

  public short GetBlockAlign()
  {
    return nBlockAlign;
  }

  public void SetBlockAlign(short value)
  {
    nBlockAlign = value;
  }

  public short GetBitsPerSample()
  {
    return wBitsPerSample;
  }

  public void SetBitsPerSample(short value)
  {
    wBitsPerSample = value;
  }

  public short GetExtraSize()
  {
    return cbSize;
  }

  public void SetExtraSize(short value)
  {
    cbSize = value;
  }
}
