/*
 * Takes a nullable float array by reference, so an implementation may fill or replace it, and
 * returns a boolean.
 */
namespace Screamer.Core.Models.ChannelLevels;

public interface IChannelLevelsFeature
{
  bool GetCurrent(ref float[]? levels);
}
