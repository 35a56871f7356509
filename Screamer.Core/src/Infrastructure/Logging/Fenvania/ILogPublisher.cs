/*
 * Contract for publishing a batch of LogEntry items asynchronously and reporting success as a
 * boolean.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Screamer.Core.Infrastructure.Logging.Fenvania;

public interface ILogPublisher
{
  Task<bool> PublishAsync(IReadOnlyList<LogEntry> entries);
}
