/*
 * Adds deployment type plus runtime framework and OS descriptions to a log entry, each method
 * returning the entry so calls can be chained.
 */
using System.Runtime.InteropServices;

using Screamer.Core.Ui.Services;

namespace Screamer.Core.Infrastructure.Logging.Fenvania;

public static class LogEntryExtensions {
    public static LogEntry AppendDeploymentType(this LogEntry entry) =>
        entry.Set("deployment_type", EnvironmentHelper.DeploymentType);
    
    public static LogEntry AppendEnvironment(this LogEntry entry) =>
        entry
            .Set("os_framework", RuntimeInformation.FrameworkDescription)
            .Set("os_server_app", RuntimeInformation.OSDescription);
}
