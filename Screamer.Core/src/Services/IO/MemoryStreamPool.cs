/*
 * Holds one process-wide RecyclableMemoryStreamManager, so every caller draws pooled memory
 * streams from the same manager.
 */
using Microsoft.IO;

namespace Screamer.Core.Services.IO
{
    public static class MemoryStreamPool
    {
        private static readonly RecyclableMemoryStreamManager manager = new RecyclableMemoryStreamManager();

        public static RecyclableMemoryStreamManager Manager => manager;
    }
}
