/*
 * Creates view models, each inside a new dependency injection scope, and keeps that scope keyed by
 * the view model instance. Destroy can then dispose the scope and then the view model itself if it
 * is disposable. Dispose releases every remaining scope, and after it any Create or Destroy call
 * throws ObjectDisposedException.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Concurrent;

namespace Screamer.Ui.Desktop.Configuration;

public sealed class ViewModelFactory : IViewModelFactory, IDisposable
{
    /// <summary>
    /// Keys are the view model instances compared with their own equality, so a view model equal to
    /// an existing key overwrites that entry.
    /// </summary>
    private readonly ConcurrentDictionary<object, IDisposable> viewDisposables = [];

    private readonly IServiceScopeFactory serviceScopeFactory;
    private bool disposed;

    public ViewModelFactory(IServiceScopeFactory serviceScopeFactory)
    {
        this.serviceScopeFactory = serviceScopeFactory;
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        foreach (var disposable in viewDisposables.Values)
        {
            disposable.Dispose();
        }

        disposed = true;
    }

    public T Create<T>()
    {
        if (disposed)
        {
            throw new ObjectDisposedException(GetType().Name);
        }

        var serviceScope = serviceScopeFactory.CreateScope();
        // GetRequiredService throws when T is not registered, before anything is stored in the
        // dictionary.
        var viewModel = serviceScope.ServiceProvider.GetRequiredService<T>();

        viewDisposables[viewModel!] = serviceScope;

        return viewModel;
    }

    public T Create<T>(Func<IServiceProvider, T> activator)
    {
        if (disposed)
        {
            throw new ObjectDisposedException(GetType().Name);
        }

        var serviceScope = serviceScopeFactory.CreateScope();
        var viewModel = activator(serviceScope.ServiceProvider);

        viewDisposables[viewModel!] = serviceScope;

        return viewModel;
    }

    public void Destroy(object viewModel)
    {
        if (disposed)
        {
            throw new ObjectDisposedException(GetType().Name);
        }

        // A view model that is unknown or already destroyed finds no entry and only gets its own
        // Dispose call.
        if (viewDisposables.TryRemove(viewModel, out var disposable))
        {
            disposable.Dispose();
        }

        if (viewModel is IDisposable disposableViewModel)
        {
            disposableViewModel.Dispose();
        }
    }
}
