/*
 * Generic string serializer and deserializer for SystemMessage types.
 */
namespace Screamer.Core.Services.InterProcess;

public interface ISystemMessageSerializer
{
  string Serialize<T>(T message) where T : SystemMessage;

  T Deserialize<T>(string message) where T : SystemMessage;
}
