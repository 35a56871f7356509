namespace System;

public static class ExceptionExtensions
{
	/// <summary>
	/// Lists the exception and every inner exception, the inner ones of an aggregate included, outermost first.
	/// </summary>
	public static IEnumerable<Exception> FlattenToList(this Exception exception)
	{
		yield return exception;

		var inner = exception is AggregateException aggregate ? aggregate.InnerExceptions : (IEnumerable<Exception>)(exception.InnerException is { } innerException ? new[] { innerException } : Array.Empty<Exception>());
		foreach (var child in inner.SelectMany(FlattenToList))
		{
			yield return child;
		}
	}
}
