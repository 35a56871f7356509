/*
 * Keeps one object per type key, under the T given to SetFeature. Dispose disposes every stored
 * feature that implements IDisposable, and does so only once.
 */
#nullable enable

using System;
using System.Collections.Generic;

namespace Screamer.Core.Models
{
	public class FeatureCollection : IDisposable, IFeatureCollection
	{
		private readonly Dictionary<Type, object> _features = new Dictionary<Type, object>();

		private bool _disposed;

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				foreach (var feature in _features.Values)
				{
					(feature as IDisposable)?.Dispose();
				}
			}

			_disposed = true;
		}
		#endregion

		public T? GetFeature<T>() where T : class
		{
			// The lookup matches exactly T, so a feature stored under a base type isn't found
			// through a derived one.
			return _features.TryGetValue(typeof(T), out var feature)
				? feature as T
				: default;
		}

		public void SetFeature<T>(T instance) where T : class
		{
			// Replaces any earlier feature of the same key without disposing it.
			_features[typeof(T)] = instance;
		}
	}
}
