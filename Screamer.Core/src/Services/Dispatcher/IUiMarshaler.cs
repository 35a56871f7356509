/*
 * Runs an asynchronous delegate through the marshaler and returns a Task for it.
 */
using System;
using System.Threading.Tasks;

namespace Screamer.Core.Services.Dispatcher;

public interface IUiMarshaler
{
  Task Invoke(Func<Task> task);
}
