/*
 * Receives the stream context factory in Initialize, and adds features to a StreamContext using a
 * service provider.
 */
using System;

namespace Screamer.Core.Models;

public interface IStreamContextFeatureProvider
{
  void AddFeatures(IServiceProvider serviceProvider, StreamContext streamContext);
  
  void Initialize(IStreamContextFactory streamContextFactory);
}
