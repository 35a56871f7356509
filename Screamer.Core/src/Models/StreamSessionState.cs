/*
 * Stream session states; Inactive is the default zero value.
 */
namespace Screamer.Core.Models;

public enum StreamSessionState
{
  Inactive,
  Connecting,
  Active,
  Stalled,
  Aborting
}
