/*
 * Finds handler types among the loaded assemblies: types implementing any of the four generic
 * handler interfaces, taken from assemblies that pass the whitelist and blacklist prefix checks in
 * MatchesAny. IsDispatcherHandler and GetDispatcherInterfaces both rely on IsHandlerInterface,
 * which compares generic type definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.HandlerTypes;

namespace Screamer.Core.Services.Dispatcher;

public static class HandlerLocator
{
    private static readonly Type executeType = typeof(IExecute<>);
    private static readonly Type executeOnUiType = typeof(IExecuteOnUi<>);
    private static readonly Type observeType = typeof(IObserve<>);
    private static readonly Type observeOnUiType = typeof(IObserveOnUi<>);

    public static IEnumerable<Type> FindHandlerTypes(
        IReadOnlyList<string>? namespaceWhitelist = null,
        IReadOnlyList<string>? namespaceBlacklist = null)
    {
        // Null lists become empty lists, so the assembly filter below never dereferences null.
        var whitelist = (namespaceWhitelist ?? Enumerable.Empty<string>()).ToList();
        var blacklist = (namespaceBlacklist ?? Enumerable.Empty<string>()).ToList();

        // An empty whitelist admits every assembly, and a blacklist match excludes an assembly
        // even if the whitelist matched it.
        return AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => (whitelist.Count == 0 || MatchesAny(whitelist, a)) && !MatchesAny(blacklist, a))
            .SelectMany(a => a.GetTypes())
            .Where(IsDispatcherHandler)
            .Select(t => t.IsGenericType ? t.GetGenericTypeDefinition() : t)
            .ToList();
    }

    public static bool IsDispatcherHandler(Type type)
    {
        Guard.IsNotNull(type);
        return type.GetInterfaces().Any(IsHandlerInterface);
    }

    public static IReadOnlyList<Type> GetDispatcherInterfaces(Type type)
    {
        Guard.IsNotNull(type);

        return type.GetInterfaces()
            .Where(IsHandlerInterface)
            .ToList();
    }

    private static bool IsHandlerInterface(Type type)
    {
        Guard.IsNotNull(type);

        // Non-generic interfaces cannot be handler interfaces, and GetGenericTypeDefinition would
        // throw on them.
        if (!type.IsGenericType) return false;

        var genericTypeDefinition = type.GetGenericTypeDefinition();
        return genericTypeDefinition == executeType
            || genericTypeDefinition == executeOnUiType
            || genericTypeDefinition == observeType
            || genericTypeDefinition == observeOnUiType;
    }

    internal static bool MatchesAny(IReadOnlyList<string> namespaces, Assembly assembly)
    {
        // Prefixes are matched against the assembly's full display name, so "Screamer.Core"
        // matches "Screamer.Core, Version=..." and also "Screamer.CoreExtras". A null full name
        // never matches.
        return namespaces.Any(n => assembly.FullName?.StartsWith(n) == true);
    }
}
