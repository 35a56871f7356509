using System.Text.Json.Serialization;
using Screamer.Core.Messages.Commands;
using Screamer.Core.Services.Dispatcher.Models;

namespace Screamer.Core.Services.InterProcess;

/// <summary>
/// Represents a system message used for inter-process communication.
/// </summary>
[JsonDerivedType(typeof(HandleResourceUri), nameof(HandleResourceUri))]
[JsonDerivedType(typeof(RestoreRunningInstance), nameof(RestoreRunningInstance))]
public abstract record SystemMessage
{
    /// <summary>
    /// Gets or sets the broadcast information.
    /// </summary>
    public Broadcast Broadcast { get; set; }
}
