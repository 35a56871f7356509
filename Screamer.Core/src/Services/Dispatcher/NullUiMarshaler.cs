/*
 * Invokes the delegate directly on the caller's thread, skipping UI marshaling.
 */
using System;
using System.Threading.Tasks;

namespace Screamer.Core.Services.Dispatcher;

public class NullUiMarshaler : IUiMarshaler
{
    public Task Invoke(Func<Task> task) => task();
}
