/*
 * Resolves file references against the host's content root and offers static helpers for the
 * app-data folder, the executable's directory and a write-access check. Ordinary file references
 * get the injected logger, while log-file references get a null logger, so operations on log files
 * are not themselves logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Screamer.Core.Services.Storage;

namespace Screamer.Core.Desktop.Services.Storage
{
    public class PhysicalFileProvider: FileProviderBase
    {
        private readonly ILogger _logger;
        private readonly string _physicalPath;

        /// <summary>
        /// Without an injected logger, the file references created here log nothing.
        /// </summary>
        public PhysicalFileProvider(IHostEnvironment hostEnvironment): this(hostEnvironment, NullLogger<PhysicalFileProvider>.Instance)
        {
        }

        public PhysicalFileProvider(IHostEnvironment hostEnvironment, ILogger<PhysicalFileProvider> logger)
        {
            _logger = logger;
            _physicalPath = hostEnvironment.ContentRootPath;
		}
        
		public string PhysicalPath { get { return _physicalPath; } }

		protected override IFileReference CreateFileReference(string filename)
        {
	        return new PhysicalFileReference(GetFilePath(filename), _logger);
        }

        protected override IFileReference CreateLogFileReference(string filename)
        {
	        return new PhysicalFileReference(GetFilePath(filename), NullLogger<PhysicalFileProvider>.Instance);
        }

        private string GetFilePath(string filename)
        {
	        return Path.Combine(PhysicalPath, filename);
        }

        public static string GetAppDataPath()
        {
            return Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "Screamer" );
        }

        /// <summary>
        /// Returns the running executable's directory, or that directory combined with relativePath
        /// when relativePath is not blank. Returns null if the main module or its directory cannot
        /// be read.
        /// </summary>
        public static string GetApplicationRelativePath( string relativePath = null )
        {
            var mainModule = Process.GetCurrentProcess().MainModule;
            if ( mainModule == null )
                return null;

            var location = Path.GetDirectoryName(mainModule.FileName);
            if ( location == null )
                return null;

            if ( !string.IsNullOrWhiteSpace( relativePath ) )
                return Path.Combine( location, relativePath );

            return location;
        }

        public static bool AssertPathIsAccessible( string path )
        {
            try
            {
                // Creates the directory if it is missing and leaves an existing one as it is. Any
                // failure here or in the write check returns false instead of throwing.
                Directory.CreateDirectory( path );

                return HasWriteAccessToFolder(path);
            }
            catch ( Exception )
            {
                return false;
            }
        }

        private static bool HasWriteAccessToFolder( string folderPath )
        {
            try
            {
                // Writes to a randomly named file so an existing file is not overwritten.
                // DeleteOnClose removes this file as soon as the using block disposes it.
                string tempFile = Path.Combine( folderPath, Path.GetRandomFileName() );

                using ( File.Create( tempFile, 1,
                            FileOptions.DeleteOnClose ) )
                    return true;
            }
            catch ( Exception )
            {
                return false;
            }
        }
    }
}
