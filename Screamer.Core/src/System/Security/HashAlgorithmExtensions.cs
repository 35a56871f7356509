using System.Text;

namespace System.Security.Cryptography;

public static class HashAlgorithmExtensions
{
	/// <summary>
	/// Hashes the UTF-8 bytes of the text and returns the hash as lower-case hexadecimal.
	/// </summary>
	public static string ComputeHexadecimalHash(this HashAlgorithm algorithm, string text)
	{
		var hash = algorithm.ComputeHash(Encoding.UTF8.GetBytes(text));
		return string.Concat(hash.Select(b => b.ToString("x2")));
	}
}
