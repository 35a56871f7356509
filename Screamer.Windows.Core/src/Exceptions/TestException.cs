/*
 * A plain exception type with the usual constructors, the last of which rebuilds an instance from
 * serialized data to support the Serializable attribute.
 */
namespace Screamer.Windows.Core.Exceptions;

[Serializable]
public class TestException : Exception
{
	public TestException() { }

	public TestException(string message) : base(message) { }

	public TestException(string message, Exception innerException) : base(message, innerException) { }

	protected TestException(
	  System.Runtime.Serialization.SerializationInfo info,
	  System.Runtime.Serialization.StreamingContext context) : base(info, context)
	{ }
}
