/*
 * Resolves all registered services of a handler type from a new DI scope and hands them to a
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace Screamer.Core.Services.Dispatcher;

public class HandlerResolver : IHandlerResolver
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public HandlerResolver(IServiceScopeFactory serviceScopeFactory)
    {
        this._serviceScopeFactory = serviceScopeFactory;
    }

    public async Task ResolveHandlers<T>(Func<IReadOnlyList<T>, Task> callback)
    {
        var scope = this._serviceScopeFactory.CreateScope();

        try
        {
            var handlers = scope.ServiceProvider.GetServices<T>().ToList();
            // With no registrations the callback is never invoked.
            if (handlers.Count > 0)
            {
                await callback(handlers);
            }
        }
        finally
        {
            // This runs after the callback's task finishes or anything throws, so scoped handlers
            // stay alive while the callback runs.
            scope.Dispose();
        }
    }
}
