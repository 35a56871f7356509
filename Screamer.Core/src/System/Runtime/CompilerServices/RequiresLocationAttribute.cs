using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices;

/// <summary>
/// Reserved for use by a compiler to mark <see langword="ref readonly" /> parameters.
/// This attribute should not be used in source code.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
[ExcludeFromCodeCoverage]
[EditorBrowsable(EditorBrowsableState.Never)]
public sealed class RequiresLocationAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RequiresLocationAttribute"/> class.
    /// </summary>
    public RequiresLocationAttribute()
    {
    }
}
