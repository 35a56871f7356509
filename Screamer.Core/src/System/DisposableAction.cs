/*
 * Runs an action on the first Dispose call, for cleanup scoped by a using block.
 */
using System;
using System.Diagnostics.Contracts;

namespace Screamer.Core.System
{
    public sealed class DisposableAction : IDisposable
    {
        private readonly Action action;
        private bool disposed;

        public DisposableAction(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            // The flag is set only after the action returns, so if the action throws, a later
            // Dispose runs it again.
            action();
            disposed = true;
        }
    }
}
