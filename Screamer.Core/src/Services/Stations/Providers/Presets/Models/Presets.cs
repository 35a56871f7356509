using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Screamer.Core.Services.Stations.Providers.Presets.Models;

/// <summary>
/// Holds one parse result: a root category with the nested tree beneath it, plus flat id indexes of
/// every station and category found anywhere in that tree.
/// </summary>
public class Presets
{
    #region Fields

    /// <summary>
    /// The <see cref="Tree"/> object is the head of the parsed presets tree.
    /// </summary>
    private readonly Category _presetsTreeHead;

    /// <summary>
    /// The <see cref="Stations"/> dictionary contain all presets stations by its id.
    /// </summary>
    private readonly IDictionary<string, PresetsStation> _presetsStations;

    /// <summary>
    /// The <see cref="Categories"/> dictionary contain all presets catagories by its id.
    /// </summary>
    private readonly IDictionary<string, Category> _presetsCategories;

    #endregion

    public Presets()
    {
        // The root has no id, and its title becomes the tag of every station listed directly under
        // the XML root.
        _presetsTreeHead = new Category { Title = "tree head" };
        // Keyed by station id. A station that appears in several categories is stored once here.
        _presetsStations = new Dictionary<string, PresetsStation>();
        // Keyed by category id. A missing id becomes an empty-string key, and a repeated id keeps
        // the category parsed last.
        _presetsCategories = new Dictionary<string, Category>();
    }

    #region Properties

    /// <summary>
    /// Version of the list; a stored list without one counts as version 0.
    /// </summary>
    public int? Version { get; set; }

    [JsonIgnore]
    public Category Tree => _presetsTreeHead;

    public IDictionary<string, PresetsStation> Stations => _presetsStations;

    [JsonIgnore]
    public IDictionary<string, Category> Categories => _presetsCategories;

    #endregion
}
