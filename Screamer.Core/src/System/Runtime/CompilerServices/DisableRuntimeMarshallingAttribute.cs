#if !NET7_0_OR_GREATER

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Disables the built-in runtime managed/unmanaged marshalling subsystem for the assembly
    /// it is applied to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    [System.Diagnostics.Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class DisableRuntimeMarshallingAttribute : Attribute
    {
        /// <summary>
        /// Marks the assembly as supporting non-runtime marshalling
        /// </summary>
        public DisableRuntimeMarshallingAttribute()
        {
        }
    }
}

#endif
