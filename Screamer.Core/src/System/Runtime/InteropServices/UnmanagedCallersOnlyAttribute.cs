#if !NET5_0_OR_GREATER // Polyfill for earlier versions only

namespace System.Runtime.InteropServices
{
    /// <summary>
    /// Indicates the attributed method can be exposed to unmanaged code, and that it should use the specified calling convention.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    [System.Diagnostics.Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class UnmanagedCallersOnlyAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the calling convention types.
        /// </summary>
        public Type[]? CallConvs;

        /// <summary>
        /// Gets or sets the name under which the method is exported.
        /// </summary>
        public string? EntryPoint;

        /// <summary>
        /// Default constructor
        /// </summary>
        public UnmanagedCallersOnlyAttribute()
        {
        }
    }
}
#endif
