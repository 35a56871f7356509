using System.Text.Json.Serialization;
using Screamer.Core.Messages.Commands;

namespace Screamer.Core.Services.InterProcess;

/// <summary>
/// JSON of the messages that go from one running instance to another.
/// </summary>
[JsonSerializable(typeof(SystemMessage))]
[JsonSerializable(typeof(HandleResourceUri))]
[JsonSerializable(typeof(RestoreRunningInstance))]
internal partial class InterProcessContext : JsonSerializerContext
{
}
