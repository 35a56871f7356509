/*
 * Gathers handlers of type T and hands them as a read-only list to an asynchronous callback,
 * returning a Task for the whole operation.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher.HandlerTypes;

namespace Screamer.Core.Services.Dispatcher;

public interface IHandlerResolver
{
  Task ResolveHandlers<T>(Func<IReadOnlyList<T>, Task> callback);
}
