#if !NET5_0_OR_GREATER // Polyfill for earlier versions only

namespace System.Runtime.InteropServices
{
    /// <summary>
    /// Indicates that a call to the attributed unmanaged method should not perform the usual
    /// garbage collector transition from managed to unmanaged mode.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    [System.Diagnostics.Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class SuppressGCTransitionAttribute : Attribute
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SuppressGCTransitionAttribute()
        {
        }
    }
}

#endif
