/*
 * Ogg parse outcomes; OK is zero, so an unset result reads as success.
 */
namespace Screamer.Core.Services.Protocols.Ogg;

public enum OggParseResult
{
  OK,
  MissingCapturePattern,
  NotEnoughData
}
