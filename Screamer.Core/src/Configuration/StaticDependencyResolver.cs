/*
 * Base for finding a set of types in two ways: a subclass lists them directly in
 * ResolveStatically, or ResolveUsingReflection scans assemblies and keeps types that pass IsMatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Screamer.Core.Configuration
{
    public abstract class StaticDependencyResolver
    {
        public abstract IReadOnlyList<Type> ResolveStatically();

        public virtual IReadOnlyList<Type> ResolveUsingReflection(IReadOnlyList<Assembly> assemblies)
        {
            return assemblies.SelectMany(a => a.GetTypes()).Where(IsMatch).ToList();
        }

        public abstract bool IsMatch(Type type);
    }
}
