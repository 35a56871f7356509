/*
 * MPEG parse outcomes; OK is zero, so an unset result reads as success.
 */
namespace Screamer.Core.Services.Protocols.Mpeg;

public enum MpegParseResult
{
  OK,
  InvalidData,
  MissingFrameSync,
  NotEnoughData
}
