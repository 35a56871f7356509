#if !NET7_0_OR_GREATER // Polyfill for earlier versions only

namespace System.Runtime.Versioning
{
    /// <summary>Records the operating system platform that the assembly targets.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    [System.Diagnostics.Conditional("MULTI_TARGETING_SUPPORT_ATTRIBUTES")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class TargetPlatformAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TargetPlatformAttribute" /> class with the platform name and version.
        /// </summary>
        /// <param name="platformName">The targeted platform name, optionally with a version.</param>
        public TargetPlatformAttribute(string platformName) {}
    }
}
#endif // !NET7_0_OR_GREATER
