/*
 * Stores files in the current user's isolated storage for the application. The provider creates
 * IsolatedStorageFileReference objects, and each reference checks existence and opens streams
 * through that store, taking Filename as a path inside it.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using Screamer.Core.Services.Logging;
using Screamer.Core.Services.Storage;

namespace Screamer.Core.Desktop.Services.Storage
{
    [Obsolete("Was only used by ClickOnce install")]
    public class IsolatedStorageFileProvider : FileProviderBase
    {
        private readonly ILogger logger;

        /// <summary>
        /// Without a logger argument, normal file references log to a no-op logger.
        /// </summary>
        public IsolatedStorageFileProvider() : this(NullLogger<IsolatedStorageFileProvider>.Instance)
        {
        }

        public IsolatedStorageFileProvider(ILogger<IsolatedStorageFileProvider> logger)
        {
            this.logger = logger;
        }

        protected override IFileReference CreateFileReference(string filename) =>
            new IsolatedStorageFileReference(filename, logger);
        /// <summary>
        /// Log file references always get a no-op logger, so operations on the log file write no
        /// log entries.
        /// </summary>
        protected override IFileReference CreateLogFileReference(string filename) =>
            new IsolatedStorageFileReference(filename, NullLogger<IsolatedStorageFileProvider>.Instance);

    }


    public class IsolatedStorageFileReference : FileReferenceBase
    {
        public IsolatedStorageFileReference(string filename, ILogger logger) : base(filename, logger)
        {
        }

        /// <summary>
        /// Compares names exactly and case-sensitively against the file names in the store's root.
        /// </summary>
        public override bool Exists() => IsolatedStorageFile.GetUserStoreForApplication().GetFileNames().Any(x => x == Filename);

        protected override Stream OpenFile(FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            return IsolatedStorageFile.GetUserStoreForApplication().OpenFile(Filename, fileMode, fileAccess, fileShare);

        }
    }
}
