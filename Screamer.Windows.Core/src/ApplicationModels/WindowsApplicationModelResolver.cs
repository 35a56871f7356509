/*
 * Supplies the application model types for dependency resolution: ResolveStatically returns a
 * fixed list of six model types, and IsMatch accepts a type by its shape, namespace and name.
 */
using System.Text.RegularExpressions;
using Screamer.Core.Configuration;

namespace Screamer.Windows.Core.ApplicationModels;

public class WindowsApplicationModelResolver : StaticDependencyResolver
{
	public override IReadOnlyList<Type> ResolveStatically()
	{
		return new Type[]
		{
			typeof(ApplicationModel),
			typeof(AutostopModel),
			typeof(LevelMeterModel),
			typeof(NotificationModel),
			typeof(TabModel),
			typeof(WindowModel)
		};
	}

	public override bool IsMatch(Type type)
	{
		// A type passes only if it is a concrete class in exactly this namespace and its name has
		// at least one character before "Model", so a class named just "Model" fails.
		return type is { IsClass: true, IsAbstract: false } &&
			type.Namespace == "Screamer.Windows.Core.ApplicationModels" &&
			Regex.IsMatch(type.Name, @"^.+Model$");
	}
}
