namespace Screamer.Core.Models;

/// <summary>
/// Extension methods for the <see cref="IFeatureCollection"/> interface.
/// </summary>
public static class FeatureCollectionExtensions
{
    /// <summary>
    /// Gets a feature from the <see cref="IFeatureCollection"/>.
    /// </summary>
    /// <exception cref="MissingFeatureException">Thrown when the requested feature is not in the collection.</exception>
    public static T GetRequiredFeature<T>(this IFeatureCollection featureCollection) where T : class
    {
        var feature = featureCollection.GetFeature<T>();
        // A null result counts as missing; throwing here lets callers use the return without null
        // checks.
        if (feature == null)
        {
            // The message uses the short type name, without its namespace.
            throw new MissingFeatureException("Failed to resolve the required feature " + typeof(T).Name);
        }
        return feature;
    }
}
