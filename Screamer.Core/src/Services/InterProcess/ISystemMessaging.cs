/*
 * Broadcasts a SystemMessage asynchronously; Ping returns an integer result.
 */
using System.Threading.Tasks;

namespace Screamer.Core.Services.InterProcess;

public interface ISystemMessaging
{
  Task BroadcastMessage(SystemMessage message);

  Task<int> Ping();
}
