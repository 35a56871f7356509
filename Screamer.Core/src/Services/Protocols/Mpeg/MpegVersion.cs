/*
 * MPEG versions, including Version25; Unknown is the default zero value.
 */
namespace Screamer.Core.Services.Protocols.Mpeg;

public enum MpegVersion
{
  Unknown,
  Version1,
  Version2,
  Version25
}
