using System;

namespace Screamer.Ui.Desktop.Configuration;

/// <summary>
/// View models of the designer, made with their parameterless constructors.
/// </summary>
public sealed class DesignerViewModelFactory : IViewModelFactory
{
    public T Create<T>() => Activator.CreateInstance<T>();

    public T Create<T>(Func<IServiceProvider, T> activator) => Activator.CreateInstance<T>();

    public void Destroy(object viewModel) => (viewModel as IDisposable)?.Dispose();
}
