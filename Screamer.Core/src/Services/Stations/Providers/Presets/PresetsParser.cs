using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CommunityToolkit.Diagnostics;
using Screamer.Core.Models;
using Screamer.Core.Services.Stations.Providers.Presets.Models;

namespace Screamer.Core.Services.Stations.Providers.Presets;

public static class PresetsParser
{
    #region ParsePresets functions

    /// <summary>
    /// Load stations from specified string.
    /// </summary>
    /// <param name="stationXml">String containing presets stations.</param>
    /// <returns>Instance of <see cref="Models.Presets"/> containing parsed data.</returns>
    /// <exception cref="ArgumentNullException">Occurs when <paramref name="stationXml"/> is <see langword="null"/></exception>
    public static Models.Presets ParsePresets(string stationXml)
    {
        using var stringReader = new StringReader(stationXml);
        return ParsePresets(stringReader);
    }

    /// <summary>
    /// Load stations from specified stream.
    /// </summary>
    /// <param name="stream">Stream containing presets stations.</param>
    /// <returns>Instance of <see cref="Models.Presets"/> containing parsed data.</returns>
    /// <exception cref="ArgumentNullException">Occurs when <paramref name="stream"/> is <see langword="null"/></exception>
    public static Models.Presets ParsePresets(Stream stream)
    {
        using var streamReader = new StreamReader(stream);
        return ParsePresets(streamReader);
    }

    /// <summary>
    /// Load stations from specified <see cref="TextReader"/>.
    /// </summary>
    /// <param name="textReader">TextReader containing presets stations.</param>
    /// <returns>Instance of <see cref="Models.Presets"/> containing parsed data.</returns>
    /// <exception cref="ArgumentNullException">Occurs when <paramref name="textReader"/> is <see langword="null"/></exception>
    public static Models.Presets ParsePresets(TextReader textReader)
    {
        var presets = new Models.Presets();
        // An empty or malformed input makes Load throw an XmlException. That exception is not
        // caught here.
        var xmlDocument = XDocument.Load(textReader, LoadOptions.None);

        if (xmlDocument.Root != null)
        {
            // The XML root element becomes the synthetic tree head, so its own attributes are
            // ignored.
            ParsePresetNodes(presets, presets.Tree, xmlDocument.Root.Nodes());
        }

        return presets;
    }

    private static void ParsePresetNodes(Models.Presets presets, Category category, IEnumerable<XNode> nodes)
    {
        // Walks one level of the tree: first the stations listed directly under this category,
        // then the child categories recursively. The tree depth follows the XML nesting, with no
        // limit.
        Guard.IsNotNull(presets, nameof(presets));
        Guard.IsNotNull(category, nameof(category));
        // Every node in nodes must be an element. A comment or text node makes Cast<XElement>
        // throw an InvalidCastException.
        Guard.IsNotNull(nodes, nameof(nodes));

        // parse stations
        foreach (var presetStation in PresetStationEnumerator(nodes))
        {
            Station newStation;

            // The first occurrence of an id wins. A later duplicate in another category only adds
            // that category's tag and does not replace the stored station's fields.
            if (!presets.Stations.ContainsKey(presetStation.Id))
            {
                presets.Stations[presetStation.Id] = presetStation;
            }

            // With the tag on the shared stored station, a station listed under "A" and "B" ends
            // up tagged with both titles.
            presets.Stations[presetStation.Id].AddTag(category.Title);
            // Each category gets its own Station wrapper around the single shared PresetsStation.
            newStation = new Station(presets.Stations[presetStation.Id]);

            // The list is rebuilt on every add, so a category with n stations costs about n²
            // copies.
            category.Stations = category.Stations.ToImmutableList().Add(newStation);
        }

        //parse categories
        foreach (var presetElement in nodes.Cast<XElement>().Where(presetElement => presetElement.Name == "category"))
        {
            var newCategory = new Category
            {
                Id = GetXmlAttribute(presetElement, "id"),
                Title = GetXmlAttribute(presetElement, "title"),
            };

            category.Categories = category.Categories.ToImmutableList().Add(newCategory);
            // Registered before recursing, so a parent is always indexed before its children.
            presets.Categories[newCategory.Id] = newCategory;

            ParsePresetNodes(presets, newCategory, presetElement.Nodes());
        }
    }

    /// <summary>
    /// Tries to parse station's timestamp from preset station xml.
    /// </summary>
    /// <param name="stationXml">String containing presets stations.</param>
    /// <returns>
    /// Station's timestamp if it was present in the string.
    /// <para>Zero if timestamp is absent.</para>
    /// </returns>
    /// <exception cref="ArgumentNullException">Occurs when <paramref name="stationXml"/> is <see langword="null"/></exception>
    public static int GetTimestamp(string stationXml)
    {
        using var stringReader = new StringReader(stationXml);
        return GetTimestamp(stringReader);
    }

