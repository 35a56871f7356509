/*
 * Describes a tree of categories: each holds a title, an optional Id, child categories and
 * stations, and both lists start empty.
 */
using System.Diagnostics;

namespace Screamer.Core.Services.Stations.Providers.Presets.Models;

[DebuggerDisplay("{Title}")]
public record Category
{
	protected Category(Category original)
	{
		Id = original.Id;
		Title = original.Title;
		// The copy shares the same list references instead of duplicating them.
		Categories = original.Categories;
		Stations = original.Stations;
	}

	public Category()
	{
		Title = string.Empty;
		Categories = ImmutableList<Category>.Empty;
		Stations = ImmutableList<Screamer.Core.Models.Station>.Empty;
	}

	public string? Id { get; init; }

	public string Title { get; init; }

	public IReadOnlyList<Category> Categories { get; set; }

	public IReadOnlyList<Screamer.Core.Models.Station> Stations { get; set; }

	public override string ToString()
	{
		return Title;
	}
}
