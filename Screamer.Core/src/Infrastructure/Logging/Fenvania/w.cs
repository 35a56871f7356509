// Stand-in for the string decoder that JsonLogPublisher calls and that is absent from the sources.
// The strings it would give are hidden on purpose and are not decoded here, so every call fails
// and an error report cannot be sent (see README).
namespace Screamer.Core.Infrastructure.Logging.Fenvania;

internal static class w
{
	public static string jo(int id) => throw new NotSupportedException("The hidden string " + id + " is not available in this build.");
}
