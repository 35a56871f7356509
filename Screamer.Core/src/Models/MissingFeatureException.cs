using System;

namespace Screamer.Core.Models;

/// <summary>
/// Represents an exception created as a result of a feature missing from the <see cref="IFeatureCollection"/>.
/// </summary>
[Serializable]
public class MissingFeatureException : Exception
{
    /// <summary>
    /// Initialises an instance of <see cref="MissingFeatureException"/>.
    /// </summary>
    public MissingFeatureException()
    {
    }
    
    /// <summary>
    /// Initialises an instance of <see cref="MissingFeatureException"/>.
    /// </summary>
    /// <param name="message">The message describing the feature that was missing.</param>
    public MissingFeatureException(string message) : base(message)
    {
    }
    
    /// <summary>
    /// Initialises an instance of <see cref="MissingFeatureException"/>.
    /// </summary>
    /// <param name="message">The message describing the feature that was missing.</param>
    /// <param name="innerException">The inner exception.</param>
    public MissingFeatureException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
