// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

namespace TinyLogger;

/// <summary>
/// Exception signatures: for an entry with an exception, each signature's text, taken from the
/// exception, is written in its colour just before the exception itself.
/// </summary>
public sealed class SignatureCollection
{
	private readonly List<KeyValuePair<Func<Exception, string>, ConsoleColor>> _items = new();

	/// <summary>Adds a signature. A null or empty text, or a selector that throws, writes nothing.</summary>
	public void Add(Func<Exception, string> signature, ConsoleColor color)
	{
		if (signature == null)
			throw new ArgumentNullException(nameof(signature));

		_items.Add(new KeyValuePair<Func<Exception, string>, ConsoleColor>(signature, color));
	}

	internal IReadOnlyList<KeyValuePair<Func<Exception, string>, ConsoleColor>> Items => _items;
}
