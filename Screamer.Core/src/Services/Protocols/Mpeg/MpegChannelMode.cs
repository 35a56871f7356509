/*
 * MPEG channel modes; Unknown is the default zero value.
 */
namespace Screamer.Core.Services.Protocols.Mpeg;

public enum MpegChannelMode
{
  Unknown,
  Stereo,
  JointStereo,
  DualChannel,
  SingleChannel
}
