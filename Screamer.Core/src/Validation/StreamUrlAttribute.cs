using System.ComponentModel.DataAnnotations;
using Screamer.Core.Models;

namespace Screamer.Core.Validation;

/// <summary>
/// A stream address the player can connect to; an empty value is left to Required.
/// </summary>
public sealed class StreamUrlAttribute : ValidationAttribute
{
	public override bool IsValid(object? value) =>
		value is not string text || string.IsNullOrWhiteSpace(text) || ValidUrl(text);

	public static bool ValidUrl(string text) =>
		Uri.TryCreate(text.Trim(), UriKind.Absolute, out var uri) && uri.CanConnectTo();
}

/// <summary>
/// One stream address a line; blank lines are skipped, and an empty value is left to Required.
/// </summary>
public sealed class StreamUrlLinesAttribute : ValidationAttribute
{
	public override bool IsValid(object? value) =>
		value is not string text
		|| text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
			.Where(line => !string.IsNullOrWhiteSpace(line))
			.All(StreamUrlAttribute.ValidUrl);
}

/// <summary>
/// A web address, with or without its http:// start; an empty value is left to Required.
/// </summary>
public sealed class WebsiteUrlAttribute : ValidationAttribute
{
	public override bool IsValid(object? value) =>
		value is not string text
		|| string.IsNullOrWhiteSpace(text)
		|| StreamUrlAttribute.ValidUrl(text)
		|| StreamUrlAttribute.ValidUrl("http://" + text.Trim());
}
