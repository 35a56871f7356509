using System.Text.Json.Serialization;

namespace Screamer.Ui.Desktop.Services.InterProcess;

/// <summary>
/// JSON of the messages on the bus between the running copies of the program.
/// </summary>
[JsonSerializable(typeof(string[]))]
internal partial class InterProcessContext : JsonSerializerContext
{
}
