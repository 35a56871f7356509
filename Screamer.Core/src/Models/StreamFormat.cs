/*
 * Audio stream formats; Unknown is the default zero value.
 */
namespace Screamer.Core.Models;

public enum StreamFormat
{
  Unknown,
  Aac,
  HeAac,
  MPEG,
  Ogg,
  WMA
}
