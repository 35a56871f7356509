using Microsoft.Extensions.Hosting;
using Screamer.Core.Configuration;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection;

public static class StaticServiceRegistration
{
	/// <summary>
	/// Registers the registrator's services, each then also under its own interfaces, so that the
	/// dispatcher, the host and the callers all reach the one instance.
	/// </summary>
	public static IServiceCollection AddServicesStatically<TRegistrator>(this IServiceCollection services)
		where TRegistrator : StaticServiceRegistrator, new()
	{
		int first = services.Count;
		new TRegistrator().AddStatically(services);

		var types = services.Skip(first)
			.Where(descriptor => descriptor.ImplementationType is not null && descriptor.ServiceType == descriptor.ImplementationType)
			.Select(descriptor => descriptor.ImplementationType!)
			.ToList();
		foreach (var type in types)
		{
			services.AddInterfacesOf(type);
		}

		return services;
	}

	/// <summary>
	/// Registers a singleton that is resolved as itself, under each dispatcher handler interface
	/// it implements, as a hosted service where it is one, and under the other interfaces of this
	/// program that it implements.
	/// </summary>
	public static IServiceCollection AddSingletonWithInterfaces(this IServiceCollection services, Type type, Func<IServiceProvider, object>? factory = null)
	{
		if (factory is null)
		{
			services.AddSingleton(type);
		}
		else
		{
			services.AddSingleton(type, factory);
		}

		return services.AddInterfacesOf(type);
	}

	private static IServiceCollection AddInterfacesOf(this IServiceCollection services, Type type)
	{
		// The dispatcher's handler interfaces are among this program's own.
		var interfaces = type.GetInterfaces()
			.Where(i => i == typeof(IHostedService) || i.Namespace?.StartsWith("Screamer.", StringComparison.Ordinal) == true);
		foreach (var serviceType in interfaces)
		{
			services.AddSingleton(serviceType, provider => provider.GetRequiredService(type));
		}

		return services;
	}
}
