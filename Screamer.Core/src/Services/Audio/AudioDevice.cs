/*
 * Holds an audio device's identifier and name, displaying only the name.
 */
namespace Screamer.Core.Services.Audio
{
    /// <summary>
    /// Record equality compares both Id and Name.
    /// </summary>
    public record AudioDevice(string Id, string Name)
    {
        public override string ToString() => Name;
    }
}
