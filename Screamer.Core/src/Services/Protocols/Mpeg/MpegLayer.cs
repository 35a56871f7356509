/*
 * MPEG layers; Unknown is zero, so Layer1 through Layer3 are 1 to 3.
 */
namespace Screamer.Core.Services.Protocols.Mpeg;

public enum MpegLayer
{
  Unknown,
  Layer1,
  Layer2,
  Layer3
}
