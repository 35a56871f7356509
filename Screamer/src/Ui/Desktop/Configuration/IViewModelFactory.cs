/*
 * Declares how view models are created, by type or by an activator given the service provider, and
 * destroyed.
 */
using System;

namespace Screamer.Ui.Desktop.Configuration;

public interface IViewModelFactory
{
    T Create<T>();

    T Create<T>(Func<IServiceProvider, T> activator);

    void Destroy(object viewModel);
}
