#if !NET7_0_OR_GREATER // Polyfill for earlier versions only

namespace System.Runtime.Versioning
{
    /// <summary>Annotates a custom guard member that indicates the code it guards runs only on the specified platform.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
    [System.Diagnostics.Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class SupportedOSPlatformGuardAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SupportedOSPlatformGuardAttribute" /> class with the platform name and version.
        /// </summary>
        /// <param name="platformName">The platform name, optionally with a minimum version, that the guard member checks for.</param>
        public SupportedOSPlatformGuardAttribute(string platformName) {}
    }
}

#endif // !NET7_0_OR_GREATER