    /// <summary>
    /// Tries to parse station's timestamp from preset station stream.
    /// </summary>
    /// <param name="stream">Stream containing presets stations.</param>
    /// <returns>
    /// Station's timestamp if it was present in the string.
    /// <para>Zero if timestamp is absent.</para>
    /// </returns>
    /// <exception cref="ArgumentNullException">Occurs when <paramref name="stream"/> is <see langword="null"/></exception>
    public static int GetTimestamp(Stream stream)
    {
        using var streamReader = new StreamReader(stream);
        return GetTimestamp(streamReader);
    }

    /// <summary>
    /// Tries to parse station's timestamp from preset station text reader.
    /// </summary>
    /// <param name="textReader">TextReader containing presets stations.</param>
    /// <returns>
    /// Station's timestamp if it was present in the string.
    /// <para>Zero if timestamp is absent.</para>
    /// </returns>
    /// <exception cref="ArgumentNullException">Occurs when <paramref name="textReader"/> is <see langword="null"/></exception>
    public static int GetTimestamp(TextReader textReader)
    {
        var xmlDocument = XDocument.Load(textReader, LoadOptions.None);
        if (xmlDocument.Root == null)
        {
            throw new InvalidDataException("Provided xml document has no root node");
        }

        // Only direct children of the root are searched. A timestamp nested inside a category is
        // not found.
        var timestampNode = xmlDocument.Root.Nodes()
            .Cast<XElement>()
            .Where(node => node.Name == "timestamp")
            .ToList();

        if (timestampNode.Count == 0)
        {
            return 0;
        }

        // Only the first timestamp element counts. Non-numeric text or a value outside the int
        // range gives 0, the same as a missing element.
        return int.TryParse(timestampNode.FirstOrDefault()?.Value, out int timestamp)
                ? timestamp
                : 0;
    }

    /// <summary>
    /// The enumeration is deferred, so parsing happens while the caller iterates.
    /// </summary>
    private static IEnumerable<PresetsStation> PresetStationEnumerator(IEnumerable<XNode> nodes)
    {
        Guard.IsNotNull(nodes, nameof(nodes));

        return nodes
            .Cast<XElement>()
            .Where(presetElement => presetElement.Name == "station")
            .Select(presetElement => new
            {
                PresetElement = presetElement,
                StreamUrls = presetElement.Nodes()
                    .Cast<XElement>()
                    .Where(streamElement => streamElement.Name == "stream")
                    .Select(streamElement => new Uri(streamElement.Value))
            })
            .Select(station => new PresetsStation(
                GetXmlAttribute(station.PresetElement, "id"),
                GetXmlAttribute(station.PresetElement, "title"),
                CreateUri(station.PresetElement, "website"),
                station.StreamUrls.ToList()));
    }

    private static string GetXmlAttribute(XElement element, string attributeName)
    {
        Guard.IsNotNull(element, nameof(element));
        Guard.IsNotNullOrWhiteSpace(attributeName, nameof(attributeName));

        var attribute = element.Attribute(attributeName);
        if (attribute == null)
        {
            // A missing attribute and an empty one both come back as the empty string.
            return string.Empty;
        }

        return attribute.Value;
    }

    private static Uri CreateUri(XElement element, string attributeName)
    {
        var attributeValue = GetXmlAttribute(element, attributeName);
        // A relative or invalid value yields null, so an absent attribute also gives null.
        if (!Uri.TryCreate(attributeValue, UriKind.Absolute, out Uri uri))
        {
            return null;
        }

        return uri;
    }

    #endregion

    #region AppendTimestamp functions

    /// <summary>
    /// Appends station timestamp from preset station xml.
    /// </summary>
    /// <param name="stationXml">String containing presets stations.</param>
    /// <param name="timestamp">Timestamp to append.</param>
    /// <returns>
    /// String with timestamp.
    /// </returns>
    /// <exception cref="ArgumentNullException">Occurs when <paramref name="stationXml"/> is <see langword="null"/></exception>
    public static string AppendTimestamp(string stationXml, int timestamp)
    {
        using var stringReader = new StringReader(stationXml);
        XDocument xmlDocument = XDocument.Load(stringReader, LoadOptions.None);
        if (xmlDocument.Root == null)
        {
            throw new InvalidDataException("Provided xml document has no root node");
        }

        // Removing timestamp nodes if any exists
        foreach (var element in xmlDocument.Root.Nodes().Cast<XElement>().Where(node => node.Name == "timestamp").ToList())
        {
            element.Remove();
        }

        // Placed first under the root, where GetTimestamp reads direct children. For example, a
        // timestamp of 42 becomes <timestamp>42</timestamp>.
        xmlDocument.Root.AddFirst(new XElement("timestamp", timestamp));

        using var stringWriter = new StringWriter();
        // Output is re-indented, so whitespace in the input is not preserved.
        using var xTextWriter = new XmlTextWriter(stringWriter) { Formatting = Formatting.Indented };
        xmlDocument.WriteTo(xTextWriter);
        return stringWriter.GetStringBuilder().ToString();
    }

    #endregion
}
