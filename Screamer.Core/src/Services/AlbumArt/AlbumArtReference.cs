/*
 * Points to album art by URL and description, and can also carry the image bytes as a data URI so
 * the image can be rebuilt without a fetch. DataUri is the only member that changes after
 * construction. Record equality includes it, so adding data changes how references compare.
 */
using Screamer.Core.Models;
using Screamer.Core.Services.Data;

namespace Screamer.Core.Services.AlbumArt;

public record AlbumArtReference
{
    private readonly string _description = string.Empty;
    private readonly Uri _url = new("about://invalid");
    
    public AlbumArtReference(Uri url, string description)
    {
        _description = description;
        _url = url;
    }

    public AlbumArtReference(Uri url, string description, Uri dataUrl)
    {
        DataUri = dataUrl;
        _description = description;
        _url = url;
    }
    
    /// <summary>
    /// The with-expression copy keeps any embedded data URI.
    /// </summary>
    protected AlbumArtReference(AlbumArtReference original)
    {
        DataUri = original.DataUri;
        _description = original._description;
        _url = original._url;
    }

    public Uri? DataUri { get; private set; }
    public string Description => _description;
    public Uri Url => _url;

    public AlbumArtImage? GetDataImage()
    {
        // Returns null when there is no data URI or when it fails to parse.
        if (DataUri != null && DataUriBuilder.TryParseDataUri(DataUri, out var contentType, out byte[]? content))
        {
            return new AlbumArtImage(Url, Description, contentType, content);
        }

        return null;
    }

    public bool TryAddDataUrl(AlbumArtImage image)
    {
        // On failure, any existing DataUri is left unchanged.
        if (DataUriBuilder.TryCreateDataUri(image.ContentType, image.Content.ToArray(), out var dataUrl))
        {
            DataUri = dataUrl;
            return true;
        }

        return false;
    }
}
