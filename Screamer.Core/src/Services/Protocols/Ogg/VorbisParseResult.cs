namespace Screamer.Core.Services.Protocols.Ogg;

/// <summary>
/// Vorbis parse outcomes; OK is zero, so an unset result reads as success.
/// </summary>
public enum VorbisParseResult
{
  OK,
  MissingCapturePattern,
  NotEnoughData
}
