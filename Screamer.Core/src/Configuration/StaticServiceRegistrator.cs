using Microsoft.Extensions.DependencyInjection;

namespace Screamer.Core.Configuration;

/// <summary>
/// Registers a fixed list of services; IsMatch tells which types belong to the list.
/// </summary>
public abstract class StaticServiceRegistrator
{
	public abstract void AddStatically(IServiceCollection services);

	protected abstract void AddService(IServiceCollection services, Type type);

	protected abstract bool IsMatch(Type type);
}
