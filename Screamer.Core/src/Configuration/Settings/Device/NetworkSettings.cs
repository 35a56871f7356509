/*
 * Network options serialized as JSON, where both the deserialized and serializing hooks run
 * BufferSize through Limit with bounds 0 and 60000.
 */
using System.Text.Json.Serialization;

namespace Screamer.Core.Configuration.Settings.Device;

/// <summary>Network related settings.</summary>
public class NetworkSettings: IJsonOnSerializing, IJsonOnDeserialized
{
    public int BufferSize { get; set; } = 5000;
    public string Proxy { get; set; } = string.Empty;
    public bool ProxyEnabled { get; set; } = true;

    /// <inheritdoc />
    public void OnDeserialized() => this.Limit();

    /// <inheritdoc />
    public void OnSerializing() => this.Limit();

    /// <summary>
    /// Setters do not apply these bounds; only the two JSON hooks do.
    /// </summary>
    void Limit()
    {
        BufferSize = BufferSize.Limit(0, 60000);
    }
}
