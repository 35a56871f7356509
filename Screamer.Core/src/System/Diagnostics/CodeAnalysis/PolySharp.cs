/// <summary>
/// Minimal dispose contract for internal use, without depending on IDisposable.
/// </summary>
internal interface IInternalDisposable
{
	void Dispose();
}
/// <summary>
/// Minimal enumerable contract returning IInternalEnumerator.
/// </summary>
internal interface IInternalEnumerable
{
	IInternalEnumerator GetEnumerator();
}
/// <summary>
/// Non-generic enumerator; Current is a method here, not a property, so call it after MoveNext
/// returns true.
/// </summary>
internal interface IInternalEnumerator
{
	bool MoveNext();
	object Current();
	void Reset();
}

namespace System.Diagnostics.CodeAnalysis
{
	/// <summary>Indicates the type of members that are dynamically accessed.</summary>
	/// <remarks>
	/// This allows tools to understand which members are being accessed during the execution of a program.<br/>
	/// This attribute is valid on members whose type is <see cref="global::System.Type"/> or <see cref="string"/>.
	/// </remarks>
	[global::System.CodeDom.Compiler.GeneratedCode("Polyfill", "2.1.0+6fc39143da76cad1f7a225df5a0ae32034bb6d11")]
	[global::System.Runtime.CompilerServices.CompilerGenerated]
	[global::System.Flags]
	public enum DynamicallyAccessedMemberTypes
	{
		/// <summary>No members.</summary>
		None = 0,

		/// <summary>The default, parameterless constructor.</summary>
		PublicParameterlessConstructor = 0x1,

		/// <summary>All public constructors.</summary>
		PublicConstructors = 0x3,

		/// <summary>All non-public constructors.</summary>
		NonPublicConstructors = 0x4,

		/// <summary>All public methods.</summary>
		PublicMethods = 0x8,

		/// <summary>All non-public methods.</summary>
		NonPublicMethods = 0x10,

		/// <summary>All public fields.</summary>
		PublicFields = 0x20,

		/// <summary>All non-public fields.</summary>
		NonPublicFields = 0x40,

		/// <summary>All public nested types.</summary>
		PublicNestedTypes = 0x80,

		/// <summary>All non-public nested types.</summary>
		NonPublicNestedTypes = 0x100,

		/// <summary>All public properties.</summary>
		PublicProperties = 0x200,

		/// <summary>All non-public properties.</summary>
		NonPublicProperties = 0x400,

		/// <summary>All public events.</summary>
		PublicEvents = 0x800,

		/// <summary>All non-public events.</summary>
		NonPublicEvents = 0x1000,

		/// <summary>All interfaces implemented by the type.</summary>
		Interfaces = 0x2000,

		/// <summary>All members.</summary>
		All = -1,
	}
}

namespace System.Net.Http
{
	/// <summary>
	/// Delegate that supplies the shared default HttpClient, declared in the System.Net.Http
	/// namespace.
	/// </summary>
	public delegate HttpClient GetDefaultHttpClient();
}

namespace System.Runtime.CompilerServices
{
	/// <summary>The kind of accessor an UnsafeAccessorAttribute is targeting.</summary>
	[global::System.CodeDom.Compiler.GeneratedCode("Polyfill", "2.1.0+6fc39143da76cad1f7a225df5a0ae32034bb6d11")]
	[global::System.Runtime.CompilerServices.CompilerGenerated]
	public enum UnsafeAccessorKind
	{
		/// <summary>Calls a constructor.</summary>
		Constructor,

		/// <summary>Discover a method on the argument passed as the first argument to the method that this attribute is attached to.</summary>
		Method,

		/// <summary>Discover a static method on the argument passed as the first argument to the method that this attribute is attached to.</summary>
		StaticMethod,

		/// <summary>Discover a field on the argument passed as the first argument to the method that this attribute is attached to.</summary>
		Field,

		/// <summary>Discover a static field on the argument passed as the first argument to the method that this attribute is attached to.</summary>
		StaticField,
	}
}
