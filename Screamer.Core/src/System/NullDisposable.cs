using System;

namespace Screamer.Core.System
{
    /// <summary>
    /// Stands in where an IDisposable is required but nothing needs releasing.
    /// </summary>
    public sealed class NullDisposable : IDisposable
    {
        /// <summary>
        /// Private, so Instance is the only object of this type.
        /// </summary>
        private NullDisposable() { }

        private static readonly NullDisposable instance = new();

        /// <summary>
        /// Gets the singleton instance of the <see cref="NullDisposable"/> class.
        /// </summary>
        public static NullDisposable Instance => instance;

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Dispose() { }
    }
}
