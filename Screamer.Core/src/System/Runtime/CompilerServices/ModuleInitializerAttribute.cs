#if !NET5_0_OR_GREATER

using System;
using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Used to indicate to the compiler that a method should be called
    /// in its containing module's initializer.
    /// </summary>
    /// <remarks>
    /// <para>
    /// When one or more valid methods are annotated with this attribute, the compiler will emit a module initializer which calls each of the annotated methods.
    /// </para>
    /// <para>
    /// A method is eligible to be annotated with this attribute if it satisfies the following conditions:
    /// <list type="bullet">
    /// <item><description>The method must be a static method.</description></item>
    /// <item><description>The method must be an ordinary member method, as opposed to a property accessor or constructor, for example. </description></item>
    /// <item><description>The method must be non-generic and must not be defined within a generic class or struct.</description></item>
    /// <item><description>The method must be parameterless.</description></item>
    /// <item><description>The method must return <see langword="void" />.</description></item>
    /// <item><description>The method must be accessible from the module; in other words, it must be <see langword="internal" /> and have the <see cref="System.Runtime.CompilerServices.InternalsVisibleToAttribute" /> or be <see langword="public" />.</description></item>
    /// </list>
    /// </para>
    /// <para>
    /// The compiler may skip emitting the method into the module initializer if it can prove that the method was already called by other means during module initialization.
    /// </para>
    /// <para>
    /// The initializer will run at some point before the module is used, and thus there are significantly fewer guarantees than are provided by static constructors.
    /// Most notably, static constructors are guaranteed to run before the user of a type has access to any members of that type, including public static fields.
    /// By contrast, it is possible for module initializers to run after some users are able to observe side effects of other module initializer code.
    /// </para>
    /// <para>
    /// Tools can ensure the correct execution of module initializers by respecting the following rules:
    /// <list type="number">
    /// <item><description>Module initializers must be successfully run by the program before <see langword="Main" /> is invoked or before any member of the containing assembly can be accessed. Ideally, they are run prior to those events, but this is not required.</description></item>
    /// <item><description>Code that may be invoked before module initializers have run must not cause other real code to run, either directly or indirectly. For example, loading an assembly (including loading an assembly in a 3rd party sandbox), or calling most members of <see cref="System.Reflection" /> will cause arbitrary user code to be executed.</description></item>
    /// <item><description>If an exception is thrown during the execution of a module initializer, all execution of user code must halt immediately. Other module initializers may not execute, <see langword="Main" /> may not be called, and <see langword="catch" /> blocks may not be considered for exception handling.</description></item>
    /// </list>
    /// </para>
    /// <para>
    /// By following these guidelines, tools should emit code that is functionally equivalent regardless of whether module initializers are run shortly after the module is loaded, or when each member in the assembly is first accessed.
    /// </para>
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    [ExcludeFromCodeCoverage]
    public sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

#endif
