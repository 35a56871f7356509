/*
 * Generic get and set contract for feature instances of reference type T; GetFeature's result is
 * nullable.
 */
namespace Screamer.Core.Models;

public interface IFeatureCollection
{
  T? GetFeature<T>() where T : class;

  void SetFeature<T>(T instance) where T : class;
}
