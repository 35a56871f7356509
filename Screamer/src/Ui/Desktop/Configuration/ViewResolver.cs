using System;
using System.Collections.Generic;
using System.Windows;
using Screamer.Core.Configuration;

namespace Screamer.Ui.Desktop.Configuration;

/// <summary>
/// The views of the program: the windows and controls of its Views namespaces.
/// </summary>
public class ViewResolver : StaticDependencyResolver
{
    public override IReadOnlyList<Type> ResolveStatically() => ResolveUsingReflection(new[] { typeof(ViewResolver).Assembly });

    public override bool IsMatch(Type type) =>
        type is { IsClass: true, IsAbstract: false }
        && typeof(FrameworkElement).IsAssignableFrom(type)
        && type.Namespace?.StartsWith("Screamer.Ui.Desktop.Views", StringComparison.Ordinal) == true;
}

/// <summary>
/// The view models of the program, the ones of the tabs and notices included.
/// </summary>
public class ViewModelResolver : StaticDependencyResolver
{
    public override IReadOnlyList<Type> ResolveStatically() => ResolveUsingReflection(new[] { typeof(ViewModelResolver).Assembly });

    public override bool IsMatch(Type type) =>
        type is { IsClass: true, IsAbstract: false }
        && type.Name.EndsWith("ViewModel", StringComparison.Ordinal)
        && type.Namespace?.StartsWith("Screamer.Ui.Desktop", StringComparison.Ordinal) == true;
}
