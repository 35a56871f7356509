namespace System.Collections.Immutable;

public static class ImmutableListExtensions
{
	/// <summary>
	/// Returns the list without its first item that matches, or the list itself when none does.
	/// </summary>
	public static ImmutableList<T> RemoveFirst<T>(this ImmutableList<T> list, Func<T, bool> match)
	{
		int index = list.FindIndex(item => match(item));
		return index < 0 ? list : list.RemoveAt(index);
	}
}
