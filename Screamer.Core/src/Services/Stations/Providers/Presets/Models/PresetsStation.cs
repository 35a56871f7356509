/*
 * Models a preset station whose Id is either supplied or derived by hashing title and website
 * address; sources are frozen at construction and tags grow through AddTag.
 */
using System.Security.Cryptography;

namespace Screamer.Core.Services.Stations.Providers.Presets.Models;

public record PresetsStation
{
	private IReadOnlyList<string> _tags = ImmutableArray.Create("v2.0.0");

	public PresetsStation(string? id, string title, Uri websiteUrl, IReadOnlyList<Uri> sources)
	{
		Id = CalculateId(id, title, websiteUrl);
		Title = title;
		WebsiteUrl = websiteUrl;
		Sources = sources.ToImmutableArray();
	}

	protected PresetsStation(PresetsStation original)
	{
		Id = original.Id;
		Title = original.Title;
		WebsiteUrl = original.WebsiteUrl;
		_tags = original._tags;
		Sources = original.Sources;
	}

	protected virtual Type EqualityContract => typeof(PresetsStation);

	public string Id { get; init; }

	public string Title { get; init; }

	public Uri? WebsiteUrl { get; init; }

	public IReadOnlyList<string> Tags => _tags;

	public IReadOnlyList<Uri> Sources { get; init; } = Array.Empty<Uri>();

	public void AddTag(string tag)
	{
		// The old array is replaced rather than changed, so copies made earlier keep their own tag
		// list.
		_tags = _tags.Concat(new[] { tag }).ToImmutableArray();
	}

	private static string CalculateId(string? id, string title, Uri? websiteUrl)
	{
		// A null, empty or whitespace id falls through to hashing; a null URL adds nothing to the
		// concatenated string.
		if (!string.IsNullOrWhiteSpace(id))
		{
			return id;
		}

		using var md5 = MD5.Create();
		return md5.ComputeHexadecimalHash(title + websiteUrl);
	}
}
