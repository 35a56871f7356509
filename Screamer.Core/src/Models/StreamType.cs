/*
 * Stream types, unlike StreamFormat including MediaFoundation but not HeAac; Unknown is zero.
 */
namespace Screamer.Core.Models;

public enum StreamType
{
  Unknown,
  Aac,
  MPEG,
  Ogg,
  MediaFoundation,
  WMA
}
