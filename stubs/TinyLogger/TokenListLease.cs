// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

using System.Collections.Concurrent;

namespace TinyLogger;

/// <summary>
/// A token list rented from a shared pool. Dispose it when done: the list goes back to the pool
/// and <see cref="Value"/> can no longer be used.
/// </summary>
public sealed class TokenListLease : IDisposable
{
	private const int MaxPooledLists = 32;
	private const int MaxPooledCapacity = 256;
	private static readonly ConcurrentBag<List<MessageToken>> Pool = new();

	private List<MessageToken>? _list;

	private TokenListLease(List<MessageToken> list)
	{
		_list = list;
	}

	/// <summary>The rented tokens, in writing order.</summary>
	public IReadOnlyList<MessageToken> Value => _list ?? throw new ObjectDisposedException(nameof(TokenListLease));

	/// <summary>Returns the list to the pool. Further calls do nothing.</summary>
	public void Dispose()
	{
		var list = Interlocked.Exchange(ref _list, null);
		if (list == null)
			return;

		list.Clear();
		if (list.Capacity <= MaxPooledCapacity && Pool.Count < MaxPooledLists)
			Pool.Add(list);
	}

	internal static TokenListLease Rent(Action<List<MessageToken>> fill)
	{
		if (!Pool.TryTake(out var list))
			list = new List<MessageToken>();

		var lease = new TokenListLease(list);
		try
		{
			fill(list);
		}
		catch
		{
			lease.Dispose();
			throw;
		}

		return lease;
	}
}
