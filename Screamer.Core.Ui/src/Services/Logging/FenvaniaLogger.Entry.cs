using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration;
using Screamer.Core.Infrastructure.Logging.Fenvania;

namespace Screamer.Core.Ui.Services.Logging
{
    public partial class FenvaniaLogger
    {
        /// <summary>
        /// One id for every report of this run of the program.
        /// </summary>
        private static readonly Guid SessionId = Guid.NewGuid();

        /// <summary>
        /// A report of the error with the program, its build, the system and the process.
        /// </summary>
        private static LogEntry CreateLogEntry(string message, Exception exception, LogLevel logLevel)
        {
            var entry = new LogEntry
            {
                Name = ScreamerVersion.ShortName,
                Hwid = Environment.MachineName,
                ApplicationVersion = ScreamerVersion.VersionString,
                PlatformArchitecture = RuntimeInformation.ProcessArchitecture.ToString(),
                Version = ScreamerVersion.Version.ToString(),
                CreatedAt = DateTime.UtcNow,
                Level = logLevel.ToString(),
                SessionId = SessionId,
            };

            return entry
                .SetMessage(message)
                .AppendException(exception)
                .AppendBuild()
                .AppendOperatingSystem()
                .AppendProcess()
                .AppendDeploymentType()
                .AppendEnvironment();
        }
    }
}
